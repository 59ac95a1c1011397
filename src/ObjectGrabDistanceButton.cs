using UnityEngine;

/// <summary>
/// Button for moving the magic hand away or towards the camera
/// </summary>
public class ObjectGrabDistanceButton : BaseButton
{
    /// <summary>
    /// The grab button that this button modifies
    /// </summary>
    [Tooltip("The grab button that this button modifies")]
    public ObjectGrabButton m_grabButton;
    /// <summary>
    /// Meters per second that the magic hand moves away from the camera, a negative value will move the magic hand towards the camera
    /// </summary>
    [Tooltip("Meters per second that the magic hand moves away from the camera, a negative value will move the magic hand towards the camera")]
    public float mMoveSpeed = 0.1f;

    public override void OnTap(Vector3 inputPos)
    {
        base.OnTap(inputPos);
        // A tap moves the hand for one frame only. At 0.1 m/s and 60fps that is about 1.7mm.
        OnHold(inputPos);
    }

    public override void OnHold(Vector3 inputPos)
    {
        base.OnHold(inputPos);

        if (m_grabButton.Target != null)
        {
            // Moves along the local forward axis, which only happens while an object is held. A
            // negative speed pulls the hand back.
            Vector3 delta = Vector3.forward * mMoveSpeed * Time.deltaTime;
            m_grabButton.m_magicHand.transform.localPosition += delta;
            // Re-aims the hand after it moves.
            m_grabButton.m_magicHand.UpdateFacing(m_grabButton.m_magicHand.transform.position);
        }
    }
}
