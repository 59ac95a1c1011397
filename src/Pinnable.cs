using UnityEngine; 

/// <summary>
/// Drags or holds an object onto the surface under the input. A release over world bounds instead
/// drops it with physics and pins it on its first flat landing.
/// </summary>
public class Pinnable : MonoBehaviour, IDraggable, IHoldable
{
	/// <summary>
	/// Distance along the input ray used when the ray hits nothing.
	/// </summary>
	public const float kDefaultPlacementDistance = 2f;

	[Tooltip("Whether or not this object is purely physical affecting whether or not this object will be affected by gravity when it is placed in the world")]
	public bool m_isPurePhysicsObject;

	[Tooltip("Whether or not to ignore the water plane when moving this object")]
	public bool m_ignoreWater;

	[Tooltip("Whether or not to flip the object's orientation so that its local Z negative is facing the camera")]
	public bool m_flipOrientation;

	[Tooltip("The world object affacted by this script")]
	public BaseWorldObject m_worldObj;

	[Tooltip("The person object affected by this script")]
	public BasePerson m_person;

	private Rigidbody m_cachedRigidbody;

	/// <summary>
	/// Captured at drag start, before OnPickedup, so only objects that were already placed play a
	/// sound on being placed again.
	/// </summary>
	private bool m_wasPlaced;
	/// <summary>
	/// Set only when a release drops the object with a new rigidbody. Cleared on the next drag
	/// start or on the first flat enough collision.
	/// </summary>
	private bool m_handleOrientationOnCollision;

	[Tooltip("Whether or not to use multi-sampling placement scheme to smooth out placement orientation at the cost of performance")]
	public bool m_useMultiSampling = true;

	public Rigidbody m_rigidbody
	{
		get
		{
			if (m_cachedRigidbody == null)
			{
				m_cachedRigidbody = GetComponent<Rigidbody>();
			}
			return m_cachedRigidbody;
		}
	}

	private void Awake()
	{
		// Overwrites any inspector values for both fields.
		m_worldObj = GetComponent<BaseWorldObject>();
		m_person = m_worldObj as BasePerson;
	}

	public void OnDragStart(Vector3 inputPos)
	{
		if (m_worldObj != null)
		{ 
			if (!m_worldObj.m_canBeManipulated)
			{
				return;
			}
		}

		// Cleared so an object dropped earlier is not pinned by a collision while it is held
		// again.
		m_handleOrientationOnCollision = false;

		// Moves the object to the raycast-ignore layer so the placement rays pass through the
		// object being dragged.
		Utils.SetLayerRecursively(gameObject, Utils.kRaycastIgnoreLayerIndex, true, true);

		if (m_rigidbody != null)
		{
			// Kinematic so physics does not fight the position set directly each drag frame.
			m_rigidbody.isKinematic = true;
		}

		if (m_worldObj != null)
		{ 
			m_wasPlaced = m_worldObj.HasBeenPlaced;
			
			m_worldObj.OnPickedup();

			// Remove the rigidbody when not being used and when it's not a pre-existing rigidbody with special constraints
			if (!m_isPurePhysicsObject && m_worldObj.m_rigidbody != null && m_worldObj.m_rigidbody.constraints != RigidbodyConstraints.FreezeAll)
			{
				Destroy(m_worldObj.m_rigidbody);
			}
		}
		if (m_person != null)
		{
			m_person.ForceLeavePath();
		}

		Game.Instance.PlayGenericInteractionAudioEvent();

		// Detached so the object stops following its previous attach target while it is dragged.
		transform.SetParent(null);
		PlaceAlongScreenPos(inputPos, false);
	}

	public void OnDrag(Vector3 inputPos)
	{
		
		if (m_worldObj != null)
		{ 
			if (!m_worldObj.m_canBeManipulated)
			{ 
				return;
			}
		}

		PlaceAlongScreenPos(inputPos, false);
	}

	public void OnDragEnd(Vector3 inputPos)
	{
		if (m_worldObj != null)
		{ 
			if (!m_worldObj.m_canBeManipulated)
			{
				return;
			}
		}

		// True only when the release ray hit the world bounds layer on a surface that is not close
		// to facing down.
		bool atMaxPlacementRange = PlaceAlongScreenPos(inputPos, true);

		// Back to layer 0 so the object can be hit and selected again.
		Utils.SetLayerRecursively(gameObject, 0, true, true);

		if (m_rigidbody != null)
		{
			// Only pure physics objects become dynamic; the others stay kinematic.
			m_rigidbody.isKinematic = !m_isPurePhysicsObject;
		}

		if (m_worldObj != null)
		{
			if (atMaxPlacementRange && m_rigidbody == null)
			{
				// Put the object into the world if it wasn't already and give it some weight
				gameObject.AddComponent<Rigidbody>();
				// Unity destroyed objects compare equal to null, so the getter fetches again and
				// returns the body just added.
				m_rigidbody.isKinematic = false;
				m_rigidbody.useGravity = true;
				m_rigidbody.constraints = RigidbodyConstraints.None;
				m_rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

				// Lets the first flat landing pin the object through OnCollisionEnter.
				m_handleOrientationOnCollision = true;

				// Just to make sure we are not submerged in whatever terrain we are flying towards just move it up abit
				transform.position += transform.up * 0.1f;
			}
			else
			{
				m_worldObj.OnPlaced();

				PlayPlacementSound();
			}
		}
		else
		{
			Game.Instance.PlayGenericInteractionAudioEvent();
		}
	}

