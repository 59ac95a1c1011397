using UnityEngine;
using System.Collections;

/// <summary>
/// A camera-space hand of the player (right grow ray hand, left shrink ray hand, centre inventory hand). It rests off
/// screen or, while it carries a tool, at its hold pose; it reaches into the world along the reticle ray to grab world
/// objects, carries its target parented to m_targetParentPos, follows the finger, places or pins the target on a surface
/// and equips tools. Every motion runs as a coroutine: IsAnimating is true while one runs (delay included), a new motion
/// replaces the running one and CancelCoroutine stops it; each motion calls its onComplete callback when it ends.
/// </summary>
public class MagicHand : MonoBehaviour
{
    /// <summary>
    /// Meters below the hold pose used as the off screen pose when no off screen pose transform is given
    /// </summary>
    protected const float kOffScreenDrop = 0.5f;

    /// <summary>
    /// Name of the animator float parameter that receives the open angle of the hand
    /// </summary>
    protected const string kOpenParameter = "Open";

    [Tooltip("Transform that held world objects are parented to, the grabbing point of the hand")]
    public Transform m_targetParentPos;

    [Tooltip("Visual model of the hand, turned by UpdateFacing; defaults to this transform")]
    public Transform m_model;

    [Tooltip("Animator of the hand model, its float parameter \"Open\" receives the open angle")]
    public Animator m_animator;

    [Tooltip("Whether or not the hand uses its landscape poses (set by the CameraSpaceOrientationSwapper)")]
    public bool m_isLandscapeMode = true;

    [Tooltip("Pose of the hand off screen in landscape orientation (a transform in the camera-space rig)")]
    public Transform m_landscapeOffScreenPose;

    [Tooltip("Pose where the hand holds its target, or rests with its tool, in landscape orientation")]
    public Transform m_landscapeHoldPose;

    [Tooltip("Pose of the hand off screen in portrait orientation, the landscape pose is used if not set")]
    public Transform m_portraitOffScreenPose;

    [Tooltip("Pose where the hand holds its target, or rests with its tool, in portrait orientation, the landscape pose is used if not set")]
    public Transform m_portraitHoldPose;

    [Tooltip("Meters the hand pushes forward from its hold pose when it uses its tool")]
    public float m_useDistance = 0.05f;

    [Tooltip("Time in seconds of one hand motion")]
    public float m_moveTime = 0.3f;

    [Tooltip("Open angle of the hand when it is not grabbing anything")]
    public float m_defaultOpenAngle = 45f;

    [Tooltip("Time in seconds of one close and open of the hand")]
    public float m_openCloseTime = 0.3f;

    [Tooltip("Tool carried while equipped in story and sandbox modes (the ray gun)")]
    public GameObject m_equipmentModel;

    [Tooltip("Tool carried while equipped in shooter mode (the cannon or the shield)")]
    public GameObject m_shooterEquipmentModel;

    [Tooltip("Button that uses the shooter tool of this hand")]
    public BaseEquipmentActionButton m_shooterEquipment;

    /// <summary>
    /// The poses a hand moves between
    /// </summary>
    protected enum HandPose
    {
        OffScreen,
        Hold,
        Use
    }

    protected BaseWorldObject m_target;
    protected bool m_targetIsHeld;
    protected int m_targetLayer;
    protected bool m_targetWasKinematic;

    protected Ray m_placementRay;
    protected bool m_hasPlacementRay;

    protected bool m_isEquipped;
    protected bool m_isStowed = true;

    protected Coroutine m_motion;
    protected bool m_isAnimating;
    protected Coroutine m_gesture;
    protected float m_openAngle;

    protected Vector3 m_restLocalPosition;
    protected Quaternion m_restLocalRotation = Quaternion.identity;

    /// <summary>
    /// The world object the hand is reaching for, holding or placing (null when empty)
    /// </summary>
    public BaseWorldObject Target
    {
        get { return m_target; }
    }

    /// <summary>
    /// Whether or not a hand motion is running (its delay included)
    /// </summary>
    public bool IsAnimating
    {
        get { return m_isAnimating; }
    }

    /// <summary>
    /// The equipment button of the tool the hand carries in shooter mode, null when none is equipped
    /// </summary>
    public BaseEquipmentActionButton ActiveEquipment
    {
        get { return m_isEquipped && IsShooterMode() ? m_shooterEquipment : null; }
    }

