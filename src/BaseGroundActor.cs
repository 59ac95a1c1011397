using UnityEngine;

/// <summary>
/// Actor that walks on surfaces (people, snowmen, walking enemies). It keeps to the surface found along
/// m_gravityDirection, follows the paths of IPathable objects (houses, pyramids), can be taken over by a
/// scenario (external control), greets the player with its proximity text bubble and plays walk FX and sound.
/// </summary>
public class BaseGroundActor : BaseActor
{
    /// <summary>
    /// Acceleration in meters per second squared of an actor falling to the surface below it.
    /// </summary>
    protected const float kFallAcceleration = 9.81f;

    /// <summary>
    /// Farthest distance in meters an actor falls to reach a surface; with nothing closer it stays where it is.
    /// </summary>
    protected const float kMaxFallDistance = 10f;

    [Tooltip("Direction the actor is pulled to; it walks on the surface found along it")]
    public Vector3 m_gravityDirection = Vector3.down;
    [Tooltip("Home object of this actor (e.g. the house a person first came out of)")]
    public GameObject m_home;
    [Tooltip("Height in meters (at size 1) the actor can step up or down while walking")]
    public float m_stepHeight = 0.05f;
    [Tooltip("Radius in meters (at size 1) kept between the actor and walls")]
    public float m_bodyRadius = 0.03f;

    [Tooltip("Text bubble this actor speaks through")]
    public TextBubble m_textBubble;
    [Tooltip("Whether or not the actor shows its text bubble when the player comes near")]
    public bool m_proximityTextBubbleEnabled = true;
    [Tooltip("Distance in meters from the player's device at which the proximity text bubble shows")]
    public float m_proximityTextBubbleDistance = 0.5f;
    [Tooltip("Time in seconds the proximity text bubble stays up, 0 to keep it until hidden")]
    public float m_hideDelay = 3f;
    protected bool m_textBubbleTriggered;

    [Tooltip("Audio event looped while the actor walks")]
    public AudioEventData m_walkAudioEventData;
    protected int m_walkAudioId = -1;
    protected bool m_movementFXEnabled;

    protected bool m_isBeingExternallyControlled;
    protected float m_fallSpeed;

    protected IPathable m_currentPathable;
    protected int m_pathIndex;
    protected bool m_isApproachingPath;
    protected bool m_isLeavingPath;
    protected bool m_hasPathExitPoint;
    protected Vector3 m_pathExitPoint;
    protected bool m_hasQueuedMovementMode;
    protected MovementMode m_queuedMovementMode;

    public bool IsBeingExternallyControlled { get { return m_isBeingExternallyControlled; } }

    protected override Vector3 UpDirection
    {
        get
        {
            // A zero gravity vector cannot be normalized, so the transform's up is used instead.
            if (m_gravityDirection.sqrMagnitude < 0.000001f)
            {
                return transform.up;
            }
            return -m_gravityDirection.normalized;
        }
    }

    /// <summary>
    /// Size factor applied to walking distances and speeds.
    /// </summary>
    protected float SizeScale
    {
        // Only x is read. The floor of 0.01 keeps speeds and distances from reaching zero.
        get { return Mathf.Max(0.01f, transform.lossyScale.x); }
    }

