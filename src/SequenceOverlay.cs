using UnityEngine;

/// <summary>
/// One step of a chain of screens (e.g. title -> save list -> localize). Knows the overlay that comes after it and the one
/// before it, and moves between them through UIManager (ShowSelf hides the current overlay).
/// </summary>
public class SequenceOverlay : BaseUIOverlay
{
    [Tooltip("Overlay to show when this step is done; if empty, this overlay just closes (back to the game)")]
    public BaseUIOverlay m_nextOverlay;

    [Tooltip("Overlay to go back to (device back button); if empty, the back button stays on this overlay")]
    public BaseUIOverlay m_previousOverlay;

    /// <summary>
    /// Moves on to the next overlay, or closes this overlay if there is none.
    /// </summary>
    public virtual void TransitionToNextOverlay()
    {
        if (m_nextOverlay != null)
        {
            m_nextOverlay.ShowSelf();
        }
        else
        {
            HideSelf();
        }
    }

    /// <summary>
    /// Goes back to the previous overlay, or closes this overlay if there is none.
    /// </summary>
    public virtual void TransitionToPreviousOverlay()
    {
        if (m_previousOverlay != null)
        {
            m_previousOverlay.ShowSelf();
        }
        else
        {
            HideSelf();
        }
    }

    /// <summary>
    /// Called when the device back button is pressed while this overlay is showing: goes back to the previous overlay
    /// when there is one.
    /// </summary>
    public override void OnDeviceBackButtonPressed()
    {
        base.OnDeviceBackButtonPressed();

        if (m_previousOverlay != null)
        {
            TransitionToPreviousOverlay();
        }
    }
}
