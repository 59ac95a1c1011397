/*
 * Shows the configured text or term in the menu person's text bubble through the UI manager, then
 * completes at once.
 */
using UnityEngine;

public class MenuTextBubbleState : BaseScenarioState
{
  [Tooltip("The text or localization term to display in the menu person's text bubble")]
  [Multiline]
  public string m_text;

  public override void Init(ScenarioManager manager)
  {
    base.Init(manager);

    UIManager.Instance.ShowMenuText(m_text);

    Complete();
  }
}
