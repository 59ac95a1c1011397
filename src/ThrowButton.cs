using UnityEngine;

public class ThrowButton : BaseButton
{
    [Tooltip("The grab button controlling the magic hand this button affects")]
    public ObjectGrabButton m_grabButton;

	[Tooltip("How fast the held object should move at the moment of release")]
	public float m_throwVelocity = 1f;

    public override void OnTap( Vector3 inputPos )
    {
        base.OnTap(inputPos);

        // Nothing is held, so nothing is thrown.
        if( m_grabButton.Target == null )
        {
            return;
        }

        // Captured for the callback, which runs only after the hand has moved.
        BaseWorldObject target = m_grabButton.Target;

        // Push the object toward the camera view ray, similar to placing
        // BaseWorldObject's PlacementRaycast is not used since that uses the targeting indicator's transform
        // which won't work if there is not floor under the ray. Tested and throws off player flow.
        Vector3 dir = Game.Instance.PlayerInputManager.m_targetingIndicator.transform.position - m_grabButton.m_magicHand.transform.position;
        float dist = dir.magnitude;
        dir.Normalize();

        // The hand moves 0.25 units toward the targeting indicator before letting go.
        m_grabButton.m_magicHand.Grab( m_grabButton.m_magicHand.transform.position + (dir * 0.25f), () =>
            {
                target.OnPlaced();
                
                m_grabButton.LetGo( 0f, false );

                if( target.m_rigidbody != null )
                {
                    // Existing motion is cleared so the throw speed is exactly m_throwVelocity.
                    target.m_rigidbody.velocity = Vector3.zero;
                    target.m_rigidbody.angularVelocity = Vector3.zero;

                    // The upward lift grows with distance and is capped at 5 units. For example, a
                    // distance of 2.5 adds 0.25 of camera-up before normalizing, and 5 or more
                    // adds 0.5.
                    dir = (dir + (Camera.main.transform.up * 0.5f * Mathf.Clamp01(dist/5f))).normalized;
                    target.m_rigidbody.AddForce( dir * m_throwVelocity, ForceMode.VelocityChange);
                }
                
                m_grabButton.m_magicHand.SetOpenAngle( m_grabButton.m_magicHand.m_defaultOpenAngle );
                m_grabButton.m_magicHand.Retract( false );
            } );
    }
}
