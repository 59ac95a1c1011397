using UnityEngine;

/// <summary>
/// Base of every creature that moves by itself (people, snowmen, saucers, UFOs, poops, enemies).
/// An actor wanders, moves to a point, circles a target and interacts with objects or points it is told to.
/// When it can be selected, a tap selects it through the PlayerInputManager so the player can command it.
/// </summary>
public class BaseActor : BaseWorldObject
{
    /// <summary>
    /// What the actor is doing with its movement.
    /// Ground actors idle in None or Stopped, floating actors hold their desired point in Default.
    /// </summary>
    public enum MovementMode
    {
        None,           // idle, nothing to do
        Default,        // floating actors: hold the desired point
        Stopped,        // idle after being stopped or after arriving at a point
        Wander,         // roaming in random directions
        MoveToPoint,    // moving to a point, then Stopped
        Circle,         // circling a target
        Path,           // ground actors: following (or leaving) a path of an IPathable
        PathCompleted   // ground actors: at the end of a path (e.g. inside a house)
    }

    /// <summary>
    /// Time in seconds an auto wandering actor stays idle before it wanders again.
    /// </summary>
    protected const float kIdleTimeBeforeAutoWander = 2f;

    /// <summary>
    /// Angle in degrees the circling point leads the actor around its target.
    /// </summary>
    protected const float kCirclingLeadAngle = 30f;

    /// <summary>
    /// Speed scale used while circling a target.
    /// </summary>
    protected const float kCirclingSpeedScale = 0.75f;

    [Tooltip("Whether or not the player can select this actor with a tap and command it")]
    public bool m_canBeSelected = true;
    [Tooltip("Whether or not the actor starts wandering by itself when it has nothing to do")]
    public bool m_shouldAutoWander = false;
    [Tooltip("Meters per second the actor moves at full speed (scaled by its size for walkers)")]
    public float m_moveSpeed = 0.15f;
    [Tooltip("Degrees per second the actor turns")]
    public float m_turnSpeed = 360f;
    [Tooltip("Distance in meters at which a destination counts as reached")]
    public float m_arrivalDistance = 0.05f;
    [Tooltip("Max time in seconds before a wandering actor picks a new direction")]
    public float m_maxTimeBetweenWanderDirectionChange = 3f;
    [Tooltip("Smallest radius in meters used when circling a world object")]
    public float m_minCirclingRadius = 0.1f;

    protected MovementMode m_currentMovementMode = MovementMode.None;
    protected bool m_isSelected;
    protected float m_idleTimer;

    protected Vector3 m_moveTarget;

    protected Vector3 m_wanderDirection;
    protected float m_wanderSpeed = 1f;
    protected float m_wanderTimer;

    protected Transform m_circlingTarget;
    protected BaseWorldObject m_circlingTargetWorldObj;
    protected float m_circlingRadius;
    protected bool m_circlingStarted;

    protected Color[] m_originalColors;

    public MovementMode CurrentMovementMode { get { return m_currentMovementMode; } }

    /// <summary>
    /// Up direction of the actor's movement plane.
    /// </summary>
    protected virtual Vector3 UpDirection
    {
        get { return transform.up; }
    }

    /// <summary>
    /// A tap on a selectable actor selects it for commands, besides the usual world object tap.
    /// </summary>
    public override void OnTap(Vector3 inputPos)
    {
        base.OnTap(inputPos);

        if (!m_canBeSelected || !m_hasBeenPlaced || Game.Instance == null)
        {
            return;
        }

        PlayerInputManager inputManager = Game.Instance.PlayerInputManager;
        if (inputManager != null && inputManager.SelectedActor != this)
        {
            inputManager.SelectActor(this);
        }
    }

    /// <summary>
    /// Called by the PlayerInputManager when the player selects this actor: it stops and waits for a command.
    /// </summary>
    public virtual void OnSelect()
    {
        m_isSelected = true;

        if (m_currentMovementMode != MovementMode.Path && m_currentMovementMode != MovementMode.PathCompleted)
        {
            Stop();
        }
    }

    /// <summary>
    /// Called by the PlayerInputManager when this actor is no longer selected.
    /// </summary>
    public virtual void OnDeselect()
    {
        m_isSelected = false;
        m_idleTimer = 0f;
    }

    /// <summary>
    /// Starts roaming in random directions.
    /// </summary>
    public virtual void StartWandering()
    {
        SetMovementMode(MovementMode.Wander);
        m_wanderTimer = 0f;
    }

    /// <summary>
    /// Stops whatever movement the actor is doing.
    /// </summary>
    public virtual void Stop()
    {
        SetMovementMode(MovementMode.Stopped);
    }

