/*
 * Hosts at most one occupant, plus a dungeon adventure that a Key unlocks. People enter and leave
 * through the IPathable methods: OnPathStart records the follower as occupant and holds the door
 * open, OnPathCompleted parks it on m_personJoint, and OnLeavePath clears it. Each frame, Update
 * picks a door angle from camera distance, LateUpdate eases toward it, and wiggles play while
 * someone is inside. A Key calls TakeKey to bind itself, which enables the adventure button.
 * DoDungeonAdventure then runs the scripted ride and ends by ejecting the key, whose LockHouse
 * calls RemoveKey back here.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// World object that can be opened and closed and occupied by a person
/// Also allows person to take the RPG ride out of the house with the use of the Key
/// </summary>
public class House : ObjectBubbleSpawner, IPathable
{
	/// <summary>
	/// Update writes the desired angle; LateUpdate eases the current angle toward it and feeds the
	/// animator.
	/// </summary>
	protected float m_currentDoorAngle;
	protected float m_desiredDoorAngle;

	[Tooltip("Set of transform points for person to follow as he moves in and out of the house")]
	public Transform[] m_path;
	[Tooltip("Prefab of the object that should be spawned inside of the house at start")]
	public GameObject m_initialOccupyingObjectPrefab;
	[Tooltip("Transform to use when positioning person inside the house to make the wiggle animation")]
	public Transform m_personJoint;

	private GameObject m_occupyingObject;
	private BaseWorldObject m_occupyingWorldObject;
	/// <summary>
	/// True from OnPathStart until OnPathCompleted or OnLeavePath; the door is held fully open
	/// meanwhile.
	/// </summary>
	private bool m_objectIsPathing;

	#region properties
	public GameObject OccupyingObject
	{
		get
		{
			return m_occupyingObject;
		}
	}

	public BaseWorldObject OccupyingWorldObject
	{
		get
		{
			return m_occupyingWorldObject;
		}
	}

	#endregion

	[Tooltip("Audio event to play when a person enter the house")]
	public AudioEventData m_personEnterAudioEventData;
	[Tooltip("Audio event to play when a person exits the house")]
	public AudioEventData m_personExitAudioEventData;
	[Tooltip("Audio event to play during the wiggle animation")]
	public AudioEventData m_wiggleAudioEventData;
	private float m_wiggleTimer;

	#region overrides

	public override void OnPickedup()
	{
		base.OnPickedup();
		// The occupant is a child of the house and receives the same pickup and placement
		// callbacks.
		if (m_occupyingWorldObject != null)
		{
			m_occupyingWorldObject.OnPickedup();
		}
	}

	public override void OnPlaced()
	{
		base.OnPlaced();
		if (m_occupyingWorldObject != null)
		{
			// An id of 0 counts as unassigned, so an occupant spawned in Start gets its id when
			// the house is placed.
			if (m_occupyingWorldObject.Id == 0)
			{
				AssignId(m_occupyingWorldObject);
			}

			m_occupyingWorldObject.OnPlaced();
		}
	}

	protected virtual void Start()
	{
		if (m_initialOccupyingObjectPrefab != null)
		{
			// The initial occupant spawns at the last path point, the inside end. A person sets
			// itself up inside. Any other object is run through OnPathStart and OnPathCompleted,
			// so it ends parked on m_personJoint like a person that walked in.
			var endPoint = m_path[m_path.Length - 1];
			var newObj = GameObject.Instantiate(m_initialOccupyingObjectPrefab, endPoint.position, endPoint.rotation);
			Utils.SetLayerRecursively(newObj, gameObject.layer);
			var person = newObj.GetComponent<BasePerson>();
			if (person != null)
			{
				person.InitializeInsideOf(this);
			}
			else
			{
				SetOccupyingObject(newObj);
				OnPathStart(newObj);
				OnPathCompleted(newObj);
			}
		}
	}

	protected override void OnDestroy()
	{
		// The occupant is deleted with the house only once the house has been placed.
		if (m_hasBeenPlaced && m_occupyingWorldObject != null)
		{
			Utils.DeleteWorldObject(m_occupyingWorldObject, true);
		}

		base.OnDestroy();
	}

	public override void DetachAllChildren()
	{
		base.DetachAllChildren();
		// Ejecting the key also unbinds it, since DetachKey ends in Key.LockHouse.
		DetachKey();
	}

	#endregion

	#region get attention

	[Tooltip("Texture to show to guide players to use the key on the house")]
	public Texture m_keyHintTexture;
	[Tooltip("Sparkles to help highlight the keyhole on the house")]
	public GameObject m_keyHoleSparkles;

	public void StartGetAttentionAnimation()
	{
		m_animator.SetBool("GetAttention", true);
		UIManager.Instance.ShowHintBubble(m_keyHintTexture, m_keyHoldPos, Vector3.up * 0.15f, 5, 0);
		m_keyHoleSparkles.gameObject.SetActive(true);

		//ensure we still try to draw user's attention
		var person = BasePerson.GetAvailablePerson();
		if (person != null)
		{
			person.TeleportTo(transform.position + transform.up * 0.3f * transform.lossyScale.y);
			person.transform.up = transform.up;
			person.m_gravityDirection = transform.up * -1;
			person.CircleObject(this);
		}
	}

	public void StopGetAttentionAnimation()
	{
		m_keyHoleSparkles.gameObject.SetActive(false);
		m_animator.SetBool("GetAttention", false);
		UIManager.Instance.HideHintBubble();
	}
	#endregion

	#region Key
	[Tooltip("Transform used to positoin the key to open the dungeon")]
	public Transform m_keyHoldPos;
	[Tooltip("VFX prefab to spawn when the key is successfuly used to unlock the house dungeon")]
	public GameObject m_unlockVFX;

	public void DetachKey()
	{
		if (m_key != null)
		{
			// The key is pushed back from the keyhole by its own bounds extent before the nudge.
			// LockHouse then calls RemoveKey here, which clears m_key.
			m_key.transform.position = m_keyHoldPos.position - m_keyHoldPos.forward * m_key.GetBounds().extents.magnitude;
			Utils.Nudge(m_key.m_rigidbody, m_key.transform.position, -m_keyHoldPos.forward, 100f, true);
			m_key.LockHouse();
		}
	}
	#endregion

	#region RPG adventure
	[Tooltip("Transform used to position person at the start of the dungeon scenario")]
	public Transform m_dungeonStart;

	protected Key m_key;
	protected BasePerson m_adventurer;
	protected bool m_isDoingAdventure;
	[Tooltip("Audio event to play when the dungeon is opened")]
	public AudioEventData m_dungeonOpenAudioEventData;
	[Tooltip("Audio event to play when the dungeon is closed")]
	public AudioEventData m_dungeonCloseAudioEventData;
	[Tooltip("Texture to show when person is now available for starting the dungeon scenario")]
	public Texture m_personHintTexture;
	[Tooltip("Data used to scroll to person in the player's object menu")]
	public ObjectMenuEntryData m_personHintObjectMenuEntryData;

	protected virtual void Update()
	{
		//keep the door closed while not placed or while a key is attached
		if (!m_hasBeenPlaced || m_key != null)
		{
			SetDesiredDoorAngle(0);
			// Returning here also skips HandleWiggling, so no wiggles play while the house is
			// unplaced or holds a key.
			return;
		}

		//if an object is currently pathing, keep the door open
		if (m_objectIsPathing)
		{
			SetDesiredDoorAngle(m_openAngle);
		}
		else
		{
			var distanceFromCamera = Vector3.Distance(Camera.main.transform.position, transform.position);
			// The floors keep range above zero for the division below. Example at unit scale
			// (scale magnitude about 1.732): min is 0.364 and range is 0.866. A camera 0.8 away is
			// 0.436 past min, a fraction of 0.503, so the door targets about 62 of 125 degrees.
			// Beyond min plus range the door closes; nearer than min it is fully open.
			var min = Mathf.Max(0.01f, m_minCloseness * transform.localScale.magnitude);
			var range = Mathf.Max(0.01f, m_closenessRange * transform.localScale.magnitude);
			distanceFromCamera -= min;
			if (distanceFromCamera > range)
			{
				SetDesiredDoorAngle(0);
			}
			else
			{
				distanceFromCamera = 1f - Mathf.Clamp01(distanceFromCamera / range);
				var angle = Mathf.Lerp(0, m_openAngle, distanceFromCamera);
				SetDesiredDoorAngle(angle);
			}
		}

		HandleWiggling();
	}

	protected virtual void LateUpdate()
	{
		// A frame-rate dependent exponential ease. The animator's Open parameter is the angle as a
		// 0 to 1 fraction of m_openAngle.
		m_currentDoorAngle = Mathf.Lerp(m_currentDoorAngle, m_desiredDoorAngle, Time.deltaTime * m_doorMovementSpeed);
		m_animator.SetFloat("Open", Mathf.Clamp01(m_currentDoorAngle / m_openAngle));
	}

	#region dungeon adventure
	public bool CanBeUnlocked()
	{
		// One key at a time; a house that holds a key is skipped by Key.CanUnlockHouse.
		return m_key == null;
	}

	public void TakeKey(Key key)
	{
		// The key is made kinematic and parented to m_keyHoldPos at unit size, so it rides with
		// the house. Entry 0 of the context menu then serves as the adventure button.
		m_key = key;
		m_key.m_rigidbody.isKinematic = true;
		m_key.transform.position = m_keyHoldPos.position;
		m_key.transform.rotation = m_keyHoldPos.rotation;
		m_key.transform.SetParent(m_keyHoldPos);
		Utils.SetSize(m_key.gameObject, Vector3.one);
		if (m_unlockVFX != null)
		{
			Instantiate(m_unlockVFX, m_keyHoldPos.position, m_keyHoldPos.rotation);
		}

		m_animator.SetBool("Dungeon", true);
		SetAdventureButtonEnabled(true);
		if (m_dungeonOpenAudioEventData != null)
		{
			AudioManager.Instance.Play(m_dungeonOpenAudioEventData, gameObject);
		}
		StopGetAttentionAnimation();
		UpdateSparkleState();
	}

	public override bool CanModifySize(float deltaScale)
	{
		if (m_isDoingAdventure)
		{
			return false;
		}

		return base.CanModifySize(deltaScale);
	}

	public void RemoveKey()
	{
		// Called from Key.LockHouse. It closes the dungeon animation and disables the adventure
		// button.
		m_key = null;
		m_animator.SetBool("Dungeon", false);
		SetAdventureButtonEnabled(false);
		if (m_dungeonCloseAudioEventData != null)
		{
			AudioManager.Instance.Play(m_dungeonCloseAudioEventData, gameObject);
		}
		HideSparkles();
	}

	protected void SetAdventureButtonEnabled(bool enabled)
	{
		m_contextMenuEntries[0].m_enabled = enabled;
	}

	#region timings
	[Tooltip("Time in seconds it should take to play the house opening animation")]
	public float m_dungeonOpenTime = 3f;
	[Tooltip("Time in seconds it should take to play the house closing animation")]
	public float m_dungeonCloseTime = 3f;
	[Tooltip("Time in seconds to wait before person should equip his rpg gear at the start of the dungeon scenario")]
	public float m_dungeonEquipDelay = 2f;
	[Tooltip("Time in seconds to wait before moving the person into the dungeon")]
	public float m_dungeonStartDelay = 2f;
	[Tooltip("Time in seconds person should spend in the dungeon")]
	public float m_dungeoningTime = 15f;
	[Tooltip("Time in seconds it should take for person to leave the dungeon")]
	public float m_dungeonExitTime = 3.5f;
	[Tooltip("Time in seconds to delay the completion of the dungeon scenario and spawn the object bubble")]
	public float m_dungeonCompletionDelay = 2f;

	#endregion

	public void StartAdventure()
	{
		// With no free person, a hint bubble is shown and WorldObjectNeeded is raised.
		var person = BasePerson.GetAvailablePerson();
		if (person != null)
		{
			StartAdventure(person);
		}
		else
		{
			UIManager.Instance.ShowHintBubble(m_personHintTexture, transform, Vector3.up * 0.1f, 0, 3);
			GameplayEventManager.Dispatch(GameplayEventId.WorldObjectNeeded, m_personHintObjectMenuEntryData);
		}
	}

	public void StartAdventure(BasePerson person)
	{
		StartCoroutine(DoDungeonAdventure(person));
	}

	/// <summary>
	/// Needs m_key to be set, since it is dereferenced at once. With default timings the ride lasts
	/// about 25 seconds, plus the time taken to remove attachments. The adventurer id is written to
	/// the key's meta data, so that after loading a mid-ride save Key.OnLoadComplete can restart
	/// the ride. m_canBeDeleted is saved and restored around the ride.
	/// </summary>
	protected IEnumerator DoDungeonAdventure(BasePerson person)
	{
		m_isDoingAdventure = true;
		SetAdventureButtonEnabled(false);
		var originalCanBeDeleted = m_canBeDeleted;
		Utils.SetCollidersEnabled(m_key.gameObject, false);
		m_key.m_canBeManipulated = false;
		m_key.m_metaData.m_adventurerId = person.Id;
		m_canBeDeleted = false;
		// Unparents the house if it is carried under the person, so pinning the person does not
		// move the house.
		if (transform.root == person.transform)
		{
			transform.SetParent(null);
		}

		m_adventurer = person;
		var originalAdventurerSize = m_adventurer.transform.lossyScale;
		m_adventurer.EnterExternalControlMode();
		m_adventurer.TeleportTo(m_dungeonStart.position);
		m_adventurer.transform.rotation = m_dungeonStart.rotation;
		yield return new WaitForSeconds(0.5f);

		// Waits for attachments to come off before the person's colliders are disabled and it is
		// parented to the house.
		yield return StartCoroutine(m_adventurer.TakeOffAllAttachedObjects());
		Utils.SetCollidersEnabled(m_adventurer.gameObject, false);
		m_adventurer.transform.SetParent(transform);
		Utils.SetSize(m_adventurer.gameObject, Vector3.one);

		yield return new WaitForSeconds(m_dungeonEquipDelay);

		m_adventurer.EquipRPGGear();

		yield return new WaitForSeconds(m_dungeonStartDelay);

		m_adventurer.StartSearching();
		m_animator.SetBool("PersonDungeon", true);

		yield return new WaitForEndOfFrame();

		// After the PersonDungeon flag is set and a frame passes, the person is attached at the
		// origin of m_personJoint, so it follows the animated joint.
		m_adventurer.transform.SetParent(m_personJoint);
		m_adventurer.transform.localPosition = Vector3.zero;

		yield return new WaitForSeconds(m_dungeoningTime);

		m_adventurer.StopSearching();
		m_animator.SetBool("PersonDungeon", false);

		yield return new WaitForSeconds(m_dungeonExitTime);
		m_adventurer.UnequipRPGGear();
		m_adventurer.transform.SetParent(m_pinnedObjectAttachPos);

		yield return new WaitForSeconds(m_dungeonCompletionDelay);
		if (!Game.Instance.IsSandboxMode)
		{
			SpawnRandomObjectBubble();
		}
		m_adventurer.ExitExternalControlMode();
		m_adventurer.transform.SetParent(null);
		Utils.SetCollidersEnabled(m_adventurer.gameObject, true);
		Utils.SetSize(m_adventurer.gameObject, originalAdventurerSize);
		// Velocity is cleared so that no motion carries over once the person leaves external
		// control.
		m_adventurer.m_rigidbody.velocity = Vector3.zero;
		m_adventurer.DoGreet();
		Utils.SetCollidersEnabled(m_key.gameObject, true);
		m_key.m_canBeManipulated = true;
		m_key.m_metaData.m_adventurerId = 0;
		m_canBeDeleted = originalCanBeDeleted;
		m_isDoingAdventure = false;
		m_adventurer = null;
		// Ejecting the key unbinds it and disables the button, so each ride needs the key placed
		// again.
		DetachKey();
	}
	#endregion

	#region animation handling
	private void HandleWiggling()
	{
		// No wiggle without an occupant or while the door is within 1 degree of fully open.
		if (m_occupyingObject == null || m_currentDoorAngle > m_openAngle - 1f)
		{
			return;
		}

		m_wiggleTimer -= Time.deltaTime;
		if (m_wiggleTimer <= 0)
		{
			// The timer is re-rolled between the min and max wiggle interval each time a wiggle
			// starts.
			m_wiggleTimer = UnityEngine.Random.Range(m_minTimeBetweenWiggles, m_maxTimeBetweenWiggles);
			m_animator.SetBool("Wiggle", true);
			if (m_wiggleAudioEventData != null)
			{
				AudioManager.Instance.Play(m_wiggleAudioEventData, gameObject);
			}
		}
	}

	public void SetDesiredDoorAngle(float angle)
	{
		m_desiredDoorAngle = angle;
	}

	[Tooltip("Angle at which the house's large door is fully open")]
	public float m_openAngle = 125;
	[Tooltip("Distance from the player where the house's large door is fully open")]
	public float m_minCloseness = 0.21f;
	[Tooltip("Distance from the player where the house's large door is fully closed")]
	public float m_closenessRange = 0.5f;
	[Tooltip("Distance from the closeness range where the small door opens")]
	public float m_smallDoorRange = 0.1f;
	[Tooltip("Scaler that affects how fast the house's doors open")]
	public float m_doorMovementSpeed = 2;
	[Tooltip("Min number of seconds to wait before wiggling the house while person is inside")]
	public float m_minTimeBetweenWiggles = 2;
	[Tooltip("Max number of seconds to wait before wiggling the house while person is inside")]
	public float m_maxTimeBetweenWiggles = 3;
	#endregion
	#endregion

	#region person occupant
	public override void OnTap(Vector3 inputPos)
	{
		// With an occupant and no key, a tap goes to the occupant's InteractWith when the occupant
		// is a person and is otherwise ignored. All other taps use the base handler.
		if (m_occupyingObject != null && m_key == null)
		{
			var person = m_occupyingObject.GetComponent<BasePerson>();
			if (person != null)
			{
				person.InteractWith(this, inputPos);
			}
		}
		else
		{
			base.OnTap(inputPos);
		}
	}
	#endregion

	#region path data
	public virtual Transform[] GetPath()
	{
		return m_path;
	}

	public virtual bool CanPath(GameObject pathFollower)
	{
		// Blocked while a key is held. Otherwise the house is open to anyone when empty, and only
		// to its occupant when occupied.
		return m_key == null && (m_occupyingObject == null || m_occupyingObject == pathFollower);
	}

	public virtual bool CanBreakAway()
	{
		return false;
	}

	public virtual void OnPathStart(GameObject pathFollower)
	{
		// The current occupant starting the path is leaving, so the exit sound plays; any other
		// follower is entering.
		if (m_occupyingObject == pathFollower)
		{
			if (m_personExitAudioEventData != null)
			{
				AudioManager.Instance.Play(m_personExitAudioEventData, gameObject);
			}
		}
		else if (m_personEnterAudioEventData != null)
		{
			AudioManager.Instance.Play(m_personEnterAudioEventData, gameObject);
		}
		SetOccupyingObject(pathFollower);
		m_objectIsPathing = true;
	}

	public virtual void SetOccupyingObject(GameObject obj)
	{
		m_occupyingObject = obj;
		// Reparents and resets to unit size only when the object is not already a child of the
		// house. A null object leaves m_occupyingWorldObject as it was.
		if (m_occupyingObject != null)
		{
			m_occupyingWorldObject = m_occupyingObject.GetComponent<BaseWorldObject>();
			if (m_occupyingObject.transform.parent != transform)
			{
				m_occupyingObject.transform.SetParent(transform);
				Utils.SetSize(m_occupyingObject, Vector3.one);
			}
		}
	}

	public virtual void OnPathCompleted(GameObject pathFollower)
	{
		m_objectIsPathing = false;
		// Parks the stored occupant, not the passed follower, on m_personJoint at ten times unit
		// size, then starts the first wiggle countdown.
		m_occupyingObject.transform.SetParent(m_personJoint);
		m_occupyingObject.transform.position = m_personJoint.position;
		Utils.SetSize(m_occupyingObject, Vector3.one * 10);
		m_wiggleTimer = UnityEngine.Random.Range(m_minTimeBetweenWiggles, m_maxTimeBetweenWiggles);
	}

	public virtual void OnLeavePath(GameObject pathFollower)
	{
		if (m_occupyingObject != null)
		{
			// Clears all occupant state and stops the wiggle, which frees the house for CanPath.
			m_occupyingObject.transform.SetParent(null);
		}

		m_animator.SetBool("Wiggle", false);
		m_occupyingObject = null;
		m_occupyingWorldObject = null;
		m_objectIsPathing = false;
	}
	#endregion
}
