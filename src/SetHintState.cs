/*
 * Puts a hint material into an available person's text bubble and passes the hide delay on to that
 * person. When m_showImmediately is set, it also shows the bubble with the configured show and
 * hide delays. The state then completes, and with no material or no person it only completes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetHintState : BaseScenarioState
{
  [Tooltip("The material that contains the hint texture")]
  public Material m_hintMaterial;

  [Tooltip("How long in seconds to delay showing the text bubble")]
  public float m_showDelay = 0f;

  [Tooltip("Whether or not to display the text bubble immediately")]
  public bool m_showImmediately = true;

  [Tooltip("How long in seconds to show the text bubble for, if 0 then the bubble will stay on indefinitely")]
  public float m_hideDelay = 3f;

  public override void Init(ScenarioManager manager)
  {
    base.Init(manager);

    if (m_hintMaterial != null)
    {
      BasePerson person = BasePerson.GetAvailablePerson();

      if (person != null)
      {
        person.m_textBubble.SetMaterial(m_hintMaterial);

        person.m_hideDelay = m_hideDelay;

        if (m_showImmediately)
        {
          person.m_textBubble.Show(m_showDelay, m_hideDelay);
        }
      }
    }

    Complete();
  }
}
