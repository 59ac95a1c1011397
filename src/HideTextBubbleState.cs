/*
 * Hides the UI text bubble and completes immediately.
 */
using UnityEngine;

public class HideTextBubbleState : BaseScenarioState
{
  public override void Init(ScenarioManager manager)
  {
    base.Init(manager);

    UIManager.Instance.HideTextBubble();

    Complete();
  }
}
