using UnityEngine;

public class PinButton : BaseButton
{
    /// <summary>
    /// The grab button that that controls the magic hand to manipulate
    /// </summary>
    [Tooltip("The grab button that that controls the magic hand to manipulate")]
    public ObjectGrabButton m_grabButton;
   
    public override void OnTap(Vector3 inputPos)
    {
        base.OnTap(inputPos);
        // Pins through the grab button's hand, with no check here for a held target.
        m_grabButton.m_magicHand.Pin();
    }
}
