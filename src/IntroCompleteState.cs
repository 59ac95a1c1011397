/*
 * Ends the intro. It makes the first person found selectable and lets it wander, broadcasts
 * IntroCompleted and completes at once.
 */
using UnityEngine;

public class IntroCompleteState : BaseScenarioState
{
  public override void Init(ScenarioManager manager)
  {
    base.Init(manager);

    BasePerson person = FindObjectOfType<BasePerson>();
    if (person != null)
    {
      person.m_canBeSelected = true;
      person.m_shouldAutoWander = true;
    }

    GameplayEventManager.Dispatch(GameplayEventId.IntroCompleted);

    Complete();
  }
}
