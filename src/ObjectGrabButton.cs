using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ObjectGrabButton : BaseButton, IDraggable
{
    /// <summary>
    /// The magic hand being controlled by this button
    /// </summary>
    [Tooltip("The magic hand being controlled by this button")]
    public MagicHand m_magicHand;

    /// <summary>
    /// Number of seconds to wait before retracting the magic hand if nothing was grabbed
    /// </summary>
    [Tooltip("Number of seconds to wait before retracting the magic hand if nothing was grabbed")]
    public float m_missGrabRetractDelay = 0.5f;

    /// <summary>
    /// Number of times to play the open close animation of the magic hand when nothing was grabbed
    /// </summary>
    [Tooltip("Number of times to play the open close animation of the magic hand when nothing was grabbed")]
    public int m_missGrabOpenCloseCount = 2;

    /// <summary>
    /// The velocity of a thrown world object as it leaves the magic hand
    /// </summary>
    [Tooltip("The speed of a thrown world object as it leaves the magic hand")]
    public float m_throwVelocity = 1.0f;

    /// <summary>
    /// Number of pixels the player has to grab in order to activate a throw action 
    /// </summary>
    [Tooltip("Number of pixels the player has to grab in order to activate a throw action ")]
    public float m_throwDragThreshold = 50;

    /// <summary>
    /// Number of seconds after the player's initial touch to wait before ignore any throw actions
    /// </summary>
    [Tooltip("Number of seconds after the player's initial touch to wait before ignore any throw actions")]
    public float m_flickTimeOut = 0.5f;

    protected Vector3 m_dragStartPos;
    protected float m_dragTimer;
    protected bool m_initialGrabCompleted;

    /// <summary>
    /// Null means the hand holds nothing.
    /// </summary>
    public BaseWorldObject Target
    {
        get { return m_magicHand.Target; }
    }

    public override void OnTap(Vector3 inputPos)
    {
        base.OnTap(inputPos);

        // With an empty hand, a tap attempts a grab and is ignored while the hand is animating. A
        // miss plays open/close, then releases and retracts after m_missGrabRetractDelay.
        if (Target == null)
        {
            if (m_magicHand.IsAnimating)
            {
                return;
            }
            m_magicHand.GrabObject(() =>
                {
                    m_magicHand.ParentTargetToHand();
                    m_magicHand.MoveObjectToHoldingPosition();
                },
                () =>
                {
                    m_magicHand.PlayOpenClose(m_missGrabRetractDelay, m_missGrabOpenCloseCount);
                    LetGo(m_missGrabRetractDelay);
                }, false, true);
        }
        else
        {
            // While the targeting indicator floats, the held object is not pinned and
            // ShowNoDisplay is dispatched instead.
            if (Game.Instance.PlayerInputManager.m_targetingIndicator.TargetingIndicatorIsFloating)
            {
                GameplayEventManager.Dispatch(GameplayEventId.ShowNoDisplay);
            }
            else
            {
                m_magicHand.Pin(m_magicHand.IsAnimating);
            }
        }        
    }

    /// <summary>
    /// Checks if the object with the prefab id exists in the bounds of the play space
    /// and if so, grabs it and plays an animation
    /// </summary>
    /// <param name="prefabId">Prefab id of the object to grab</param>
    /// <returns>True if the grab was a success, false if it couldn't grab the object with the given prefabId</returns>
    public bool GrabObject(int prefabId)
    {
        // Fails at once if this hand already holds something.
        if (m_magicHand.Target != null)
        {
            return false;
        }
        // The first suitable candidate in list order is picked.
        List<BaseWorldObject> listOfSimiliarObjectIds = BaseWorldObject.FindObjectsWithPrefabId(prefabId);
        BaseWorldObject target = null;
        for (int i = 0, count = listOfSimiliarObjectIds.Count; i < count; ++i)
        {
            BaseWorldObject candidate = listOfSimiliarObjectIds[i];
            if (candidate != null)
            {
                // Make sure the object we're picking is not already held by a magic hand
                if (candidate.m_canBeManipulated
                    && candidate != UIManager.Instance.m_rightGrabButton.m_magicHand.Target
                    && candidate != UIManager.Instance.m_leftGrabButton.m_magicHand.Target)
                {
                    // Skip any playeractors being externally controlled by mind control or otherwise
                    BaseGroundActor actor = candidate as BaseGroundActor;
                    if (actor != null && actor.IsBeingExternallyControlled)
                    {
                        continue;
                    }

                    target = candidate;
                    break;
                }
            }
        }

        if (target == null)
        {
            return false;
        }

        // Equipment has to be unequipped first, so the grab happens in the callback. The method
        // still returns true before the grab has happened.
        if (m_magicHand.ActiveEquipment != null)
        {
            m_magicHand.UnequipSelf(() =>
            {
                m_magicHand.GrabObject(target);
            });
        }
        else
        {
            m_magicHand.GrabObject(target);
        }

        return true;
    }

    public override void OnHoldStart(Vector3 inputPos)
    {
        base.OnHoldStart(inputPos);
        m_initialGrabCompleted = false;

        // Holding with an empty hand attempts a grab. Holding with an object makes the hand follow
        // the input point.
        if (m_magicHand.Target == null)
        {
            m_magicHand.GrabObject(m_magicHand.ParentTargetToHand, m_magicHand.LetGo, false, false);
        }
        else
        {
            m_magicHand.MoveHandToRayPoint(inputPos);
        }
    }

    public override void OnHold(Vector3 inputPos)
    {
        base.OnHold(inputPos);
        // The hand follows the input only after the initial grab motion has finished.
        if (!m_initialGrabCompleted)
        {
            if (!m_magicHand.IsAnimating)
            {
                m_initialGrabCompleted = true;
            }
        }
        else
        {
            m_magicHand.MoveHandToRayPoint(inputPos);
        }
    }

    public override void OnHoldEnd(Vector3 inputPos)
    {
        base.OnHoldEnd(inputPos);

        // On release, a held object is placed at the input point. If the indicator is floating, it
        // returns to the holding position instead.
        if (m_magicHand.Target != null)
        {
            if (Game.Instance.PlayerInputManager.m_targetingIndicator.TargetingIndicatorIsFloating)
            {
                GameplayEventManager.Dispatch(GameplayEventId.ShowNoDisplay);
                m_magicHand.MoveObjectToHoldingPosition();
            }
            else
            {
                m_magicHand.Place(inputPos);
            }
        }
        else
        {
            // On release with an empty hand, a grab is attempted with different flags from the tap
            // grab.
            m_magicHand.GrabObject(() =>
            {
                m_magicHand.ParentTargetToHand();
                m_magicHand.MoveObjectToHoldingPosition();
            },
            () =>
            {
                LetGo(m_missGrabRetractDelay);
                m_magicHand.PlayOpenClose(m_missGrabRetractDelay, m_missGrabOpenCloseCount);
            }, true, true);
        }
    }

    /// <summary>
    /// Releases the target and, by default, retracts the hand after optRetractDelay seconds.
    /// </summary>
    public void LetGo(float optRetractDelay = 0, bool optDoRetract = true)
    {
        m_magicHand.LetGo();
        if (optDoRetract)
        {
            m_magicHand.Retract(false, null, optRetractDelay);
        }
    }

    public void ThrowObject()
    {
        if (m_magicHand.Target == null)
        {
            return;
        }

        // Kept in a local so the delayed callback acts on this object after LetGo releases it.
        BaseWorldObject targetObj = m_magicHand.Target;
        Vector3 dir = Game.Instance.PlayerInputManager.m_targetingIndicator.transform.position - m_magicHand.transform.position;
        // The distance is read before normalizing because it sets the throw arc below.
        float dist = dir.magnitude;
        dir.Normalize();
        // The hand first reaches 0.25 units toward the indicator, and the object is released when
        // that finishes.
        m_magicHand.Grab(m_magicHand.transform.position + dir * 0.25f, () => 
            {
                targetObj.OnPlaced();
                LetGo(0, false);

                if (targetObj.m_rigidbody == null)
                {
                    targetObj.gameObject.AddComponent<Rigidbody>();
                }

                targetObj.m_rigidbody.velocity = Vector3.zero;
                targetObj.m_rigidbody.angularVelocity = Vector3.zero;

                // The upward lift grows with distance up to 5 units. At 2.5 units the lift is 0.25
                // of camera up, and beyond 5 it is 0.5. Normalizing keeps the speed at
                // m_throwVelocity.
                Vector3 throwDir = dir + Camera.main.transform.up * 0.5f * Mathf.Clamp01(dist / 5);
                throwDir.Normalize();
                // VelocityChange ignores mass, so every object leaves at the same speed.
                targetObj.m_rigidbody.AddForce(throwDir * m_throwVelocity, ForceMode.VelocityChange);

                m_magicHand.SetOpenAngle(m_magicHand.m_defaultOpenAngle);
                m_magicHand.Retract();
            });
    }

    /// <summary>
    /// Drags are forwarded to the hold handlers.
    /// </summary>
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
