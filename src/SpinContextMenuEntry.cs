/*
 * A context menu entry for spinnable world objects that toggles an automatic Spin component on the
 * target and lets the player rotate the target by holding or dragging around the menu. The first
 * hold records the target's rotation and the ring's axes and shows the ring; each hold update
 * turns the ring toward the input and rotates the target about its up axis by the opposite angle.
 * Drag callbacks forward to the hold callbacks, and Update closes the menu once the entry has gone
 * unheld for m_rotationReleaseAutoHideTime after manual rotation began.
 */
using UnityEngine;

public class SpinContextMenuEntry : ContextMenuEntry, IDraggable
{
    //====================
    // member vars
    //====================
    [Tooltip("Audio event to play when automatic spinning starts")]
    public AudioEventData m_spinStartAudioEventData;
    [Tooltip("Audio event to play when automatic spinning stops")]
    public AudioEventData m_spinStopAudioEventData;

    [Tooltip("Time in seconds it takes for the context menu's rotation ring to disappear after the player lets go of this entry")]
    public float m_rotationReleaseAutoHideTime = 2f;
    /// <summary>
    /// Reset to 0 on each hold start; it counts only while released after manual rotation has
    /// begun.
    /// </summary>
    protected float m_rotationReleaseAutoHideTimer;

    protected Quaternion m_startRotation;
    /// <summary>
    /// Set on the first hold and never cleared here, so later holds keep measuring from the
    /// rotation recorded then.
    /// </summary>
    protected bool m_manualRotationStarted;

    protected bool m_isBeingHeld;
    /// <summary>
    /// Captured from the ring's parent at the first hold as the reference axes for the signed ring
    /// angle.
    /// </summary>
    protected Vector3 m_down;
    protected Vector3 m_right;

    //====================
    // member methods
    //====================
    public override bool IsAllowed(BaseWorldObject obj)
    {
        return obj.m_canSpin;
    }


    protected void Update()
    {
        // auto hide the ring if it has not been rotated for a certain amount of time
        if (m_manualRotationStarted == true && m_isBeingHeld == false)
        {
            // With the default of 2 s, the menu closes 2 s after the last release unless another
            // hold resets the timer.
            m_rotationReleaseAutoHideTimer += Time.deltaTime;
            if (m_rotationReleaseAutoHideTimer >= m_rotationReleaseAutoHideTime)
            {
                m_parent.CloseMenu();
            }
        }
    }


    public void SpinTarget()
    {
        if (m_parent.Target != null)
        {
            // add a spin component to the object if one doesn't already exists, otherwise destroy the one already there
            Spin spinComp = m_parent.Target.gameObject.GetComponent<Spin>();
            // Toggles the spin: adds Spin and plays the start audio when none exists, otherwise
            // destroys it and plays the stop audio.
            if (spinComp == null)
            {
                spinComp = m_parent.Target.gameObject.AddComponent<Spin>();

                if (m_spinStartAudioEventData != null)
                {
                    AudioManager.Instance.Play(m_spinStartAudioEventData, m_parent.Target.gameObject);
                }
            }
            else
            {
                GameObject.Destroy(spinComp);
                spinComp = null;

                if (m_spinStopAudioEventData != null)
                {
                    AudioManager.Instance.Play(m_spinStopAudioEventData, m_parent.Target.gameObject);
                }
            }
        }
    }


    override public void OnHoldStart(Vector3 inputPos)
    {
        m_isBeingHeld = true;
        m_rotationReleaseAutoHideTimer = 0f;
        // The held flag and the timer are updated before the target check, so they change even
        // when there is no target.
        base.OnHoldStart(inputPos);

        if (m_parent.Target == null)
        {
            return;
        }
         
        // stop the automatic rotation if there is one
        Spin spinComp = m_parent.Target.gameObject.GetComponent<Spin>();
        if (spinComp != null)
        {
            // Holding stops any automatic spin so manual rotation takes over.
            GameObject.Destroy(spinComp);

            if (m_spinStopAudioEventData != null)
            {
                AudioManager.Instance.Play(m_spinStopAudioEventData, m_parent.Target.gameObject);
            }
        }

        // record the starting rotation if manual rotation has not been initiated
        if (m_manualRotationStarted == false)
        {
            // Captured only once, so each angle is applied relative to this starting rotation.
            m_startRotation = m_parent.Target.transform.localRotation;
            m_manualRotationStarted = true;
            m_down = -transform.parent.up;
            m_right = transform.parent.right;
            m_parent.ShowRing();
        }
    }


    override public void OnHold(Vector3 inputPos)
    {
        base.OnHold(inputPos);

        if (m_parent.Target == null)
        {
            return;
        }

        // aim the context menu ring
        Vector3 dir = (m_parent.transform.position - inputPos).normalized;
        // Vector3.Angle gives 0 to 180 and the dot product with the right axis gives the sign;
        // input left of centre makes dir point along m_right, so the angle is +90, the ring rolls
        // 90 and the target turns -90 about its up axis.
        float angle = Vector3.Angle(m_down, dir) * Mathf.Sign(Vector3.Dot(m_right, dir));
        // Only the ring's z rotation is set, so any x and y rotation is cleared.
        m_parent.transform.localEulerAngles = new Vector3(0f, 0f, angle);

        // spin the target object to match the direction of the ring
        m_parent.Target.transform.localRotation = m_startRotation * Quaternion.AngleAxis(-angle, Vector3.up);
    }


    override public void OnHoldEnd(Vector3 inputPos)
    {
        // Calls DoHoldEndFeedback rather than the base OnHoldEnd; clearing the held flag lets
        // Update start the auto-hide countdown.
        DoHoldEndFeedback();
        m_isBeingHeld = false;
    }


    // IDraggable
    public void OnDragStart(Vector3 inputPos)
    {
        // Dragging reuses the hold path, so both inputs rotate the target the same way.
        this.OnHoldStart(inputPos);
    }


    public void OnDrag(Vector3 inputPos)
    {
        this.OnHold(inputPos);
    }


    public void OnDragEnd(Vector3 inputPos)
    {
        this.OnHoldEnd(inputPos);
    }
}
