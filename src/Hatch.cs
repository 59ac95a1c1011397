using UnityEngine;

/// <summary>
/// Floor hatch of shooter mode. Once placed it opens and its lift rises, carrying m_liftObject (the mech) up;
/// the carried object is placed when the lift is up.
/// </summary>
public class Hatch : BaseWorldObject
{
    [Tooltip("Lift platform that rises out of the hatch; the carried object is its child")]
    public Transform m_hatchLift;
    [Tooltip("World object carried up by the lift")]
    public BaseWorldObject m_liftObject;
    [Tooltip("Distance in meters (along the hatch's up) the lift rises")]
    public float m_liftHeight = 0.5f;
    [Tooltip("Time in seconds the lift takes to rise")]
    public float m_liftTime = 2f;
    [Tooltip("Time in seconds the hatch takes to open before the lift rises")]
    public float m_openDelay = 1f;

    /// <summary>
    /// Opens the hatch and raises the lift.
    /// </summary>
    public override void OnPlaced()
    {
        base.OnPlaced();

        if (m_animator != null)
        {
            m_animator.SetBool("Open", true);
        }

        if (m_hatchLift == null)
        {
            OnLiftRaised();
            return;
        }

        Vector3 raisedPos = m_hatchLift.localPosition + Vector3.up * m_liftHeight;
        LeanTween.cancel(m_hatchLift.gameObject);
        LeanTween.moveLocal(m_hatchLift.gameObject, raisedPos, m_liftTime)
            .setDelay(m_openDelay)
            .setEase(LeanTweenType.easeInOutSine)
            .setOnComplete(OnLiftRaised);
    }

    /// <summary>
    /// The lift is up: the carried object now stands in the world.
    /// </summary>
    protected void OnLiftRaised()
    {
        if (m_liftObject != null)
        {
            m_liftObject.OnPlaced();
        }
    }
}
