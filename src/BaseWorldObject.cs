/*
 * Keeps a static registry of every world object by id, and gives each object the shared behaviour
 * for being placed, tapped, resized, saved and loaded, and re-anchored after the device pose is
 * corrected. Awake assigns an id when auto-management is on, fills in any component references
 * left unset, takes a snapshot of the Rigidbody settings so a removed Rigidbody can be rebuilt,
 * and gathers the colliders and renderers of its own hierarchy. OnDestroy removes the object from
 * the registry. OnPickedup and OnPlaced toggle the placed flag and dispatch gameplay events.
 * UpdateLoopClosureData records a device-relative pose at placement, and UpdateForLoopClosure
 * later rebuilds the world pose from it. RestoreFromData, LoadMetaData and OnLoadComplete form the
 * load path that subclasses extend.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BaseWorldObject : MonoBehaviour, ITappable
{
	/// <summary>
	/// Registry keyed by Id. Register overwrites an entry with the same id, so if two objects share
	/// an id only the later one can be found.
	/// </summary>
	protected static Dictionary<int, BaseWorldObject> s_allWorldObjects = new Dictionary<int, BaseWorldObject>();
	
	public static Dictionary<int, BaseWorldObject> AllWorldObjects
	{
		get { return s_allWorldObjects; }
	}
	
	/// <summary>
	/// When false, Awake neither assigns an id nor registers the object, and OnDestroy does not
	/// unregister it; ids then come only from explicit AssignId calls such as the one in
	/// RestoreFromData.
	/// </summary>
	public static bool s_autoManageIds = true;
	/// <summary>
	/// Next id for AssignId(worldObj). It starts at 1 and the shown code only increments it, so ids
	/// freed by destroyed objects are not handed out again.
	/// </summary>
	public static int s_idTracker = 1;
	protected int m_id;
	
	public static bool FindWithId(int id, out BaseWorldObject worldObj)
	{
		// An entry whose Unity object was destroyed compares equal to null through Unity's
		// overloaded operator, so this returns false even though the key is still present.
		return s_allWorldObjects.TryGetValue(id, out worldObj) && worldObj != null;
	}
	
	public static List<BaseWorldObject> FindObjectsWithPrefabId(int prefabId)
	{
		List<BaseWorldObject> results = new List<BaseWorldObject>();
		
		foreach (KeyValuePair<int, BaseWorldObject> idObjPair in s_allWorldObjects)
		{
			// Objects that are currently picked up are skipped, so only placed objects with a
			// matching prefab id are returned.
			if (!idObjPair.Value.HasBeenPlaced)
				continue;
			
			if (idObjPair.Value.m_objectMenuEntryData != null && idObjPair.Value.m_objectMenuEntryData.GetGameplayPrefabID() == prefabId)
				results.Add(idObjPair.Value);
		}
		
		return results;
	}
	
	/// <summary>
	/// Matching uses the runtime type, so T may be an interface or a subclass; the class constraint
	/// is what allows the as cast. Results follow dictionary enumeration order.
	/// </summary>
	public static List<T> FindWorldObjectsOfType<T>() where T : class
	{
		List<T> matches = new List<T>();
		
		foreach (KeyValuePair<int, BaseWorldObject> idObjPair in s_allWorldObjects)
		{
			if (idObjPair.Value is T)
				matches.Add(idObjPair.Value as T);
		}
		
		return matches;
	}
	
	public static void AssignId(BaseWorldObject worldObj, int id)
	{
		// The old key is removed first so the object is not listed under both ids. Example: an
		// object with id 7 given id 3 loses key 7, gets m_id 3, and then overwrites whatever held
		// key 3.
		s_allWorldObjects.Remove(worldObj.Id);
		worldObj.m_id = id;
		Register(worldObj);
	}
	
	public static void AssignId(BaseWorldObject worldObj)
	{
		// Unlike the two-argument overload, this does not remove an existing entry. The counter
		// advances only after registering, so successive calls hand out 1, 2, 3 and so on.
		worldObj.m_id = s_idTracker;
		Register(worldObj);
		s_idTracker++;
	}
	
	protected static void Register(BaseWorldObject worldObj)
	{
		s_allWorldObjects[worldObj.Id] = worldObj;
	}
	
	protected static void Unregister(BaseWorldObject worldObj)
	{
		s_allWorldObjects.Remove(worldObj.Id);
	}
	
	public int Id
	{
		get { return m_id; }
	}
	
	/// <summary>
	/// Snapshot of Rigidbody properties taken in Awake, so that RestoreRigidbody can recreate a
	/// removed Rigidbody with the same settings.
	/// </summary>
	private class RigidbodyData {
		public float m_mass;
		public float m_drag;
		public float m_angularDrag;
		public bool m_useGravity;
		public bool m_isKinematic;
		public RigidbodyInterpolation m_interpolation;
		public CollisionDetectionMode m_collisionDetectionMode;
		public RigidbodyConstraints m_constraints;
		
		public RigidbodyData(Rigidbody rb) {
			m_mass = rb.mass;
			m_drag = rb.drag;
			m_angularDrag = rb.angularDrag;
			m_useGravity = rb.useGravity;
			m_isKinematic = rb.isKinematic;
			m_interpolation = rb.interpolation;
			m_collisionDetectionMode = rb.collisionDetectionMode;
			m_constraints = rb.constraints;
		}
		
		public void RestoreTo(Rigidbody rb) {
			rb.mass = m_mass;
			rb.drag = m_drag;
			rb.angularDrag = m_angularDrag;
			rb.useGravity = m_useGravity;
			rb.isKinematic = m_isKinematic;
			rb.interpolation = m_interpolation;
			rb.collisionDetectionMode = m_collisionDetectionMode;
			rb.constraints = m_constraints;
		}
	}
	
	private Rigidbody m_cachedRigidbody;
	/// <summary>
	/// Lazily caches GetComponent. A destroyed Rigidbody compares equal to null, so the next access
	/// looks it up again and returns null if there is none.
	/// </summary>
	public Rigidbody m_rigidbody { get { if (m_cachedRigidbody == null) m_cachedRigidbody = GetComponent<Rigidbody>(); return m_cachedRigidbody; }}
	private RigidbodyData m_defaultRigidbodySettings;
	
	[HideInInspector]
	public bool m_isMarkedForDeletion;
	
	[Tooltip("Whether or not this world object should be stored in the game save data")]
	public bool m_shouldBeSaved = true;
	[Tooltip("Reference to the linked object script on this object, for faster lookup")]
	public LinkedObject m_linkedObject;
	[Tooltip("Reference to the object menu data script on this object, for faster lookup")]
	public ObjectMenuEntryData m_objectMenuEntryData;
	[Tooltip("Reference to the person interest data on this object, for faster lookup")]
	public PersonInterestData m_personInterestData;
	[Tooltip("Reference to the animator for this object, for faster lookup")]
	public Animator m_animator;
	[Tooltip("Whether or not the player can move this object")]
	public bool m_canBeManipulated = true;
	[Tooltip("Whether or not this object should have the delete context menu option")]
	public bool m_canBeDeleted = true;
	[Tooltip("Whether or not this object should have the rotate/spin context menu option")]
	public bool m_canSpin = true;
	[Tooltip("Whether or not objects placed on this object should be parented to it")]
	public bool m_canHaveAttachments = true;
	
	protected Collider[] m_colliders;
	protected Renderer[] m_renderers;
	public ContextMenuEntryData[] m_contextMenuEntries;
	
	protected bool m_hasBeenPlaced;
	
	[HideInInspector]
	public double m_placementTimeStamp = -1.0;
	[HideInInspector]
	public Matrix4x4 m_deviceTMarker;
	
	[Tooltip("Transform used as the parent of world objects placed under it")]
	public Transform m_pinnedObjectAttachPos;
	
	[Tooltip("Game object holding the sparkles affected for this object")]
	public GameObject m_sparkles;
	
	public Collider[] Colliders { get { return m_colliders; }}
	public Renderer[] Renderers { get { return m_renderers; }}
	public bool HasBeenPlaced { get { return m_hasBeenPlaced; }}
	
	protected virtual void Awake()
	{
		if (s_autoManageIds)
			AssignId(this);
		
		if (m_linkedObject == null)
			m_linkedObject = GetComponent<LinkedObject>();
		if (m_objectMenuEntryData == null)
			m_objectMenuEntryData = GetComponent<ObjectMenuEntryData>();
		if (m_personInterestData == null)
			m_personInterestData = GetComponent<PersonInterestData>();
		if (m_animator == null)
			m_animator = GetComponentInChildren<Animator>(true);
		
		// The snapshot is taken only when a Rigidbody exists at Awake; without one,
		// RestoreRigidbody never adds a component.
		if (m_rigidbody != null)
			m_defaultRigidbodySettings = new RigidbodyData(m_rigidbody);
		
		// Defaulting to this transform makes GetAllChildObjects scan the object's direct children.
		if (m_pinnedObjectAttachPos == null)
			m_pinnedObjectAttachPos = transform;
		
		CollectChildComponents();
	}
	
	protected virtual void OnDestroy()
	{
		if (s_autoManageIds)
			Unregister(this);
	}
	
	[ContextMenu("RestoreRigidbody")]
	public void RestoreRigidbody()
	{
		// A rebuild happens only when there was a Rigidbody at Awake and none exists now; a
		// Rigidbody that is still present keeps its current settings.
		if (m_defaultRigidbodySettings != null && m_rigidbody == null)
		{
			m_cachedRigidbody = gameObject.AddComponent<Rigidbody>();
			RestoreRigidbodySettings();
		}
	}
	
	/// <summary>
	/// Requires a snapshot from Awake and a set m_cachedRigidbody, because it writes to the cached
	/// field directly rather than through m_rigidbody.
	/// </summary>
	public void RestoreRigidbodySettings()
	{
		m_defaultRigidbodySettings.RestoreTo(m_cachedRigidbody);
	}
	
	/// <summary>
	/// Walks this hierarchy breadth-first, starting with the root. A child that has its own
	/// BaseWorldObject is not queued, so it and everything beneath it keep separate sets. Example:
	/// root → A (plain) → B (world object) → C gathers components from root and A only.
	/// </summary>
	protected virtual void CollectChildComponents()
	{
		List<Renderer> renderers = new List<Renderer>();
		List<Collider> colliders = new List<Collider>();
		
		Queue<Transform> queue = new Queue<Transform>();
		queue.Enqueue(transform);
		
		while (queue.Count > 0)
		{
			Transform t = queue.Dequeue();
			
			colliders.AddRange(t.GetComponents<Collider>());
			renderers.AddRange(t.GetComponents<Renderer>());
			
			foreach (Transform child in t)
			{
				BaseWorldObject childBaseWorldObject = child.GetComponent<BaseWorldObject>();
				
				if (childBaseWorldObject == null)
					queue.Enqueue(child);
			}
		}
		
		m_colliders = colliders.ToArray();
		m_renderers = renderers.ToArray();
	}
	
	public void ShowSparkles()
	{
		if (m_sparkles != null)
			m_sparkles.SetActive(true);
	}
	
	public void HideSparkles()
	{
		if (m_sparkles != null)
			m_sparkles.SetActive(false);
	}
	
	/// <summary>
	/// Re-anchors an unparented object to the pose recorded at placement. Dynamic bodies
	/// (non-kinematic and not fully frozen) are skipped, since physics moves them.
	/// </summary>
	public virtual void UpdateForLoopClosure()
	{
		if (transform.parent != null)
			return;
		
		if (m_rigidbody != null && !m_rigidbody.isKinematic && m_rigidbody.constraints != RigidbodyConstraints.FreezeAll)
			return;
		
		// A value of -1 means UpdateLoopClosureData has not recorded a placement time yet.
		if (m_hasBeenPlaced && m_placementTimeStamp != -1.0f)
		{
			Tango.TangoPoseData tangoPoseData = new Tango.TangoPoseData();
			Tango.TangoCoordinateFramePair framePair;
			framePair.baseFrame =  Tango.TangoEnums.TangoCoordinateFrameType.TANGO_COORDINATE_FRAME_AREA_DESCRIPTION;
			framePair.targetFrame =  Tango.TangoEnums.TangoCoordinateFrameType.TANGO_COORDINATE_FRAME_DEVICE;
			// Fetches the device pose in the area-description frame at the placement timestamp, so
			// any corrections made since placement are included.
			Tango.PoseProvider.GetPoseAtTime(tangoPoseData, m_placementTimeStamp, framePair);
			
			TangoARPoseController tangoARPoseController = TangoAccessor.Instance.TangoARPoseController;
			
			Matrix4x4 deviceTStart = tangoPoseData.ToMatrix4x4();
			// The controller's m_uwTss and m_dTuc matrices convert the Tango device pose into a
			// device pose in Unity world space.
			Matrix4x4 uwTss = tangoARPoseController.m_uwTss * deviceTStart * tangoARPoseController.m_dTuc;
			
			// Applying the stored device-to-object offset gives the corrected object pose. Column
			// 3 is the position and columns 2 and 1 are the forward and up axes; scale is left
			// unchanged.
			Matrix4x4 target = uwTss * m_deviceTMarker;
			
			transform.position = target.GetColumn(3);
			transform.rotation = Quaternion.LookRotation(target.GetColumn(2), target.GetColumn(1));
		}
	}
	
	/// <summary>
	/// Stores the current pose timestamp and the object pose relative to the device, computed as
	/// inverse(device) × object with unit scale, so that corrected device × m_deviceTMarker gives
	/// the object pose again.
	/// </summary>
	public virtual void UpdateLoopClosureData()
	{
		TangoARPoseController tangoARPoseController = TangoAccessor.Instance.TangoARPoseController;
		m_placementTimeStamp = tangoARPoseController.m_poseTimestamp;
		
		Matrix4x4 deviceTStart = Matrix4x4.TRS(tangoARPoseController.m_tangoPosition, tangoARPoseController.m_tangoRotation, Vector3.one);
		Matrix4x4 marker = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
		m_deviceTMarker = Matrix4x4.Inverse(deviceTStart) * marker;
	}
	
	public virtual void OnPickedup()
	{
		m_hasBeenPlaced = false;
		
		GameplayEventManager.Dispatch(GameplayEventId.WorldObjectPickedup, this);
	}
	
	public virtual void OnPlaced()
	{
		m_hasBeenPlaced = true;
		
		GameplayEventManager.Dispatch(GameplayEventId.WorldObjectPlaced, this);
	}
	
	/// <summary>
	/// The event is dispatched and the sparkles hidden even when manipulation is disabled; only the
	/// context menu depends on m_canBeManipulated.
	/// </summary>
	public virtual void OnTap(Vector3 inputPos)
	{
		GameplayEventManager.Dispatch(GameplayEventId.WorldObjectTapped, this);
		
		HideSparkles();
		
		if (m_canBeManipulated)
			ShowContextMenu();
	}
	
	public virtual void ShowContextMenu()
	{
		GameplayEventManager.Dispatch(GameplayEventId.ContextMenuSelectionChanged, this);
	}
	
	public virtual Bounds GetBounds()
	{
		return Utils.GetBounds(m_colliders);
	}
	
	public virtual Bounds GetRenderBounds()
	{
		return Utils.GetRendererBounds(m_renderers);
	}
	
	/// <summary>
	/// Relies on CollectChildComponents having filled m_colliders in Awake.
	/// </summary>
	public virtual void SetColliderEnabled(bool enabled)
	{
		for (int colliderIndex = 0, length = m_colliders.Length; colliderIndex < length; colliderIndex++)
			m_colliders[colliderIndex].enabled = enabled;
	}
	
	public void TriggerAnimation(string triggerId)
	{
		m_animator.SetTrigger(triggerId);
	}
	
	public void TriggerAnimation(string triggerId, string endStateName, System.Action optOnEndStateReached = null, int optLayer = 0, float optFinishDelay = 0.0f)
	{
		StartCoroutine(HandleTriggerAnimation(triggerId, endStateName, optOnEndStateReached, optLayer, optFinishDelay));
	}
	
	IEnumerator HandleTriggerAnimation(string triggerId, string endStateName, System.Action optOnEndStateReached = null, int optLayer = 0, float optFinishDelay = 0.0f)
	{
		m_animator.SetTrigger(triggerId);
		
		// Waits one frame before checking so the trigger is processed first; otherwise an animator
		// already sitting in endStateName could end the wait before the transition starts.
		yield return new WaitForEndOfFrame();
		
		// There is no timeout: if the layer never reaches endStateName, the callback never runs.
		while (m_animator.IsInTransition(optLayer) || !m_animator.GetCurrentAnimatorStateInfo(optLayer).IsName(endStateName))
			yield return new WaitForEndOfFrame();
		
		yield return new WaitForSeconds(optFinishDelay);
		
		if (optOnEndStateReached != null)
			optOnEndStateReached();
	}
	
	/// <summary>
	/// Checks only the x component of lossyScale. Example: x = 1.0 and delta = 0.2 is allowed only
	/// if 1.2 &lt; kMaxSize; a delta of 0 takes the kMinSize branch.
	/// </summary>
	public virtual bool CanModifySize(float deltaScale)
	{
		if (deltaScale > 0.0f)
			return transform.lossyScale.x + deltaScale < Utils.kMaxSize;
		else
			return transform.lossyScale.x + deltaScale > Utils.kMinSize;
	}
	
	/// <summary>
	/// CanModifySize is not checked here. A linked partner is resized whenever the partner itself
	/// allows manipulation, even if this object does not.
	/// </summary>
	public virtual void ModifySize(float deltaScale)
	{
		if (m_canBeManipulated)
			Utils.ModifySize(gameObject, deltaScale);
		
		if (m_linkedObject != null && m_linkedObject.m_partner != null)
		{
			BaseWorldObject worldObj = m_linkedObject.m_partner.GetComponent<BaseWorldObject>();
			
			if (worldObj != null && worldObj.m_canBeManipulated)
				Utils.ModifySize(worldObj.gameObject, deltaScale);
		}
	}
	
	public virtual void DetachAllChildren()
	{
		List<BaseWorldObject> childWorldObjs = GetAllChildObjects();
		
		// The center is taken from this object's collider bounds before any child is detached, and
		// each child is pushed away from it.
		Vector3 centerPos = GetBounds().center;
		
		for (int i = 0, length = childWorldObjs.Count; i < length; i++)
		{
			BaseWorldObject childWorldObj = childWorldObjs[i];
			
			childWorldObj.OnPickedup();
			childWorldObj.transform.SetParent(null);
			childWorldObj.RestoreRigidbody();
			
			// Fallback for a child that had no Rigidbody at its own Awake: it gets a default one
			// so that Nudge has a body to push.
			if (childWorldObj.m_rigidbody == null)
				childWorldObj.gameObject.AddComponent<Rigidbody>();
			
			childWorldObj.OnPlaced();
			
			Utils.Nudge(childWorldObj.m_rigidbody, childWorldObj.transform.position, (childWorldObj.transform.position - centerPos).normalized, 50.0f, true);
		}
	}
	
	/// <summary>
	/// Only direct children of m_pinnedObjectAttachPos are returned, and children that cannot be
	/// manipulated are left out.
	/// </summary>
	public virtual List<BaseWorldObject> GetAllChildObjects()
	{
		List<BaseWorldObject> childWorldObjs = new List<BaseWorldObject>();
		
		foreach (Transform child in m_pinnedObjectAttachPos)
		{
			BaseWorldObject childWorldObj = child.GetComponent<BaseWorldObject>();
			
			if (childWorldObj != null && childWorldObj.m_canBeManipulated)
				childWorldObjs.Add(childWorldObj);
		}
		
		return childWorldObjs;
	}
	
	public virtual void RestoreFromData(TangoWoorldSaveData.WorldObjectSaveData.RestorationData data, bool optUseCamRelativePoseData = false)
	{
		// The saved id is applied first, so references stored by id in other objects resolve to
		// this instance.
		AssignId(this, data.m_id);
		
		Transform oldParent = transform.parent;
		
		if (optUseCamRelativePoseData)
		{
			// Parenting to the main camera makes the saved offsets apply relative to the camera.
			transform.parent = Camera.main.transform;
			transform.localPosition = data.m_camRelativePos.AsVec3;
			transform.localEulerAngles = data.m_camRelativeRot.AsVec3;
		}
		else
		{
			transform.position = data.m_pos.AsVec3;
			transform.eulerAngles = data.m_rot.AsVec3;
		}
		
		// Unparenting keeps the world pose, so the saved scale is applied as world scale.
		// Re-parenting to the original parent also keeps the world transform, which removes the
		// temporary camera parent.
		transform.parent = null;
		transform.localScale = data.m_scale.AsVec3;
		transform.parent = oldParent;
		
		if (m_rigidbody != null)
		{
			// Velocities are applied only when both were saved; otherwise a pinned object that is
			// not a pure physics object is made kinematic.
			if (data.m_vel != null && data.m_angularVel != null)
			{
				m_rigidbody.velocity = data.m_vel.AsVec3;
				m_rigidbody.angularVelocity = data.m_angularVel.AsVec3;
				m_rigidbody.isKinematic = data.m_isKinematic;
			}
			else
			{
				Pinnable pinnable = GetComponent<Pinnable>();
				
				if (pinnable != null && !pinnable.m_isPurePhysicsObject)
					m_rigidbody.isKinematic = true;
			}
		}
		
		LoadMetaData(data.m_metaData);
	}
	
	/// <summary>
	/// The base object has no extra state; subclasses override this to return the string that
	/// LoadMetaData later receives.
	/// </summary>
	public virtual string GenerateMetaData()
	{
		return string.Empty;
	}
	
	public virtual void LoadMetaData(string metaDataString)
	{
	}
	
	public virtual void OnLoadComplete()
	{
	}
	
	public void CheckIfInGround(float minHeadroom)
	{
		Transform thisTransform = transform;
		
		if (thisTransform.parent != null)
			return;
		
		int terrainOnlyLayermask = Utils.kTerrainOnlyLayerMask;
		
		// Casts from minHeadroom above the pivot down along the object's up axis for minHeadroom.
		// A hit means terrain lies above the pivot, so the object is lifted to it. Example: with
		// headroom 0.5 and terrain 0.2 above the pivot, the hit is at 0.3 and the position moves
		// to the hit point.
		Vector3 rayPos = thisTransform.position;
		Vector3 rayDir = thisTransform.up;
		Vector3 startPos = rayPos;
		startPos += minHeadroom * rayDir;
		
		Ray r = new Ray(startPos, -rayDir);
		RaycastHit hit;
	    bool hitTerrain = Physics.Raycast(r, out hit, minHeadroom, terrainOnlyLayermask);
		
		if (hitTerrain)
		{
			float hitDist = hit.distance;
			
			if (hitDist < minHeadroom)
				thisTransform.position = hit.point;
		}
	}
}
