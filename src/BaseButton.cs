using UnityEngine;
using System.Collections;

/// <summary>
/// Base functionality for UI buttons that provides tap or hold callbacks
/// </summary>
public class BaseButton :  MonoBehaviour, ITappable, IHoldable
{
    /// <summary>
    /// Scale of the button during its pulse animation
    /// </summary>
    [Tooltip("How much to scale the button when it is pulsing")]
    public Vector3 m_pulseScale = new Vector3(1.15f, 1.15f, 1.15f);

    /// <summary>
    /// Scale of the button down animation
    /// </summary>
    [Tooltip("How much to scale the button when the button has been pressed")]
    public Vector3 m_buttonDownScale = new Vector3(1.1f, 1.1f, 1.1f);

    /// <summary>
    /// The audio event to play after the button has been pressed
    /// </summary>
    [Tooltip("Audio event to play when the button has been pressed")]
    public AudioEventData m_onTapAudioEventData = null;

    /// <summary>
    /// Whether or not the hold audio is a looping noise that should be stopped when this button's hold action has finished
    /// </summary>
    [Tooltip("Whether or not the hold audio loops and should be stopped once holding is released")]
    public bool m_holdAudioLoops = false;

    /// <summary>
    /// Audio event to play when the button starts being held, this audio can be a looping audio sample
    /// </summary>
    [Tooltip("Audio event to play when the button starts being held, can be a looping audio")]
    public AudioEventData m_onHoldStartAudioEventData = null;

    /// <summary>
    /// Audio event to play continously while the button is being held
    /// </summary>
    [Tooltip("Audio event to play while the button is being held")]
    public AudioEventData m_onHoldAudioEventData = null;

    /// <summary>
    /// Audio event to play after the button has finished being held
    /// </summary>
    [Tooltip("Audio event to play when the button stops being held")]
    public AudioEventData m_onHoldEndAudioEventData = null;

    /// <summary>
    /// Record of the loop audio that is playing
    /// </summary>
    protected int m_holdAudioId;

    public virtual void OnTap(Vector3 inputPos)
    {
        DoTapFeedback();
    }

    /// <summary>
    /// Pulses the scale of the button
    /// </summary>
    /// <param name="transitionTime">Time to scale up and back down again</param>
    /// <param name="easeType">Easing function of the animation</param>
    /// <param name="numTimes">Number of times to play the pulse</param>
    /// <param name="delay">Delay time to the start of the animation</param>
    /// <param name="onComplete">Callback of the animation completing</param>
    public virtual void Pulse(float transitionTime = 0.5f, LeanTweenType easeType = LeanTweenType.easeInOutSine,
        int numTimes = -1, float delay = 0.0f, System.Action onComplete = null)
    {
        // The flag is true only for a finite pulse count, so LeanTween runs the cancelled tweens'
        // completion callbacks in that case but not before an endless pulse.
        LeanTween.cancel(gameObject, numTimes > 0);

        // Make sure the scale is reset to one before pulsing
        gameObject.transform.localScale = Vector3.one;
        // Each ping-pong leg takes half of transitionTime. 0.5s gives 0.25s up and 0.25s back
        // down. The default numTimes of -1 pulses without end.
        LeanTween.scale(gameObject, m_pulseScale, transitionTime * 0.5f).setLoopPingPong(numTimes).setEase(easeType).setDelay(delay).setOnComplete(onComplete);
    }

    protected virtual void DoTapFeedback()
    {
        // Stops any running pulse so it cannot overwrite the press scale set below.
        LeanTween.cancel(gameObject, true);

        // Buttons with no tap audio of their own fall back to the game's generic interaction
        // sound.
        if (m_onTapAudioEventData != null)
        {
            AudioManager.Instance.Play(m_onTapAudioEventData);
        }
        else
        {
            Game.Instance.PlayGenericInteractionAudioEvent();
        }

        // Coroutines cannot start on an inactive object, so completion runs at once instead of
        // after the scale animation.
        if (gameObject.activeSelf)
        {
            StartCoroutine(HandleTapFeedback());
        }
        else
        {
            OnTapFeedbackComplete();
        }
    }

    /// <summary>
    /// Holds the pressed scale for 0.1s and the normal scale for another 0.1s, then signals
    /// completion about 0.2s after the tap.
    /// </summary>
    protected virtual IEnumerator HandleTapFeedback()
    {
        transform.localScale = m_buttonDownScale;
        yield return new WaitForSeconds(0.1f);
        // Guards against the object being destroyed during the wait.
        if (transform != null)
        {
            transform.localScale = Vector3.one;
        }
        yield return new WaitForSeconds(0.1f);
        OnTapFeedbackComplete();
    }

    /// <summary>
    /// Subclass hook, always reached after tap feedback, whether immediately or at the end of the
    /// coroutine.
    /// </summary>
    protected virtual void OnTapFeedbackComplete()
    {
    }

    public virtual void OnHoldStart(Vector3 inputPos)
    {
        DoHoldStartFeedback();
    }

    public virtual void OnHold(Vector3 inputPos)
    {
        DoHoldFeedback();
    }

    public virtual void OnHoldEnd(Vector3 inputPos)
    {
        DoHoldEndFeedback();
    }

    public virtual bool ShouldBypassTapTimer()
    {
        return false;
    }

    protected virtual void DoHoldStartFeedback()
    {
        LeanTween.cancel(gameObject, true);

        // The generic sound plays only when none of the three hold audio events is set.
        if (m_onHoldStartAudioEventData != null)
        {
            // This class makes no assumptions about whether or not the audio is going to be a looping call, so its clip looping
            // property should be determined by whoever built the audio event
            m_holdAudioId = AudioManager.Instance.Play(m_onHoldStartAudioEventData);
        }
        else if (m_onHoldAudioEventData == null && m_onHoldEndAudioEventData == null)
        {
            Game.Instance.PlayGenericInteractionAudioEvent();
        }

        // The pressed scale stays for the whole hold; DoHoldEndFeedback restores it to one.
        transform.localScale = m_buttonDownScale;
    }

    protected virtual void DoHoldFeedback()
    {
        if (m_onHoldAudioEventData != null)
        {
            // No need to record this one since it doesn't loop forever
            AudioManager.Instance.Play(m_onHoldAudioEventData);
        }
    }

    protected virtual void DoHoldEndFeedback()
    {
        if (m_onHoldEndAudioEventData != null)
        {
            AudioManager.Instance.Play(m_onHoldEndAudioEventData);
        }

        // Stops the id stored by the last hold start. If no hold start audio was set, that id is
        // stale or zero.
        if (m_holdAudioLoops)
        {
            AudioManager.Instance.Stop(m_holdAudioId);
        }
        
        transform.localScale = Vector3.one;
    }
}
