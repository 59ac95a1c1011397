/*
 * Drives a MagicHand in response to tap, hold and drag input, on top of BaseButton's scale and
 * audio feedback. A tap moves the hand to its use position and, once that finishes, back to
 * holding, but only if the hand is not already animating. Hold start moves the hand to the use
 * position. Hold ticks wait until that first animation ends, then reissue the use move each tick.
 * Hold end returns the hand to holding. Subclasses hook in through the virtual callbacks.
 */
using UnityEngine;

public class BaseEquipmentActionButton : BaseButton, IDraggable
{
    /// <summary>
    /// The magic hand to move to give additional feedback that the gun is firing
    /// </summary>
    [Tooltip("The magic hand to move to give additional feedback that the gun is firing")]
    public MagicHand m_magicHand;

    /// <summary>
    /// Cleared at every hold start and set on the first hold tick where the hand has stopped
    /// animating. Until then, ticks do not reissue the use move, so the initial grab animation is
    /// not interrupted.
    /// </summary>
    private bool m_initialGrabCompleted;

    public override void OnTap(Vector3 inputPos)
    {
        base.OnTap(inputPos);

        // A tap during any hand motion only gets the base feedback, so a running use-then-return
        // chain is not restarted partway.
        if (m_magicHand != null && !m_magicHand.IsAnimating)
        {
            StartTapAnimation();
        }
    }

    protected virtual void StartTapAnimation()
    {
        m_magicHand.MoveToUsePosition(OnTapAnimationComplete, false, 0f);
    }

    protected virtual void OnTapAnimationComplete()
    {
        m_magicHand.MoveObjectToHoldingPosition(OnTapReset, false, 0.25f);
    }

    protected virtual void OnTapReset()
    {
    }

    public override void OnHoldStart(Vector3 inputPos)
    {
        base.OnHoldStart(inputPos);
        m_initialGrabCompleted = false;

        if (m_magicHand != null)
        {
            StartHoldAnimation();
        }
    }

    protected virtual void StartHoldAnimation()
    {
        m_magicHand.MoveToUsePosition(() =>
        {
            OnHoldAnimationComplete();
        }, m_magicHand.IsAnimating, 0f);
    }

    protected virtual void OnHoldAnimationComplete()
    {
    }

    public override void OnHold(Vector3 inputPos)
    {
        base.OnHold(inputPos);
        // base.OnHold has already played its audio, so only the hand logic is skipped when no hand
        // is assigned.
        if (m_magicHand == null)
        {
            return;
        }

        if (!m_initialGrabCompleted)
        {
            if (!m_magicHand.IsAnimating)
            {
                m_initialGrabCompleted = true;
            }
        }
        else
        {
            OnHoldAnimationStay();
        }
    }

    protected virtual void OnHoldAnimationStay()
    {
        // Runs on each hold tick once the initial grab is done, with no callback, so it keeps the
        // hand pinned to the use position.
        m_magicHand.MoveToUsePosition(null, true, 0f);
    }

    public override void OnHoldEnd(Vector3 inputPos)
    {
        base.OnHoldEnd(inputPos);

        if (m_magicHand != null)
        {
            EndHoldAnimation();
        }
    }

    public virtual void EndHoldAnimation()
    {
        m_magicHand.MoveObjectToHoldingPosition(null, false, 0f);
    }

    /// <summary>
    /// Drag events reuse the hold handlers, so a drag shares m_initialGrabCompleted and behaves
    /// exactly like a hold.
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