    /// <summary>
    /// Moves to the given point, keeping the current up direction.
    /// </summary>
    public void MoveTo(Vector3 pos)
    {
        MoveTo(pos, UpDirection);
    }

    /// <summary>
    /// Moves to the given point on a surface whose up direction is given.
    /// </summary>
    public virtual void MoveTo(Vector3 pos, Vector3 up)
    {
        m_moveTarget = pos;
        SetMovementMode(MovementMode.MoveToPoint);
    }

    /// <summary>
    /// Interacts with the given world object (e.g. the one the player tapped while this actor was selected): goes to it and circles it.
    /// </summary>
    /// <param name="target">World object to interact with</param>
    /// <param name="screenPos">Screen position where the target was tapped</param>
    public virtual void InteractWith(BaseWorldObject target, Vector3 screenPos)
    {
        if (target == null || target == this)
        {
            return;
        }

        CircleObject(target);
    }

    /// <summary>
    /// Interacts with the given world position: moves there.
    /// </summary>
    public virtual void InteractWith(Vector3 worldPos)
    {
        MoveTo(worldPos);
    }

    /// <summary>
    /// Circles the given transform at the given radius.
    /// </summary>
    public void CircleObject(Transform target, float radius)
    {
        if (target == null)
        {
            return;
        }

        if (m_currentMovementMode == MovementMode.Circle && m_circlingStarted)
        {
            OnCirclingEnd();
        }

        m_circlingTarget = target;
        m_circlingTargetWorldObj = target.GetComponent<BaseWorldObject>();
        m_circlingRadius = Mathf.Max(radius, 0.01f);
        m_circlingStarted = false;

        SetMovementMode(MovementMode.Circle);
    }

    /// <summary>
    /// Circles the given world object just outside its bounds.
    /// </summary>
    public void CircleObject(BaseWorldObject target)
    {
        if (target == null)
        {
            return;
        }

        Vector3 targetExtents = target.GetBounds().extents;
        Vector3 ownExtents = GetBounds().extents;
        // objects without colliders give empty (negative) bounds: they count as points
        float radius = Mathf.Max(0f, Mathf.Max(targetExtents.x, targetExtents.z)) + Mathf.Max(0f, Mathf.Max(ownExtents.x, ownExtents.z));

        CircleObject(target.transform, Mathf.Max(radius, m_minCirclingRadius));
        m_circlingTargetWorldObj = target;
    }

    /// <summary>
    /// Tints all of the actor's renderers with the given color (e.g. when it takes damage).
    /// </summary>
    public void SetColor(Color color)
    {
        if (m_renderers == null)
        {
            return;
        }

        if (m_originalColors == null || m_originalColors.Length != m_renderers.Length)
        {
            m_originalColors = new Color[m_renderers.Length];
            for (int i = 0, length = m_renderers.Length; i < length; i++)
            {
                Renderer rend = m_renderers[i];
                if (rend != null && rend.material.HasProperty("_Color"))
                {
                    m_originalColors[i] = rend.material.color;
                }
            }
        }

        for (int i = 0, length = m_renderers.Length; i < length; i++)
        {
            Renderer rend = m_renderers[i];
            if (rend != null && rend.material.HasProperty("_Color"))
            {
                rend.material.color = color;
            }
        }
    }

    /// <summary>
    /// Restores the colors the renderers had before SetColor.
    /// </summary>
    public void ResetColor()
    {
        if (m_renderers == null || m_originalColors == null)
        {
            return;
        }

        for (int i = 0, length = Mathf.Min(m_renderers.Length, m_originalColors.Length); i < length; i++)
        {
            Renderer rend = m_renderers[i];
            if (rend != null && rend.material.HasProperty("_Color"))
            {
                rend.material.color = m_originalColors[i];
            }
        }
    }

    /// <summary>
    /// Moves the actor according to its movement mode once it has been placed.
    /// </summary>
    protected virtual void Update()
    {
        if (!m_hasBeenPlaced || m_isMarkedForDeletion)
        {
            return;
        }

        switch (m_currentMovementMode)
        {
            case MovementMode.None:
            case MovementMode.Default:
            case MovementMode.Stopped:
                UpdateIdle();
                break;
            case MovementMode.Wander:
                WanderAround();
                break;
            case MovementMode.MoveToPoint:
                if (DistanceTo(m_moveTarget) <= m_arrivalDistance || !SteerTowards(m_moveTarget, 1f))
                {
                    SetMovementMode(MovementMode.Stopped);
                }
                break;
            case MovementMode.Circle:
                CircleAroundObject();
                break;
        }
    }

