using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Sample button controller to demonstrate using UnityEvents to trigger scripts from a button subclass rather than having
/// the subclass do the scripting. This is an alternative to using a custom button class to trigger specific responses.
/// </summary>
public class UnityEventButton : BaseButton
{
	[Tooltip("Functions to call when this button is pressed")]
    public UnityEvent m_onTapAction;

    public bool m_enabled = true;

    protected override void OnTapFeedbackComplete()
    {
        // When disabled, the method returns before the base feedback, so the tap gets no handling
        // at all.
        if (!m_enabled)
            return;

        base.OnTapFeedbackComplete();

        if (m_onTapAction != null)
        {
            m_onTapAction.Invoke();
        }
    }

    public override void OnHoldEnd(Vector3 inputPos)
    {
        if (!m_enabled)
            return;

        base.OnHoldEnd(inputPos);

        // Releasing a hold invokes the same action as a tap.
        if (m_onTapAction != null)
        {
            m_onTapAction.Invoke();
        }
    }
}
