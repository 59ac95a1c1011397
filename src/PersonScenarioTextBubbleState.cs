/*
 * Asks the person to show a scenario text bubble by dispatching an event with the configured data,
 * either immediately or after m_showDelay seconds. The state completes right away in both cases.
 */
using UnityEngine;

public class PersonScenarioTextBubbleState : BaseScenarioState
{
  /// <summary>
  /// Shared by all instances. A later state with no delay clears it, so a delayed dispatch still
  /// pending from an earlier state is dropped when it fires.
  /// </summary>
  protected static bool s_handleDelayedCalls = false;

  [Tooltip("Number of seconds to delay showing the textbubble")]
  public float m_showDelay = 0f;

  [Tooltip("The text bubble data that defines what and how the text bubble should display")]
  public BasePerson.PersonScenarioTextBubbleData m_data;

  public override void Init(ScenarioManager manager)
  {
    base.Init(manager);

    BasePerson.PersonScenarioTextBubbleData data = m_data;

    if (m_showDelay > 0f)
    {
      s_handleDelayedCalls = true;
      LeanTween.delayedCall(m_showDelay, () => { if (s_handleDelayedCalls) GameplayEventManager.Dispatch(GameplayEventId.PersonShowScenarioTextBubble, data); });
    }
    else
    {
      s_handleDelayedCalls = false;
      GameplayEventManager.Dispatch(GameplayEventId.PersonShowScenarioTextBubble, data);
    }

    Complete();
  }
}