    protected virtual void Awake()
    {
        if (m_targetParentPos == null)
        {
            m_targetParentPos = transform;
        }

        if (m_model == null)
        {
            m_model = transform;
        }

        m_restLocalPosition = transform.localPosition;
        m_restLocalRotation = transform.localRotation;
        m_openAngle = m_defaultOpenAngle;

        UpdateEquipmentModels();
    }

    #region Target
    /// <summary>
    /// Sets the world object the hand works on, without moving or parenting it
    /// </summary>
    /// <param name="target">World object to reach for, hold or place</param>
    public void SetTarget(BaseWorldObject target)
    {
        m_target = target;
        m_targetIsHeld = false;
        m_hasPlacementRay = false;
        UpdateEquipmentModels();
    }

    /// <summary>
    /// Picks up the target: parents it to m_targetParentPos where it is, makes its rigidbody kinematic and keeps it out of raycasts
    /// </summary>
    public void ParentTargetToHand()
    {
        if (m_target == null || m_targetIsHeld)
        {
            return;
        }

        BaseWorldObject target = m_target;
        Pinnable pinnable = target.GetComponent<Pinnable>();
        if (pinnable != null && pinnable.m_person != null)
        {
            pinnable.m_person.ForceLeavePath();
        }

        m_targetLayer = target.gameObject.layer;
        m_targetWasKinematic = true;
        if (target.m_rigidbody != null)
        {
            m_targetWasKinematic = target.m_rigidbody.isKinematic;
            target.m_rigidbody.velocity = Vector3.zero;
            target.m_rigidbody.angularVelocity = Vector3.zero;
            target.m_rigidbody.isKinematic = true;
        }

        target.OnPickedup();
        Utils.SetLayerRecursively(target.gameObject, Utils.kRaycastIgnoreLayerIndex, true, true);
        target.transform.SetParent(m_targetParentPos, true);
        m_targetIsHeld = true;
    }

    /// <summary>
    /// Releases the target where it is, without placing it: it is unparented and its rigidbody becomes dynamic
    /// </summary>
    public void LetGo()
    {
        BaseWorldObject target = m_target;
        bool wasHeld = m_targetIsHeld;
        m_target = null;
        m_targetIsHeld = false;
        m_hasPlacementRay = false;

        if (target != null && wasHeld)
        {
            target.transform.SetParent(null, true);
            Utils.SetLayerRecursively(target.gameObject, m_targetLayer, true, true);
            target.RestoreRigidbody();
            if (target.m_rigidbody != null)
            {
                target.m_rigidbody.isKinematic = false;
            }
        }

        SetOpenAngle(m_defaultOpenAngle);
        UpdateEquipmentModels();
    }

    /// <summary>
    /// Ends a placement: the target is put on the surface hit by the placement ray (or left where it is when there is
    /// none), gets OnPlaced, and the hand retracts
    /// </summary>
    /// <param name="optInstant">Whether or not the hand retracts instantly</param>
    public void OnPlaceComplete(bool optInstant)
    {
        BaseWorldObject target = m_target;
        bool wasHeld = m_targetIsHeld;
        bool hasPlacementRay = m_hasPlacementRay;
        m_target = null;
        m_targetIsHeld = false;
        m_hasPlacementRay = false;

        if (target != null)
        {
            Pinnable pinnable = target.GetComponent<Pinnable>();
            target.transform.SetParent(null, true);

            if (hasPlacementRay)
            {
                if (pinnable != null)
                {
                    pinnable.PlaceAlongRay(m_placementRay, true);
                }
                else
                {
                    target.transform.position = FindPlacementPoint(m_placementRay, target);
                }
            }

            if (wasHeld)
            {
                Utils.SetLayerRecursively(target.gameObject, m_targetLayer, true, true);
            }

            if (target.m_rigidbody != null)
            {
                target.m_rigidbody.isKinematic = pinnable != null ? !pinnable.m_isPurePhysicsObject : m_targetWasKinematic;
            }

            target.OnPlaced();
        }

        SetOpenAngle(m_defaultOpenAngle);
        UpdateEquipmentModels();
        Retract(optInstant);
    }
    #endregion

