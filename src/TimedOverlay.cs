/*
 * Counts m_displayTime down each frame from OnShown and then moves on to the next overlay. Hide
 * and both manual transitions stop the countdown first, so a later frame cannot start a second
 * transition.
 */
using UnityEngine;

/// <summary>
/// A sequence step that moves on to its next overlay by itself once it has been shown for a set time.
/// </summary>
public class TimedOverlay : SequenceOverlay
{
    [Tooltip("Time in seconds this overlay stays fully shown before moving on to the next overlay; 0 or less waits to be told")]
    public float m_displayTime = 3.0f;

    protected float m_displayTimer;
    protected bool m_isTimerRunning;

    protected override void OnShown()
    {
        base.OnShown();

        m_displayTimer = m_displayTime;
        // A display time of 0 or less leaves the timer off, so only an explicit call to
        // TransitionToNextOverlay moves on.
        m_isTimerRunning = (m_displayTime > 0.0f);
    }

    public override void Hide(bool optInstant = false)
    {
        m_isTimerRunning = false;
        base.Hide(optInstant);
    }

    public override void TransitionToNextOverlay()
    {
        m_isTimerRunning = false;
        base.TransitionToNextOverlay();
    }

    public override void TransitionToPreviousOverlay()
    {
        m_isTimerRunning = false;
        base.TransitionToPreviousOverlay();
    }

    protected virtual void Update()
    {
        if (!m_isTimerRunning || !m_isShown)
        {
            return;
        }

        m_displayTimer -= Time.deltaTime;
        if (m_displayTimer <= 0.0f)
        {
            m_isTimerRunning = false;
            TransitionToNextOverlay();
        }
    }
}
