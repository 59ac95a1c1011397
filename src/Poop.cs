/*
 * Keeps a placed poop still and falling under gravity outside sandbox mode, and lets the base
 * floating actor move it once movement is enabled. ActivateMovement can be deferred while
 * m_movementDelayTimer is positive, and Update applies the queued request when the timer runs out.
 */
using UnityEngine;

public class Poop : BaseFloatingActor
{
    [Tooltip("The toilet that is controlling this poop")]
    public Toilet m_claimingToilet = null;

    [Tooltip("Whether or not this poop should move on its own")]
    public bool m_movementEnabled = true;

    [Tooltip("Timer used to delay movement")]
    public float m_movementDelayTimer = 0.0f;
    protected bool m_movementEnabledQueued = false;

    /// <summary>
    /// Outside sandbox mode the poop starts still and cannot be deleted; in sandbox mode it floats
    /// (or queues floating) and can be deleted.
    /// </summary>
    public override void OnPlaced()
    {
        if (!Game.Instance.IsSandboxMode)
        {
            DeactivateMovement();
        }
        else
        {
            ActivateMovement();
        }

        m_canBeDeleted = Game.Instance.IsSandboxMode;

        base.OnPlaced();
    }

    public void DeactivateMovement()
    {
        m_movementEnabled = false;
        // Clearing the queued flag cancels any activation still waiting on the delay timer.
        m_movementEnabledQueued = false;
        m_rigidbody.useGravity = true;
    }

    public void ActivateMovement()
    {
        // With a positive delay the request is only queued; Update turns movement on and gravity
        // off once the timer reaches zero.
        if (m_movementDelayTimer <= 0.0f)
        {
            m_movementEnabled = true;
            m_rigidbody.useGravity = false;
        }
        else
        {
            m_movementEnabledQueued = true;
        }
    }

    protected override void Update()
    {
        if (m_movementDelayTimer > 0.0f)
        {
            m_movementDelayTimer -= Time.deltaTime;
            if (m_movementDelayTimer <= 0.0f && m_movementEnabledQueued)
            {
                m_movementEnabled = true;
                m_rigidbody.useGravity = false;
                m_movementEnabledQueued = false;
            }
        }

        // While movement is off the base floating update is skipped entirely, leaving the
        // rigidbody to the gravity DeactivateMovement enabled.
        if (!m_movementEnabled)
        {
            return;
        }

        base.Update();
    }
}