    protected override void OnDestroy()
    {
        // Stops the looped walk sound so it does not outlive the actor.
        if (m_walkAudioId >= 0 && AudioManager.Instance != null)
        {
            AudioManager.Instance.Stop(gameObject, m_walkAudioId);
            m_walkAudioId = -1;
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Once placed, the actor is pulled toward its feet.
    /// </summary>
    public override void OnPlaced()
    {
        base.OnPlaced();

        // An actor placed on a slope or wall walks on that surface.
        m_gravityDirection = -transform.up;
        m_fallSpeed = 0f;
    }

    public override void OnPickedup()
    {
        base.OnPickedup();

        UpdateMovementFX(false);
    }

    /// <summary>
    /// A scenario takes over the actor: its own movement and AI stop until ExitExternalControlMode.
    /// A path it is told to follow still runs.
    /// </summary>
    public void EnterExternalControlMode()
    {
        m_isBeingExternallyControlled = true;
        Stop();
        UpdateMovementFX(false);
    }

    /// <summary>
    /// Gives the actor back its own movement and AI.
    /// </summary>
    public void ExitExternalControlMode()
    {
        m_isBeingExternallyControlled = false;
        m_fallSpeed = 0f;
        m_idleTimer = 0f;
    }

    /// <summary>
    /// Puts the actor at the given position at once, leaving any path.
    /// </summary>
    public void TeleportTo(Vector3 worldPos)
    {
        // Leaves any path first, so a pathable it was on gets OnLeavePath.
        ForceLeavePath();

        transform.position = worldPos;
        m_fallSpeed = 0f;

        // Velocity is reset only on non-kinematic bodies.
        if (m_rigidbody != null && !m_rigidbody.isKinematic)
        {
            m_rigidbody.velocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Turns the actor to face the given direction, about optUp (default: against its gravity).
    /// </summary>
    public virtual void LookTowards(Vector3 dir, bool optInstant = false, Vector3 optUp = default(Vector3))
    {
        // The default (zero) optUp means "against gravity".
        Vector3 up = optUp.sqrMagnitude > 0.000001f ? optUp.normalized : UpDirection;
        Vector3 flat = Vector3.ProjectOnPlane(dir, up);
        // A direction along the up axis has nothing to face, so the rotation is left as is.
        if (flat.sqrMagnitude < 0.000001f)
        {
            return;
        }

        Quaternion goal = Quaternion.LookRotation(flat.normalized, up);
        if (optInstant)
        {
            transform.rotation = goal;
        }
        else
        {
            // m_turnSpeed is in degrees per second.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, goal, m_turnSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// Turns the actor toward the given world position.
    /// </summary>
    protected void LookAt(Vector3 worldPos)
    {
        LookTowards(worldPos - transform.position);
    }

    /// <summary>
    /// Interacting with a pathable object follows its path (or leaves it when the actor is already on it);
    /// other objects are circled.
    /// </summary>
    public override void InteractWith(BaseWorldObject target, Vector3 screenPos)
    {
        IPathable pathable = target as IPathable;
        // A tap on the pathable the actor is on walks it back out. Further taps while leaving do
        // nothing.
        if (pathable != null && m_currentPathable != null && pathable == m_currentPathable && !m_isApproachingPath)
        {
            if (!m_isLeavingPath)
            {
                StartLeavingPath(false, Vector3.zero);
            }
            return;
        }

        // Only starts a path when on none. Any other pathable falls through to the base handling.
        if (pathable != null && m_currentPathable == null && pathable.CanPath(gameObject))
        {
            InteractWithPathable(pathable);
            return;
        }

        base.InteractWith(target, screenPos);
    }

    /// <summary>
    /// Interacting with a point walks there; on a path, the actor first walks the path back out and ends idle (None) at the point.
    /// </summary>
    public override void InteractWith(Vector3 worldPos)
    {
        // While only approaching, the base move applies and SetMovementMode drops the approach.
        if (m_currentPathable != null && !m_isApproachingPath)
        {
            StartLeavingPath(true, worldPos);
            return;
        }

        base.InteractWith(worldPos);
    }

    /// <summary>
    /// Walks to the given point on a surface whose up direction is given.
    /// </summary>
    public override void MoveTo(Vector3 pos, Vector3 up)
    {
        // A zero up keeps the current gravity.
        if (up.sqrMagnitude > 0.000001f)
        {
            m_gravityDirection = -up.normalized;
        }

        base.MoveTo(pos, up);
    }

    /// <summary>
    /// Walks to the start of the pathable's path and follows it to its end (PathCompleted).
    /// </summary>
    public void InteractWithPathable(IPathable pathable)
    {
        if (pathable == null || !pathable.CanPath(gameObject))
        {
            return;
        }

        Transform[] path = pathable.GetPath();
        if (path == null || path.Length == 0)
        {
            return;
        }

        // The previous pathable gets OnLeavePath before the new one is set.
        ForceLeavePath();

        m_currentPathable = pathable;
        m_pathIndex = 0;
        m_isApproachingPath = true;
        m_isLeavingPath = false;
        m_hasPathExitPoint = false;
        // Any mode queued earlier is dropped, so it does not start after this path.
        m_hasQueuedMovementMode = false;

        SetMovementMode(MovementMode.Path);
    }

    /// <summary>
    /// Leaves the current path at once, where the actor stands (e.g. when the player grabs it).
    /// </summary>
    public void ForceLeavePath()
    {
        if (m_currentPathable == null)
        {
            return;
        }

        // OnPathStart has not been sent yet (it comes on reaching the start), so no OnLeavePath is
        // sent either.
        if (m_isApproachingPath)
        {
            // never got onto the path
            m_currentPathable = null;
            m_isApproachingPath = false;
            SetMovementMode(MovementMode.None);
            return;
        }

        // A forced leave ends idle, not in a queued mode.
        m_hasQueuedMovementMode = false;
        LeavePath();
    }

    /// <summary>
    /// Starts the actor at the end of the house's path, as if it had walked inside.
    /// </summary>
    public void InitializeInsideOf(House house)
    {
        Transform[] path = house.GetPath();
        if (path == null || path.Length == 0)
        {
            return;
        }

        ForceLeavePath();

        m_currentPathable = house;
        m_pathIndex = path.Length - 1;
        m_isApproachingPath = false;
        m_isLeavingPath = false;
        m_hasPathExitPoint = false;
        m_hasQueuedMovementMode = false;

        // Put exactly on the last waypoint, with no surface snap.
        transform.position = path[m_pathIndex].position;

        // Same callback order as walking in: OnPathStart, then PathCompleted, then
        // OnPathCompleted.
        house.OnPathStart(gameObject);
        SetMovementMode(MovementMode.PathCompleted);
        house.OnPathCompleted(gameObject);
    }

    /// <summary>
    /// Shows the actor's text bubble for m_hideDelay seconds.
    /// </summary>
    public virtual void ShowProximityTextBubble()
    {
        m_textBubbleTriggered = true;

        if (m_textBubble != null)
        {
            m_textBubble.Show(0f, m_hideDelay);
        }
    }

    protected override void Update()
    {
        // An actor that is unplaced (for example carried) or marked for deletion neither moves nor
        // plays walk FX.
        if (!m_hasBeenPlaced || m_isMarkedForDeletion)
        {
            UpdateMovementFX(false);
            return;
        }

        // m_currentPathable is cleared before SetMovementMode, so no leave is attempted on the
        // destroyed pathable. No OnLeavePath is sent.
        if (m_currentPathable != null && PathableIsGone())
        {
            m_currentPathable = null;
            m_isApproachingPath = false;
            m_isLeavingPath = false;
            SetMovementMode(MovementMode.None);
        }

        // Comes before the external-control check, so scripted paths still run.
        if (m_currentMovementMode == MovementMode.Path && m_currentPathable != null)
        {
            FollowPath();
            return;
        }

        // Inside a house (PathCompleted) the actor neither snaps to a surface nor shows the
        // proximity bubble.
        if (m_isBeingExternallyControlled || m_currentMovementMode == MovementMode.PathCompleted)
        {
            UpdateMovementFX(false);
            return;
        }

        // Runs before the surface check, so the bubble can show while falling.
        UpdateProximityTextBubble();

        if (!StayOnSurface())
        {
            // falling: no walking until a surface is reached
            UpdateMovementFX(false);
            return;
        }

        base.Update();

        if (m_currentMovementMode == MovementMode.None || m_currentMovementMode == MovementMode.Stopped)
        {
            UpdateMovementFX(false);
        }
    }

    /// <summary>
    /// Leaving a path for another movement: None and Stopped (and paths that can be broken away from) leave it at once;
    /// anything else first walks the path back out, then starts.
    /// </summary>
    protected override void SetMovementMode(MovementMode mode)
    {
        // Path and PathCompleted keep the pathable.
        if (m_currentPathable != null && mode != MovementMode.Path && mode != MovementMode.PathCompleted)
        {
            // Not on the path yet, so it is dropped with no callbacks.
            if (m_isApproachingPath)
            {
                m_currentPathable = null;
                m_isApproachingPath = false;
            }
            else if (mode == MovementMode.None || mode == MovementMode.Stopped || m_currentPathable.CanBreakAway())
            {
                m_hasQueuedMovementMode = false;
                LeavePath();
            }
            else
            {
                // Only the latest requested mode is kept. The mode stays Path until LeavePath
                // starts it.
                m_queuedMovementMode = mode;
                m_hasQueuedMovementMode = true;
                // Calling StartLeavingPath again would resend OnPathStart and shift the waypoint
                // index.
                if (!m_isLeavingPath)
                {
                    StartLeavingPath(false, Vector3.zero);
                }
                return;
            }
        }

        base.SetMovementMode(mode);
    }

    /// <summary>
    /// Walk FX hook: loops the walk sound while enabled.
    /// </summary>
    protected virtual void SetMovementFXEnabled(bool enabled)
    {
        // The flag is set even without an AudioManager, so UpdateMovementFX does not call again
        // every frame.
        m_movementFXEnabled = enabled;

        if (AudioManager.Instance == null)
        {
            return;
        }

        if (enabled)
        {
            // One loop at a time. An id of -1 means none is playing.
            if (m_walkAudioId < 0 && m_walkAudioEventData != null)
            {
                m_walkAudioId = AudioManager.Instance.Play(m_walkAudioEventData, gameObject);
            }
        }
        else if (m_walkAudioId >= 0)
        {
            AudioManager.Instance.Stop(gameObject, m_walkAudioId);
            m_walkAudioId = -1;
        }
    }

    /// <summary>
    /// Turns the walk FX on or off when it changes.
    /// </summary>
    protected void UpdateMovementFX(bool moving)
    {
        if (moving != m_movementFXEnabled)
        {
            SetMovementFXEnabled(moving);
        }
    }

    /// <summary>
    /// Walks one frame toward the target along the surface, at the given fraction of the full speed.
    /// Returns false when the step is blocked by a wall or (unless optIgnoreEdges) would step off an edge.
    /// </summary>
    /// <param name="target">Point to walk toward</param>
    /// <param name="speed">Fraction of the full walking speed</param>
    /// <param name="optIgnoreEdges">Whether or not the actor may step off an edge</param>
    /// <param name="useSnapFacing">Whether or not to face the walking direction at once instead of turning</param>
    protected bool MoveTowards(Vector3 target, float speed, bool optIgnoreEdges, bool useSnapFacing)
    {
        Vector3 up = UpDirection;
        // Planar only; height is left to FindSurface.
        Vector3 toTarget = Vector3.ProjectOnPlane(target - transform.position, up);
        float dist = toTarget.magnitude;
        if (dist < 0.0001f)
        {
            return true;
        }

        Vector3 dir = toTarget / dist;
        LookTowards(dir, useSnapFacing, up);

        float size = SizeScale;
        // The step is capped at the remaining distance so it never overshoots. For example, 0.1
        // m/s at size 1 and 60 fps gives about 0.0017 m.
        float step = Mathf.Min(dist, m_moveSpeed * speed * size * Time.deltaTime);
        // The wall ray starts one step height up, so anything lower than a step is walked over,
        // not blocked.
        Vector3 origin = transform.position + up * (m_stepHeight * size);

        // walls ahead
        RaycastHit hit;
        // The ray reaches the step plus the body radius, keeping that radius from walls.
        if (Physics.Raycast(new Ray(origin, dir), out hit, step + m_bodyRadius * size, Utils.kTerrainAndWorldBoundsLayerMask))
        {
            UpdateMovementFX(false);
            return false;
        }

        Vector3 nextPos = transform.position + dir * step;
        Vector3 surfacePoint;
        // The search runs from one step above to two steps below, so the actor climbs up to one
        // step and drops up to two. With the defaults that is 0.05 up and 0.1 down.
        if (FindSurface(nextPos, m_stepHeight * size * 2f, out surfacePoint))
        {
            nextPos = surfacePoint;
        }
        else if (!optIgnoreEdges)
        {
            UpdateMovementFX(false);
            return false;
        }

        transform.position = nextPos;
        UpdateMovementFX(true);
        return true;
    }

    protected override bool SteerTowards(Vector3 point, float speedScale)
    {
        return MoveTowards(point, speedScale, false, false);
    }

    /// <summary>
    /// Distance in the walking plane (height along gravity is the surface's business).
    /// </summary>
    protected override float DistanceTo(Vector3 point)
    {
        return Vector3.ProjectOnPlane(point - transform.position, UpDirection).magnitude;
    }

    /// <summary>
    /// Keeps the actor on the surface below it along m_gravityDirection, upright against it;
    /// with no surface within a step it falls toward the next one. Returns false while falling.
    /// </summary>
    protected bool StayOnSurface()
    {
        Vector3 up = UpDirection;
        float size = SizeScale;

        Quaternion upright = Quaternion.FromToRotation(transform.up, up) * transform.rotation;
        transform.rotation = Quaternion.RotateTowards(transform.rotation, upright, m_turnSpeed * Time.deltaTime);

        // A non-kinematic body using gravity falls by physics, so the manual fall is skipped.
        bool physicsFalls = m_rigidbody != null && !m_rigidbody.isKinematic && m_rigidbody.useGravity;

        Vector3 surfacePoint;
        if (FindSurface(transform.position, m_stepHeight * size * 2f, out surfacePoint))
        {
            transform.position = surfacePoint;
            m_fallSpeed = 0f;
            if (m_rigidbody != null && !m_rigidbody.isKinematic)
            {
                m_rigidbody.velocity = Vector3.zero;
            }
            return true;
        }

        if (physicsFalls)
        {
            return false;
        }

        // With nothing within 10 m below, the actor counts as grounded and may keep walking.
        if (!FindSurface(transform.position, kMaxFallDistance, out surfacePoint))
        {
            // nothing below: stay where the actor was put
            m_fallSpeed = 0f;
            return true;
        }

        // Speed grows 9.81 per second. After 1 s it is about 9.81 m/s.
        m_fallSpeed += kFallAcceleration * Time.deltaTime;
        float fallStep = m_fallSpeed * Time.deltaTime;
        float distToSurface = Vector3.Distance(transform.position, surfacePoint);
        // Lands exactly on the surface rather than passing it.
        if (fallStep >= distToSurface)
        {
            transform.position = surfacePoint;
            m_fallSpeed = 0f;
            return true;
        }

        transform.position += -up * fallStep;
        return false;
    }

    /// <summary>
    /// Finds the nearest surface along m_gravityDirection below a point (starting one step above it),
    /// ignoring the actor itself and what it carries.
    /// </summary>
    protected bool FindSurface(Vector3 pos, float maxDrop, out Vector3 surfacePoint)
    {
        Vector3 up = UpDirection;
        float startHeight = m_stepHeight * SizeScale;
        Ray ray = new Ray(pos + up * startHeight, -up);
        // RaycastAll returns hits unordered, hence the nearest-hit loop.
        RaycastHit[] hits = Physics.RaycastAll(ray, startHeight + maxDrop, Utils.kAllButWaterLayerMask);

        float bestDist = float.PositiveInfinity;
        surfacePoint = pos;
        for (int i = 0, length = hits.Length; i < length; i++)
        {
            RaycastHit hit = hits[i];
            // The actor's own colliders and anything parented under it are skipped.
            if (hit.distance >= bestDist || IsPartOfSelf(hit.collider.transform))
            {
                continue;
            }

            bestDist = hit.distance;
            surfacePoint = hit.point;
        }

        return bestDist < float.PositiveInfinity;
    }

    /// <summary>
    /// Whether or not the transform is this actor or below it.
    /// </summary>
    protected bool IsPartOfSelf(Transform t)
    {
        for (Transform current = t; current != null; current = current.parent)
        {
            if (current == transform)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Shows the proximity text bubble once per approach of the player's device.
    /// </summary>
    protected void UpdateProximityTextBubble()
    {
        if (m_textBubble == null || Camera.main == null)
        {
            return;
        }

        float dist = Vector3.Distance(Camera.main.transform.position, transform.position);
        if (!m_textBubbleTriggered)
        {
            // Shows once per approach. It re-arms only beyond 1.5 times the distance (0.5 m gives
            // 0.75 m), so it does not flicker at the edge.
            if (m_proximityTextBubbleEnabled && dist <= m_proximityTextBubbleDistance && Utils.IsInCameraView(transform.position))
            {
                ShowProximityTextBubble();
            }
        }
        else if (dist > m_proximityTextBubbleDistance * 1.5f)
        {
            m_textBubbleTriggered = false;
        }
    }

    /// <summary>
    /// Starts walking the current path back to its start (the pathable gets OnPathStart again, as for any walk along it),
    /// then to the exit point if one is given, and leaves the path there.
    /// </summary>
    protected void StartLeavingPath(bool hasExitPoint, Vector3 exitPoint)
    {
        Transform[] path = m_currentPathable.GetPath();
        // A null path gives -1, which goes straight to the exit point.
        int lastIndex = path != null ? path.Length - 1 : -1;

        // From inside, or with an index past the end, leaving starts at the last waypoint.
        if (m_currentMovementMode == MovementMode.PathCompleted || m_pathIndex > lastIndex)
        {
            m_pathIndex = lastIndex;
        }
        else if (!m_isLeavingPath)
        {
            // turning back while walking in: head for the last waypoint passed
            m_pathIndex--;
        }

        m_isLeavingPath = true;
        m_hasPathExitPoint = hasExitPoint;
        m_pathExitPoint = exitPoint;

        m_currentPathable.OnPathStart(gameObject);
        // Mode Path passes SetMovementMode without leaving the pathable.
        SetMovementMode(MovementMode.Path);
    }

    /// <summary>
    /// One frame along the current path: approach its start, walk it to PathCompleted, or walk it back out and leave.
    /// </summary>
    protected void FollowPath()
    {
        Transform[] path = m_currentPathable.GetPath();
        if (path == null || path.Length == 0)
        {
            ForceLeavePath();
            return;
        }

        if (m_isApproachingPath)
        {
            bool reached;
            // Under external control the approach is a straight line with no surface or wall
            // checks.
            if (m_isBeingExternallyControlled)
            {
                reached = StepAlongPath(path[0].position, path[0].up);
            }
            else
            {
                StayOnSurface();
                if (!MoveTowards(path[0].position, 1f, true, false))
                {
                    // a wall in the way: go straight for the start of the path
                    StepAlongPath(path[0].position, path[0].up);
                }
                // Arrival is measured in the walking plane, scaled with size.
                reached = DistanceTo(path[0].position) <= m_arrivalDistance * SizeScale;
            }

            if (reached)
            {
                m_isApproachingPath = false;
                m_pathIndex = 0;
                // The pathable gets OnPathStart only once the start is reached.
                m_currentPathable.OnPathStart(gameObject);
            }
            return;
        }

        if (!m_isLeavingPath)
        {
            Transform waypoint = path[Mathf.Clamp(m_pathIndex, 0, path.Length - 1)];
            if (StepAlongPath(waypoint.position, waypoint.up))
            {
                m_pathIndex++;
                if (m_pathIndex >= path.Length)
                {
                    // The index stays on the last waypoint, where leaving begins.
                    m_pathIndex = path.Length - 1;
                    UpdateMovementFX(false);
                    // The mode is set before the callback, so the pathable sees PathCompleted.
                    SetMovementMode(MovementMode.PathCompleted);
                    m_currentPathable.OnPathCompleted(gameObject);
                }
            }
            return;
        }

        // Walks back down to waypoint 0 inclusive. -1 means the waypoints are done.
        if (m_pathIndex >= 0)
        {
            Transform waypoint = path[Mathf.Min(m_pathIndex, path.Length - 1)];
            if (StepAlongPath(waypoint.position, waypoint.up))
            {
                m_pathIndex--;
            }
            return;
        }

        // The walk to the exit point turns about the first waypoint's up.
        if (m_hasPathExitPoint && !StepAlongPath(m_pathExitPoint, path[0].up))
        {
            return;
        }

        UpdateMovementFX(false);
        LeavePath();
    }

    /// <summary>
    /// Moves straight toward a path point, facing the way. Returns true once there.
    /// </summary>
    protected bool StepAlongPath(Vector3 point, Vector3 up)
    {
        Vector3 toPoint = point - transform.position;
        float maxStep = m_moveSpeed * SizeScale * Time.deltaTime;

        LookTowards(toPoint, false, up);
        // Straight-line motion with no overshoot, ignoring surfaces and walls.
        transform.position = Vector3.MoveTowards(transform.position, point, maxStep);
        UpdateMovementFX(true);

        if (m_rigidbody != null && !m_rigidbody.isKinematic)
        {
            m_rigidbody.velocity = Vector3.zero;
        }

        // Uses the distance from before this frame's move: within one step means it arrives this
        // frame.
        return toPoint.magnitude <= maxStep + 0.0001f;
    }

    /// <summary>
    /// Leaves the current path: back to None, the pathable gets OnLeavePath, then a queued movement starts.
    /// </summary>
    protected void LeavePath()
    {
        IPathable pathable = m_currentPathable;
        // Cleared before SetMovementMode(None), so that call does not re-enter the leave branch.
        m_currentPathable = null;
        m_isApproachingPath = false;
        m_isLeavingPath = false;
        m_hasPathExitPoint = false;

        SetMovementMode(MovementMode.None);

        if (pathable != null)
        {
            // OnLeavePath comes after the mode is already None.
            pathable.OnLeavePath(gameObject);
        }

        if (m_hasQueuedMovementMode)
        {
            m_hasQueuedMovementMode = false;
            // The queued mode starts only if the OnLeavePath callback has not changed the mode.
            if (m_currentMovementMode == MovementMode.None)
            {
                SetMovementMode(m_queuedMovementMode);
                if (m_queuedMovementMode == MovementMode.Wander)
                {
                    m_wanderTimer = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Whether or not the pathable object was destroyed.
    /// </summary>
    protected bool PathableIsGone()
    {
        Object pathableObj = m_currentPathable as Object;
        // A destroyed UnityEngine.Object compares equal to null while its reference is not.
        // ReferenceEquals excludes a pathable that was never set or is not a UnityEngine.Object.
        return !ReferenceEquals(pathableObj, null) && pathableObj == null;
    }
}