	public void OnHoldStart(Vector3 inputPos)
	{
		OnDragStart(inputPos);
	}

	public void OnHold(Vector3 inputPos)
	{
		OnDrag(inputPos);
	}

	public void OnHoldEnd(Vector3 inputPos)
	{
		OnDragEnd(inputPos);
	}

	public bool ShouldBypassTapTimer()
	{
		return false;
	}

	protected void PlayPlacementSound()
	{
		// Objects placed for the first time play no sound here.
		if (m_wasPlaced)
		{
			// Play the on tap sound if available
			OnTapAudio onTapAudio = m_worldObj.GetComponent<OnTapAudio>();
			if (onTapAudio != null)
			{
				onTapAudio.OnTap(Camera.main.WorldToScreenPoint(transform.position));
			}
			// Otherwise play the spawn sound if available
			else if (m_worldObj.m_objectMenuEntryData != null && m_worldObj.m_objectMenuEntryData.m_spawnAudioEventData != null)
			{
				AudioManager.Instance.Play(m_worldObj.m_objectMenuEntryData.m_spawnAudioEventData, m_worldObj.gameObject, true);
			}
		}
	}

	public bool PlaceAlongScreenPos(Vector3 screenPos, bool optHandleParenting = false)
	{
		Ray ray = Camera.main.ScreenPointToRay(screenPos);

		return PlaceAlongRay(ray, optHandleParenting);
	}

	public bool PlaceAlongRay(Ray ray, bool optHandleParenting = false)
	{
		Vector3 targetPos = Vector3.zero;
		Vector3 targetNormal = Vector3.up;
		// The up axis of this transform becomes the object's facing, negated.
		Transform camTransform = UIManager.Instance.m_cameraSpaceOrientationSwapper.transform;
		Transform objectAttachPos = null;
		bool objectUnderInput = false;
		bool hitGround = false;
		RaycastHit hit;

		if (Physics.Raycast(ray, out hit, float.MaxValue, m_ignoreWater ? Utils.kAllButWaterLayerMask : Utils.kDefaultLayerMask))
		{
			if (!objectUnderInput || Vector3.Distance(camTransform.position, hit.point) < Vector3.Distance(camTransform.position, targetPos))
			{
				targetPos = hit.point;
				targetNormal = hit.normal;

				// Multi-sampling only smooths terrain and world bounds hits; other surfaces use
				// the single ray hit.
				if (m_useMultiSampling)
				{
					// Use the ray hit initially to place the pin then make adjustments to make it smoother
					if (hit.collider.gameObject.layer == Utils.kTerrainLayerIndex || hit.collider.gameObject.layer == Utils.kWorldBoundsLayerIndex)
					{
						transform.position = targetPos;
						OrientToPos(-camTransform.up, targetNormal);

						Bounds targetBounds = m_worldObj == null ? Utils.GetObjectBounds(gameObject) : m_worldObj.GetBounds();
						MultiSampleHitResult(ref targetPos, ref targetNormal, targetBounds);
					}
				} // end if multisapling

				// Try to find a valid attach position
				BaseWorldObject attachTarget = hit.collider.GetComponentInParent<BaseWorldObject>();
				if (attachTarget != null && attachTarget.m_canHaveAttachments)
				{
					// Lastly check if the attach target is not our linked object before setting a new parent
					if (m_worldObj == null || m_worldObj.m_linkedObject == null || 
						m_worldObj.m_linkedObject.m_partner != attachTarget.gameObject)
					{
						objectAttachPos = attachTarget.m_pinnedObjectAttachPos;
					}
				}
				hitGround = true;

				// Check if hit was world bounds (and the object is not close to being upside down)
				if (Vector3.Dot(Vector3.up, targetNormal) > -0.75f)
				{
					objectUnderInput = hit.collider.gameObject.layer == Utils.kWorldBoundsLayerIndex;
				}
			}
		}

		if (!hitGround)
		{
			// With no hit, the object floats 2 units along the ray, upright.
			targetPos = ray.GetPoint(kDefaultPlacementDistance);
			targetNormal = Vector3.up;
		}

		transform.position = targetPos;
		OrientToPos(-camTransform.up, targetNormal);

		// Update the gravity direction for person objects
		if (m_person)
		{
			// A person placed on a wall is pulled into that wall rather than down.
			m_person.m_gravityDirection = -targetNormal;
		}

		// Parenting changes only on release, and pure physics objects are never parented.
		if (optHandleParenting && !m_isPurePhysicsObject)
		{
			// A null attach point unparents the object to the scene root.
			transform.SetParent(objectAttachPos);

			// If there is no attach point then put back the rigidbody (if applicable)
			if (m_worldObj != null && objectAttachPos == null)
			{
				m_worldObj.RestoreRigidbody();
			}
		}

		return objectUnderInput;
	}