    /// <summary>
    /// Changes the movement mode, ending any circling.
    /// </summary>
    protected virtual void SetMovementMode(MovementMode mode)
    {
        if (m_currentMovementMode == MovementMode.Circle && mode != MovementMode.Circle && m_circlingStarted)
        {
            OnCirclingEnd();
        }

        m_currentMovementMode = mode;
        m_idleTimer = 0f;
    }

    /// <summary>
    /// While idle, an auto wandering actor that is not selected starts wandering again after a while.
    /// </summary>
    protected void UpdateIdle()
    {
        if (!m_shouldAutoWander || m_isSelected)
        {
            return;
        }

        m_idleTimer += Time.deltaTime;
        if (m_idleTimer >= kIdleTimeBeforeAutoWander)
        {
            StartWandering();
        }
    }

    /// <summary>
    /// One frame of wandering: picks a new direction when its timer runs out or when the way is blocked.
    /// </summary>
    protected virtual void WanderAround()
    {
        m_wanderTimer -= Time.deltaTime;
        if (m_wanderTimer <= 0f)
        {
            OnPickNewWanderDirection();
        }

        if (!SteerTowards(transform.position + m_wanderDirection, m_wanderSpeed))
        {
            m_wanderTimer = 0f;
        }
    }

    /// <summary>
    /// Picks a random direction in the movement plane, a speed and the time until the next change.
    /// </summary>
    protected virtual void OnPickNewWanderDirection()
    {
        Vector3 up = UpDirection;
        Vector3 dir = Vector3.ProjectOnPlane(Random.onUnitSphere, up);
        if (dir.sqrMagnitude < 0.0001f)
        {
            dir = Vector3.ProjectOnPlane(transform.forward, up);
        }

        m_wanderDirection = dir.normalized;
        m_wanderSpeed = Random.Range(0.5f, 1f);
        m_wanderTimer = Random.Range(0.5f, 1f) * m_maxTimeBetweenWanderDirectionChange;
    }

    /// <summary>
    /// One frame of circling: approaches the circle around the target (OnCirclingStart on arrival),
    /// then moves around it (OnCirclingEnd when the target gets away).
    /// </summary>
    protected virtual void CircleAroundObject()
    {
        if (m_currentMovementMode != MovementMode.Circle)
        {
            return;
        }

        if (m_circlingTarget == null)
        {
            SetMovementMode(MovementMode.Stopped);
            return;
        }

        Vector3 up = UpDirection;
        Vector3 center = m_circlingTarget.position;
        Vector3 radial = Vector3.ProjectOnPlane(transform.position - center, up);
        if (radial.sqrMagnitude < 0.000001f)
        {
            radial = Vector3.ProjectOnPlane(transform.forward, up);
        }
        radial.Normalize();

        Vector3 circlePoint = center + radial * m_circlingRadius;

        if (!m_circlingStarted)
        {
            if (DistanceTo(circlePoint) <= m_arrivalDistance)
            {
                OnCirclingStart();
            }
            else
            {
                SteerTowards(circlePoint, 1f);
            }
        }
        else if (DistanceTo(circlePoint) > m_circlingRadius)
        {
            OnCirclingEnd();
        }
        else
        {
            Vector3 leadPoint = center + Quaternion.AngleAxis(kCirclingLeadAngle, up) * radial * m_circlingRadius;
            SteerTowards(leadPoint, kCirclingSpeedScale);
        }
    }

    /// <summary>
    /// Called when the actor arrives at the circle around its target.
    /// </summary>
    protected virtual void OnCirclingStart()
    {
        m_circlingStarted = true;
    }

    /// <summary>
    /// Called when the actor stops circling its target or the target gets away.
    /// </summary>
    protected virtual void OnCirclingEnd()
    {
        m_circlingStarted = false;
    }

    /// <summary>
    /// Moves one frame toward the given point at the given fraction of the full speed.
    /// Returns false when the way is blocked.
    /// </summary>
    protected virtual bool SteerTowards(Vector3 point, float speedScale)
    {
        Vector3 toPoint = point - transform.position;
        transform.position = Vector3.MoveTowards(transform.position, point, m_moveSpeed * speedScale * Time.deltaTime);

        Vector3 flat = Vector3.ProjectOnPlane(toPoint, transform.up);
        if (flat.sqrMagnitude > 0.000001f)
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat.normalized, transform.up), m_turnSpeed * Time.deltaTime);
        }

        return true;
    }

    /// <summary>
    /// Distance used to decide whether the actor has reached a point.
    /// </summary>
    protected virtual float DistanceTo(Vector3 point)
    {
        return Vector3.Distance(transform.position, point);
    }
}
