/*
 * Fires a laser effect from the ray gun, using a magic hand when one is assigned. A tap emits one
 * burst, while a hold streams the effect until release. The drag callbacks pass straight to the
 * hold handlers, so dragging acts like holding. Without a magic hand, only the laser VFX runs and
 * the animator's Fire flag is never set.
 */
using UnityEngine;

public class SizeModifierButton : BaseButton, IDraggable
{
	[Tooltip("The particle system to fire when this button is pressed")]
	public LaserVFX m_laserVFX;

    [Tooltip("The animator controlling the ray gun")]
    public Animator m_laserAnimator;

	[Tooltip("The magic hand to move to give additional feedback that the gun is firing")]
	public MagicHand m_magicHand;

    /// <summary>
    /// Becomes true once the magic hand stops animating after a hold starts. Until then OnHold
    /// leaves the hand alone, so its first move into use position is not cut short.
    /// </summary>
    private bool m_initialGrabCompleted;

    public override void OnTap( Vector3 inputPos )
    {
        base.OnTap(inputPos);

		if( m_magicHand != null )
		{
            // While the hand is mid-animation, only a burst is emitted and the running hand
            // movement is left alone.
            if( m_magicHand.IsAnimating )
            {
                m_laserVFX.Emit(1);
            }
            else
            {
                m_laserAnimator.SetBool("Fire", true);
                m_magicHand.MoveToUsePosition( () =>
                    {
                        m_laserVFX.Emit(1);
                        m_laserAnimator.SetBool("Fire", false);
                        m_magicHand.MoveObjectToHoldingPosition(null, false, 0.25f);  // Not grabbing anything, move back to resting position
                    } );
            }
		}
		else
		{
			m_laserVFX.Emit(1);
		}
    }

    public override void OnHoldStart(Vector3 inputPos)
    {
        base.OnHoldStart(inputPos);

        // Reset on each hold start, so a new hold waits again for the hand to settle.
        m_initialGrabCompleted = false;

        if ( m_magicHand != null)
        {
            m_magicHand.MoveToUsePosition( () =>
            {
                m_laserVFX.StartEmitting();
                m_laserAnimator.SetBool("Fire", true);
            });
        }
        else
        {
            m_laserVFX.StartEmitting();
        }
    }

    public override void OnHold(Vector3 inputPos)
    {
		base.OnHold(inputPos);

        if (m_magicHand == null)
        {
            return;
        }

        if (!m_initialGrabCompleted)
        {
            // Let the magic hand get into position before refreshing the use, it synchronizes better that way
            if (!m_magicHand.IsAnimating)
            {
                m_initialGrabCompleted = true;
            }
        }
        else
        {
            m_magicHand.MoveToUsePosition(null, true, 0f);
        }
    }

    public override void OnHoldEnd(Vector3 inputPos)
    {
		base.OnHoldEnd(inputPos);

        m_laserVFX.StopEmitting();

		if( m_magicHand != null )
		{
            m_laserAnimator.SetBool("Fire", false);
			m_magicHand.MoveObjectToHoldingPosition(null, false, 0f);	// Not grabbing anything, move back to resting position
		}
    }

    public void OnDragStart(Vector3 inputPos)
    {
        OnHoldStart(inputPos);
    }

    public void OnDrag(Vector3 inputPos)
    {
        OnHold(inputPos);
    }

    public void OnDragEnd(Vector3 inputPos)
    {
        OnHoldEnd(inputPos);
    }
}