    #region Grabbing
    /// <summary>
    /// Reaches for the world object under the reticle (or under the hand) and calls onGrabbed with it as the Target, or onMissed
    /// </summary>
    /// <param name="onGrabbed">Called when the hand has reached a world object, which is then the Target</param>
    /// <param name="onMissed">Called when the hand has reached an empty point</param>
    /// <param name="optAtHandPosition">Whether to grab what is under the hand instead of under the reticle (no reach on a miss)</param>
    /// <param name="optCloseHand">Whether or not to close the hand when the reach ends</param>
    public void GrabObject(System.Action onGrabbed, System.Action onMissed, bool optAtHandPosition, bool optCloseHand)
    {
        StopGesture();
        SetOpenAngle(m_defaultOpenAngle);
        m_isStowed = false;

        Vector3 origin = GetCameraPosition();
        Ray ray;
        if (optAtHandPosition)
        {
            ray = new Ray(origin, (m_targetParentPos.position - origin).normalized);
        }
        else
        {
            ray = Camera.main.ScreenPointToRay(GetScreenCenter());
        }

        RaycastHit hit;
        bool hitSurface = FindSurface(ray, out hit);
        BaseWorldObject worldObj = hitSurface ? hit.collider.GetComponentInParent<BaseWorldObject>() : null;

        if (CanGrab(worldObj))
        {
            SetTarget(worldObj);
            StartReach(m_targetParentPos, hit.point, false, 0f, () =>
                {
                    if (optCloseHand)
                    {
                        SetOpenAngle(0f);
                    }
                }, onGrabbed);
            return;
        }

        if (optAtHandPosition)
        {
            if (onMissed != null)
            {
                onMissed();
            }
            return;
        }

        Vector3 missPoint = hitSurface ? hit.point : ray.GetPoint(Pinnable.kDefaultPlacementDistance);
        StartReach(m_targetParentPos, missPoint, false, 0f, () =>
            {
                if (optCloseHand)
                {
                    SetOpenAngle(0f);
                }
            }, onMissed);
    }

    /// <summary>
    /// Reaches for the given world object, picks it up and carries it to the holding position
    /// </summary>
    /// <param name="target">World object to grab</param>
    public void GrabObject(BaseWorldObject target)
    {
        if (target == null)
        {
            return;
        }

        SetTarget(target);
        Grab(target.GetBounds().center, () =>
            {
                ParentTargetToHand();
                MoveObjectToHoldingPosition();
            });
    }

    /// <summary>
    /// Reaches with the grabbing point of the hand to a world position and closes the hand there
    /// </summary>
    /// <param name="worldPos">World position to reach</param>
    /// <param name="onComplete">Called when the hand has reached the position</param>
    public void Grab(Vector3 worldPos, System.Action onComplete = null)
    {
        StopGesture();
        SetOpenAngle(m_defaultOpenAngle);
        m_isStowed = false;

        StartReach(m_targetParentPos, worldPos, false, 0f, () =>
            {
                SetOpenAngle(0f);
            }, onComplete);
    }
    #endregion

    #region Moving
    /// <summary>
    /// Moves the hand to its hold pose and its target to the grabbing point
    /// </summary>
    /// <param name="onComplete">Called when the motion ends</param>
    /// <param name="instant">Whether or not to move there at once</param>
    /// <param name="delay">Seconds to wait before moving</param>
    public void MoveObjectToHoldingPosition(System.Action onComplete = null, bool instant = false, float delay = 0)
    {
        // A running placement or reach for the target ends on its own (put down, or brought to the hold pose): not cut short
        if (m_isAnimating && m_target != null && (m_hasPlacementRay || !m_targetIsHeld))
        {
            return;
        }

        m_isStowed = false;
        if (m_target != null && !m_targetIsHeld)
        {
            ParentTargetToHand();
        }
        StartPoseMotion(HandPose.Hold, true, instant, delay, null, onComplete);
    }

    /// <summary>
    /// Moves the hand to its use pose (pushed forward from the hold pose), as when firing its tool
    /// </summary>
    /// <param name="onComplete">Called when the motion ends</param>
    /// <param name="instant">Whether or not to move there at once</param>
    /// <param name="delay">Seconds to wait before moving</param>
    public void MoveToUsePosition(System.Action onComplete, bool instant = false, float delay = 0)
    {
        m_isStowed = false;
        StartPoseMotion(HandPose.Use, false, instant, delay, null, onComplete);
    }

