using UnityEngine;

/// <summary>
/// Actor that floats (saucers, UFOs, poops, flying enemies): a rigidbody without gravity that is pushed toward a
/// desired point, held m_hoverDistance off the surface below that point along m_desiredNormal, at a capped speed,
/// turning upright against m_desiredNormal. Wandering and circling move the desired point.
/// </summary>
public class BaseFloatingActor : BaseActor
{
    /// <summary>
    /// Per second: how fast the wished-for velocity closes in on the desired point (higher = snappier arrival).
    /// </summary>
    protected const float kArrivalGain = 2f;

    [Tooltip("Distance in meters the actor keeps from the surface below its desired point")]
    public float m_hoverDistance = 0.2f;
    [Tooltip("Force (per unit mass) pushing the actor toward its desired point")]
    public float m_movementForce = 10f;
    [Tooltip("Max speed in meters per second")]
    public float m_maxSpeed = 1f;

    protected Vector3 m_desiredPos;
    protected Vector3 m_desiredNormal = Vector3.up;
    protected float m_speedScale = 1f;

    protected override Vector3 UpDirection
    {
        get { return m_desiredNormal; }
    }

    protected override void Awake()
    {
        base.Awake();

        m_desiredPos = transform.position;
    }

    /// <summary>
    /// Once placed, the actor hovers where it was put (without changing what it was told to do).
    /// </summary>
    public override void OnPlaced()
    {
        base.OnPlaced();

        m_desiredNormal = Vector3.up;
        m_desiredPos = GetHoverPoint(transform.position, m_desiredNormal);
    }

    /// <summary>
    /// Sets the point the actor flies to, the normal of the surface it hovers over and its movement mode.
    /// </summary>
    public void SetDesiredPos(Vector3 pos, Vector3 up, MovementMode mode = MovementMode.Default)
    {
        m_desiredNormal = up.sqrMagnitude > 0.000001f ? up.normalized : Vector3.up;
        m_desiredPos = GetHoverPoint(pos, m_desiredNormal);
        m_speedScale = 1f;

        SetMovementMode(mode);
    }

    /// <summary>
    /// Flying to a point is setting it as the desired point.
    /// </summary>
    public override void MoveTo(Vector3 pos, Vector3 up)
    {
        SetDesiredPos(pos, up, MovementMode.Default);
    }

    protected override void Update()
    {
        base.Update();

        if (!m_hasBeenPlaced || m_isMarkedForDeletion)
        {
            return;
        }

        PushTowardsDesiredPos();

        Quaternion upright = Quaternion.FromToRotation(transform.up, m_desiredNormal) * transform.rotation;
        transform.rotation = Quaternion.RotateTowards(transform.rotation, upright, m_turnSpeed * Time.deltaTime);
    }

    /// <summary>
    /// A stopped actor holds where it is.
    /// </summary>
    protected override void SetMovementMode(MovementMode mode)
    {
        base.SetMovementMode(mode);

        if (mode == MovementMode.Stopped)
        {
            m_desiredPos = GetHoverPoint(transform.position, m_desiredNormal);
        }
    }

    /// <summary>
    /// Wandering and circling steer by moving the desired point, kept inside the world bounds.
    /// Returns false when the point had to be pulled back into the world bounds.
    /// </summary>
    protected override bool SteerTowards(Vector3 point, float speedScale)
    {
        bool inside = true;
        if (Game.Instance != null)
        {
            Bounds bounds = Game.Instance.m_worldBounds;
            if (bounds.size.sqrMagnitude > 0f)
            {
                Vector3 min = bounds.min;
                Vector3 max = bounds.max;
                Vector3 clamped = new Vector3(Mathf.Clamp(point.x, min.x, max.x), Mathf.Clamp(point.y, min.y, max.y), Mathf.Clamp(point.z, min.z, max.z));
                inside = clamped == point;
                point = clamped;
            }
        }

        m_desiredPos = GetHoverPoint(point, m_desiredNormal);
        m_speedScale = speedScale;
        return inside;
    }

    /// <summary>
    /// Distance to the point as the actor would hover at it.
    /// </summary>
    protected override float DistanceTo(Vector3 point)
    {
        return Vector3.Distance(transform.position, GetHoverPoint(point, m_desiredNormal));
    }

    /// <summary>
    /// The given point, raised so that it stays m_hoverDistance off a surface right below it along the normal.
    /// </summary>
    protected Vector3 GetHoverPoint(Vector3 pos, Vector3 normal)
    {
        if (m_hoverDistance <= 0f)
        {
            return pos;
        }

        RaycastHit hit;
        Ray ray = new Ray(pos + normal * m_hoverDistance, -normal);
        if (Physics.Raycast(ray, out hit, m_hoverDistance * 2f, Utils.kTerrainAndWorldBoundsLayerMask))
        {
            Vector3 hoverPos = hit.point + normal * m_hoverDistance;
            if (Vector3.Dot(hoverPos - pos, normal) > 0f)
            {
                return hoverPos;
            }
        }

        return pos;
    }

    /// <summary>
    /// Changes the body's velocity toward one that brings it to the desired point, capped at the max speed,
    /// by at most m_movementForce per second. A kinematic body is left to whoever moves it.
    /// </summary>
    protected void PushTowardsDesiredPos()
    {
        Vector3 desiredVelocity = Vector3.ClampMagnitude((m_desiredPos - transform.position) * kArrivalGain, m_maxSpeed * m_speedScale);

        Rigidbody body = m_rigidbody;
        if (body == null)
        {
            transform.position += desiredVelocity * Time.deltaTime;
            return;
        }

        if (body.isKinematic)
        {
            return;
        }

        Vector3 steer = Vector3.ClampMagnitude(desiredVelocity - body.velocity, m_movementForce * Time.deltaTime);
        body.velocity = body.velocity + steer;
    }
}
