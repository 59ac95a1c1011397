/*
 * Advances to the next overlay the first time the chosen gameplay event fires while shown,
 * ignoring its payload.
 */
using UnityEngine;

public class GameplayEventOverlay : TimedOverlay
{
    [Tooltip("The gameplay event to listen to")]
    public GameplayEventId m_eventId;

    public override void Show(bool optInstant = false, float optDelay = 0)
    {
        // Listening only between Show and Hide keeps the event from advancing a hidden overlay.
        GameplayEventManager.Register(m_eventId, OnWorldObjectInteraction);

        base.Show(optInstant, optDelay);
    }

    public override void Hide(bool optInstant = false)
    {
        GameplayEventManager.Unregister(m_eventId, OnWorldObjectInteraction);

        base.Hide(optInstant);
    }

    public void OnWorldObjectInteraction(object data)
    {
        TransitionToNextOverlay();
    }
}