    /// <summary>
    /// Moves the hand (and its target) to the point under a screen position
    /// </summary>
    /// <param name="screenPos">Screen position of the finger</param>
    /// <param name="onComplete">Called when the motion ends</param>
    /// <param name="instant">Whether or not to move there at once</param>
    /// <param name="optSnapToSurface">Whether to bring the target onto the surface under the finger instead of keeping its distance from the camera</param>
    public void MoveHandToRayPoint(Vector3 screenPos, System.Action onComplete = null, bool instant = false, bool optSnapToSurface = false)
    {
        m_isStowed = false;

        Ray ray = Camera.main.ScreenPointToRay(screenPos);
        Transform reference = GetGrabReference();
        Vector3 dest;
        if (optSnapToSurface)
        {
            dest = FindPlacementPoint(ray, m_targetIsHeld ? m_target : null);
        }
        else
        {
            dest = ray.GetPoint(Vector3.Distance(ray.origin, reference.position));
        }

        StartReach(reference, dest, instant, 0f, null, onComplete);
    }

    /// <summary>
    /// Moves the hand out of view, or to its hold pose while it carries a tool; the target stays in the hand
    /// </summary>
    /// <param name="instant">Whether or not to move there at once</param>
    /// <param name="onComplete">Called when the motion ends</param>
    /// <param name="delay">Seconds to wait before moving</param>
    public void Retract(bool instant = false, System.Action onComplete = null, float delay = 0)
    {
        HandPose pose = m_isEquipped && !m_isStowed ? HandPose.Hold : HandPose.OffScreen;
        StartPoseMotion(pose, false, instant, delay, null, onComplete);
    }

    /// <summary>
    /// Moves the hand out of view, tool and target included, until it is equipped or used again
    /// </summary>
    /// <param name="onComplete">Called when the motion ends</param>
    /// <param name="instant">Whether or not to move there at once</param>
    /// <param name="delay">Seconds to wait before moving</param>
    public void MoveOffScreen(System.Action onComplete, bool instant, float delay = 0)
    {
        m_isStowed = true;
        StartPoseMotion(HandPose.OffScreen, false, instant, delay, null, onComplete);
    }

    /// <summary>
    /// Turns the hand model to point from the camera towards a world position
    /// </summary>
    /// <param name="worldPos">World position to face</param>
    public void UpdateFacing(Vector3 worldPos)
    {
        Vector3 dir = worldPos - GetCameraPosition();
        if (dir.sqrMagnitude < 0.000001f)
        {
            return;
        }

        Vector3 up = transform.parent != null ? transform.parent.up : Vector3.up;
        m_model.rotation = Quaternion.LookRotation(dir, up);
    }

    /// <summary>
    /// Stops the running hand motion; its onComplete callback is not called
    /// </summary>
    public void CancelCoroutine()
    {
        if (m_motion != null)
        {
            StopCoroutine(m_motion);
            m_motion = null;
        }
        m_isAnimating = false;
    }
    #endregion

    #region Placing
    /// <summary>
    /// Places the target on the surface under the reticle
    /// </summary>
    /// <param name="instant">Whether or not to put it there at once</param>
    public void Place(bool instant)
    {
        Place(GetScreenCenter(), instant);
    }

    /// <summary>
    /// Carries the target onto the surface under a screen position, lets it go there (OnPlaced) and retracts
    /// </summary>
    /// <param name="screenPos">Screen position to place at</param>
    /// <param name="optInstant">Whether or not to put it there at once</param>
    public void Place(Vector3 screenPos, bool optInstant = false)
    {
        if (m_target == null)
        {
            Retract(optInstant);
            return;
        }

        if (!m_targetIsHeld)
        {
            ParentTargetToHand();
        }

        Ray ray = Camera.main.ScreenPointToRay(screenPos);
        m_placementRay = ray;
        m_hasPlacementRay = true;

        Vector3 dest = FindPlacementPoint(ray, m_target);
        StartReach(m_target.transform, dest, optInstant, 0f, null, () =>
            {
                OnPlaceComplete(false);
            });
    }

    /// <summary>
    /// Pins the target on the surface under the reticle, or where it is when the reticle finds no surface, then retracts
    /// </summary>
    /// <param name="instant">Whether or not to put it there at once</param>
    public void Pin(bool instant = false)
    {
        if (m_target == null)
        {
            return;
        }

        if (IsReticleFloating())
        {
            CancelCoroutine();
            OnPlaceComplete(instant);
        }
        else
        {
            Place(GetScreenCenter(), instant);
        }
    }
    #endregion