	public void MultiSampleHitResult(ref Vector3 hitPoint, ref Vector3 hitNormal, Bounds bounds)
	{
		Transform mainCameraTransform = Camera.main.transform;
		// Example: extents (1,1,1) have magnitude 1.73, so samples are taken 0.87 away and dropped
		// if they land more than 1.73 from the hit.
		float distance = (bounds.extents.magnitude * 0.5f);
		float distanceThreshold = distance * 2f;

		Vector3 averagedHitPoint = hitPoint;
		// Starts at 1 because the original hit point and normal are already in the sums.
		int numHits = 1;
		for (int i = 0, dlen = Utils.kDirections.Length; i < dlen; i++)
		{
			Vector3 sampleWorldPoint = hitPoint + mainCameraTransform.TransformDirection(Utils.kDirections[i]) * distance;
			sampleWorldPoint -= mainCameraTransform.position;
			sampleWorldPoint.Normalize();

			Ray sampleRay = new Ray(mainCameraTransform.position, sampleWorldPoint);
			RaycastHit hit;
			if (Physics.Raycast(sampleRay, out hit, float.PositiveInfinity, m_ignoreWater ? Utils.kAllButWaterLayerMask : Utils.kDefaultLayerMask))
			{
				// Ignore this sample if it hit the terrain too far from the target point (probably hit a crease or edge)
				if (Vector3.Distance(hit.point, hitPoint) <= distanceThreshold)
				{
					numHits++;

					hitNormal += hit.normal;
					averagedHitPoint += hit.point;
				}
			}
		} // end for

		// The averaged normal is not renormalized; OrientToPos only uses its direction.
		hitNormal /= numHits;
		averagedHitPoint /= numHits;

		// Lock the depth (z-axis) to what the original hit point's depth was
		averagedHitPoint = transform.InverseTransformPoint(averagedHitPoint);
		averagedHitPoint.x = 0f;
		averagedHitPoint.z = 0f;
		hitPoint = transform.TransformPoint(averagedHitPoint);
	}

	public void OrientToPos(Vector3 forward, Vector3 surfaceNormal)
	{
		if (m_flipOrientation)
		{
			forward *= -1f;
		}

		// forward must not be parallel to surfaceNormal, or the projection is zero and
		// LookRotation has no direction.
		Vector3 projectedForwardVector = Vector3.ProjectOnPlane(forward, surfaceNormal).normalized;
		transform.rotation = Quaternion.LookRotation(projectedForwardVector, surfaceNormal);
	}

	protected void OnCollisionEnter(Collision collision)
	{
		// Collisions with the object's own child colliders are ignored.
		if (!m_handleOrientationOnCollision || collision.transform.root == transform) 
		{
			return;
		}

		// Do not update the orientation if this pinnable differs too much from the surface normal (e.g. if it hit another player, a wall, etc.)
		Vector3 surfaceNormal = collision.contacts[0].normal;
		// Below 0.75 the surface is more than about 41° from up. The flag stays set, so a later,
		// flatter contact can still pin the object.
		if (Vector3.Dot(Vector3.up, surfaceNormal) < 0.75f)
		{
			return;
		}
		else
		{
			// Cleared so only the first flat contact pins the object.
			m_handleOrientationOnCollision = false;
		}

		Vector3 contactPos = collision.contacts[0].point;
		Transform objectAttachPos = null;

		BaseWorldObject attachTarget = collision.gameObject.GetComponentInParent<BaseWorldObject>();
		if (attachTarget != null)
		{
			objectAttachPos = attachTarget.m_pinnedObjectAttachPos;
		}

		// The dropped body is removed before repositioning so physics no longer moves the object.
		Destroy(m_rigidbody);

		Transform camTransform = UIManager.Instance.m_cameraSpaceOrientationSwapper.transform;
		// Try to get a better orientation of the hit surface by multi-sampling the surface around the hit point
		if (m_useMultiSampling)
		{
			// Use the ray hit initially to place the pin then make adjustments to make it smoother
			if (collision.collider.gameObject.layer == Utils.kTerrainLayerIndex || collision.collider.gameObject.layer == Utils.kWorldBoundsLayerIndex)
			{
				transform.position = contactPos;
				OrientToPos(-camTransform.up, surfaceNormal);

				Bounds targetBounds = m_worldObj == null ? Utils.GetObjectBounds(gameObject) : m_worldObj.GetBounds();
				MultiSampleHitResult(ref contactPos, ref surfaceNormal, targetBounds);
			}
		}

		// Update the position and face the object towards the camera but tilt the up direction to align with the hit surface
		transform.position = contactPos;
		OrientToPos(-camTransform.up, surfaceNormal);
		
		// Pure physics objects keep their current parent.
		if (!m_isPurePhysicsObject)
		{ 
			transform.SetParent(objectAttachPos);
		}

		if (m_worldObj != null)
		{
			// The world object's rigidbody is restored only when nothing was found to attach to.
			if (objectAttachPos == null)
			{
				m_worldObj.RestoreRigidbody();
			}

			m_worldObj.OnPlaced();

			PlayPlacementSound();
		}
	}
}