    #region Equipment
    /// <summary>
    /// Takes up the hand's tool (ray gun, or shooter tool in shooter mode) and moves to the hold pose
    /// </summary>
    /// <param name="onComplete">Called when the motion ends</param>
    /// <param name="delay">Seconds to wait before equipping</param>
    /// <param name="instant">Whether or not to move there at once</param>
    public void EquipSelf(System.Action onComplete, float delay = 0, bool instant = false)
    {
        StartPoseMotion(HandPose.Hold, false, instant, delay, () =>
            {
                m_isEquipped = true;
                m_isStowed = false;
                UpdateEquipmentModels();
            }, onComplete);
    }

    /// <summary>
    /// Moves the hand off screen and puts its tool away
    /// </summary>
    /// <param name="onComplete">Called when the motion ends</param>
    /// <param name="delay">Seconds to wait before unequipping</param>
    /// <param name="instant">Whether or not to move there at once</param>
    public void UnequipSelf(System.Action onComplete, float delay = 0, bool instant = false)
    {
        StartPoseMotion(HandPose.OffScreen, false, instant, delay, null, () =>
            {
                m_isEquipped = false;
                UpdateEquipmentModels();
                if (onComplete != null)
                {
                    onComplete();
                }
            });
    }
    #endregion

    #region Open and close
    /// <summary>
    /// Sets how far the hand is open
    /// </summary>
    /// <param name="angle">Open angle, 0 is closed</param>
    public void SetOpenAngle(float angle)
    {
        m_openAngle = angle;
        if (m_animator != null)
        {
            m_animator.SetFloat(kOpenParameter, angle);
        }
    }

    /// <summary>
    /// Closes and opens the hand a number of times
    /// </summary>
    /// <param name="delay">Seconds to wait before starting</param>
    /// <param name="count">Number of times to close and open</param>
    public void PlayOpenClose(float delay, int count)
    {
        StartGesture(HandleOpenClose(delay, count));
    }

    /// <summary>
    /// Flexes the hand gently for a while
    /// </summary>
    /// <param name="time">Seconds the idle animation lasts</param>
    public void PlayIdleAnimation(float time)
    {
        StartGesture(HandleIdle(time));
    }

    protected IEnumerator HandleOpenClose(float delay, int count)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        float halfTime = Mathf.Max(m_openCloseTime * 0.5f, 0.01f);
        for (int i = 0; i < count; i++)
        {
            float timer = 0f;
            while (timer < halfTime)
            {
                yield return null;
                timer += Time.deltaTime;
                SetOpenAngle(Mathf.Lerp(m_defaultOpenAngle, 0f, Mathf.Clamp01(timer / halfTime)));
            }

            timer = 0f;
            while (timer < halfTime)
            {
                yield return null;
                timer += Time.deltaTime;
                SetOpenAngle(Mathf.Lerp(0f, m_defaultOpenAngle, Mathf.Clamp01(timer / halfTime)));
            }
        }

        SetOpenAngle(m_defaultOpenAngle);
        m_gesture = null;
    }

    protected IEnumerator HandleIdle(float time)
    {
        float period = Mathf.Max(m_openCloseTime * 2f, 0.01f);
        float timer = 0f;
        while (timer < time)
        {
            yield return null;
            timer += Time.deltaTime;
            SetOpenAngle(m_defaultOpenAngle * (0.75f + 0.25f * Mathf.Cos(timer / period * 2f * Mathf.PI)));
        }

        SetOpenAngle(m_defaultOpenAngle);
        m_gesture = null;
    }

    protected void StartGesture(IEnumerator routine)
    {
        StopGesture();
        if (gameObject.activeInHierarchy)
        {
            m_gesture = StartCoroutine(routine);
        }
    }

    protected void StopGesture()
    {
        if (m_gesture != null)
        {
            StopCoroutine(m_gesture);
            m_gesture = null;
        }
    }
    #endregion

    #region Motion
    /// <summary>
    /// Starts a motion that brings the hand to one of its poses, optionally bringing the held target to the grabbing point
    /// </summary>
    protected void StartPoseMotion(HandPose pose, bool moveTargetToHand, bool instant, float delay, System.Action onStart, System.Action onComplete)
    {
        Vector3 startPos = Vector3.zero;
        Quaternion startRot = Quaternion.identity;
        Transform heldTarget = null;
        Vector3 targetStartPos = Vector3.zero;

        StartMotion(instant, delay, () =>
            {
                if (onStart != null)
                {
                    onStart();
                }

                startPos = transform.localPosition;
                startRot = transform.localRotation;
                if (moveTargetToHand && m_target != null && m_targetIsHeld)
                {
                    heldTarget = m_target.transform;
                    targetStartPos = heldTarget.localPosition;
                }
            },
            (float t) =>
            {
                Vector3 posePos;
                Quaternion poseRot;
                GetPose(pose, out posePos, out poseRot);
                transform.localPosition = Vector3.Lerp(startPos, posePos, t);
                transform.localRotation = Quaternion.Slerp(startRot, poseRot, t);

                if (heldTarget != null && m_target != null && m_target.transform == heldTarget && heldTarget.parent == m_targetParentPos)
                {
                    heldTarget.localPosition = Vector3.Lerp(targetStartPos, Vector3.zero, t);
                }
            }, null, onComplete);
    }

    /// <summary>
    /// Starts a motion that brings a reference point carried by the hand (its grabbing point or its target) to a world position
    /// </summary>
    protected void StartReach(Transform reference, Vector3 worldPos, bool instant, float delay, System.Action onEnd, System.Action onComplete)
    {
        Vector3 startPos = Vector3.zero;

        StartMotion(instant, delay, () =>
            {
                startPos = transform.localPosition;
            },
            (float t) =>
            {
                Transform point = reference != null ? reference : m_targetParentPos;
                Vector3 handDest = worldPos + (transform.position - point.position);
                transform.localPosition = Vector3.Lerp(startPos, ToParentSpace(handDest), t);
            }, onEnd, onComplete);
    }

    /// <summary>
    /// Runs a motion: after the delay onStart captures the start, step(t) moves for t from 0 to 1 over m_moveTime (or
    /// at once), then onEnd and onComplete run. A new motion replaces the running one.
    /// </summary>
    protected void StartMotion(bool instant, float delay, System.Action onStart, System.Action<float> step, System.Action onEnd, System.Action onComplete)
    {
        CancelCoroutine();

        if ((instant && delay <= 0f) || !gameObject.activeInHierarchy)
        {
            onStart();
            step(1f);
            FinishMotion(onEnd, onComplete);
            return;
        }

        m_isAnimating = true;
        m_motion = StartCoroutine(HandleMotion(instant, delay, onStart, step, onEnd, onComplete));
    }

    protected IEnumerator HandleMotion(bool instant, float delay, System.Action onStart, System.Action<float> step, System.Action onEnd, System.Action onComplete)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        onStart();

        if (!instant && m_moveTime > 0f)
        {
            float timer = 0f;
            while (timer < m_moveTime)
            {
                yield return null;
                timer += Time.deltaTime;
                float t = Mathf.Clamp01(timer / m_moveTime);
                step(t * t * (3f - 2f * t));
            }
        }

        step(1f);
        m_motion = null;
        FinishMotion(onEnd, onComplete);
    }

    protected void FinishMotion(System.Action onEnd, System.Action onComplete)
    {
        m_isAnimating = false;

        if (onEnd != null)
        {
            onEnd();
        }

        if (onComplete != null)
        {
            onComplete();
        }
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Gets a pose of the hand for the current orientation in the space of the hand's parent
    /// </summary>
    protected void GetPose(HandPose pose, out Vector3 localPos, out Quaternion localRot)
    {
        Transform holdPose = m_isLandscapeMode || m_portraitHoldPose == null ? m_landscapeHoldPose : m_portraitHoldPose;
        Transform offScreenPose = m_isLandscapeMode || m_portraitOffScreenPose == null ? m_landscapeOffScreenPose : m_portraitOffScreenPose;

        Vector3 holdPos = m_restLocalPosition;
        Quaternion holdRot = m_restLocalRotation;
        if (holdPose != null)
        {
            GetPoseInParentSpace(holdPose, out holdPos, out holdRot);
        }

        if (pose == HandPose.OffScreen)
        {
            if (offScreenPose != null)
            {
                GetPoseInParentSpace(offScreenPose, out localPos, out localRot);
            }
            else
            {
                localPos = holdPos + Vector3.down * kOffScreenDrop;
                localRot = holdRot;
            }
        }
        else if (pose == HandPose.Use)
        {
            localPos = holdPos + (holdRot * Vector3.forward) * m_useDistance;
            localRot = holdRot;
        }
        else
        {
            localPos = holdPos;
            localRot = holdRot;
        }
    }

    protected void GetPoseInParentSpace(Transform pose, out Vector3 localPos, out Quaternion localRot)
    {
        Transform parent = transform.parent;
        if (parent == null)
        {
            localPos = pose.position;
            localRot = pose.rotation;
        }
        else if (pose.parent == parent)
        {
            localPos = pose.localPosition;
            localRot = pose.localRotation;
        }
        else
        {
            localPos = parent.InverseTransformPoint(pose.position);
            localRot = Quaternion.LookRotation(parent.InverseTransformVector(pose.forward), parent.InverseTransformVector(pose.up));
        }
    }

    protected Vector3 ToParentSpace(Vector3 worldPos)
    {
        return transform.parent != null ? transform.parent.InverseTransformPoint(worldPos) : worldPos;
    }

    /// <summary>
    /// The point carried by the hand: the held target, or the grabbing point when the hand holds nothing
    /// </summary>
    protected Transform GetGrabReference()
    {
        if (m_target != null && m_targetIsHeld)
        {
            return m_target.transform;
        }
        return m_targetParentPos;
    }

    /// <summary>
    /// Finds where a world object lands along a ray, as Pinnable places it: the surface hit, or a point in front of the camera
    /// </summary>
    protected Vector3 FindPlacementPoint(Ray ray, BaseWorldObject target)
    {
        Pinnable pinnable = target != null ? target.GetComponent<Pinnable>() : null;
        int layerMask = pinnable != null && pinnable.m_ignoreWater ? Utils.kAllButWaterLayerMask : Utils.kDefaultLayerMask;

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, float.MaxValue, layerMask))
        {
            return hit.point;
        }
        return ray.GetPoint(Pinnable.kDefaultPlacementDistance);
    }

    /// <summary>
    /// Finds the surface along a ray the way the targeting indicator does
    /// </summary>
    protected bool FindSurface(Ray ray, out RaycastHit hit)
    {
        if (Game.Instance != null && Game.Instance.PlayerInputManager != null && Game.Instance.PlayerInputManager.m_targetingIndicator != null)
        {
            return Game.Instance.PlayerInputManager.m_targetingIndicator.FindSurface(ray, out hit);
        }
        return Physics.Raycast(ray, out hit, float.MaxValue, Utils.kAllButWaterLayerMask);
    }

    /// <summary>
    /// Whether or not a world object can be taken by this hand
    /// </summary>
    protected bool CanGrab(BaseWorldObject worldObj)
    {
        if (worldObj == null || !worldObj.m_canBeManipulated || worldObj.m_isMarkedForDeletion || worldObj is ObjectBubble)
        {
            return false;
        }

        BaseGroundActor actor = worldObj as BaseGroundActor;
        if (actor != null && actor.IsBeingExternallyControlled)
        {
            return false;
        }

        MagicHand[] hands = FindObjectsOfType<MagicHand>();
        for (int i = 0, count = hands.Length; i < count; i++)
        {
            if (hands[i] != this && hands[i].Target == worldObj)
            {
                return false;
            }
        }

        return true;
    }

    protected bool IsReticleFloating()
    {
        if (Game.Instance != null && Game.Instance.PlayerInputManager != null && Game.Instance.PlayerInputManager.m_targetingIndicator != null)
        {
            return Game.Instance.PlayerInputManager.m_targetingIndicator.TargetingIndicatorIsFloating;
        }
        return false;
    }

    protected Vector3 GetScreenCenter()
    {
        return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
    }

    protected Vector3 GetCameraPosition()
    {
        if (Camera.main != null)
        {
            return Camera.main.transform.position;
        }
        return transform.parent != null ? transform.parent.position : Vector3.zero;
    }

    protected bool IsShooterMode()
    {
        return Game.Instance != null && Game.Instance.m_currentGameMode == Game.GameMode.Shooter;
    }

    /// <summary>
    /// Shows the tool of the current game mode while the hand is equipped and holds no target
    /// </summary>
    protected void UpdateEquipmentModels()
    {
        bool showTool = m_isEquipped && m_target == null;
        bool shooter = IsShooterMode();

        if (m_equipmentModel != null)
        {
            m_equipmentModel.SetActive(showTool && !shooter);
        }

        if (m_shooterEquipmentModel != null)
        {
            m_shooterEquipmentModel.SetActive(showTool && shooter);
        }
    }
    #endregion
}
