using UnityEngine;
using System.Collections;

/// <summary>
/// A sandbox that grows in three resource stages into a pyramid. When complete it summons UFOs and
/// then runs a treasure hunt with a person, which yields an object bubble.
/// </summary>
public class Pyramid : ObjectBubbleSpawner, IGameplayResourceReceiver, IPathable
{
	public enum PyramidGrowthState 
	{
		Sandbox,
		/// <summary>
		/// ReceiveResource advances this by +1 per met growth data. With three growth datas, the
		/// fourth state must be Complete.
		/// </summary>
		OneThirdGrown,
		TwoThirdGrown,
		Complete
	}

	public enum PyramidAdventureState
	{
		Idle,
		TreasureHunt,
		TreasureHuntComplete
	}

	[System.Serializable]
	public class PyramidMetaData
	{
		public PyramidAdventureState 											m_adventureState;
		/// <summary>
		/// Saved only while a hunt is in progress. See GenerateMetaData.
		/// </summary>
		public int 																m_treasureHunterId;
	}

	[Tooltip("Current state the pyramid is in")]
	public PyramidGrowthState													m_currentGrowthState;
	[Tooltip("Set of growth datas needed to change a sandbox into a pyramid")]
	public GameplayResourceGrowthData[]											m_growthDatas;
	[Tooltip("Prefabs used to spawn UFOs during the pyramid UFO scenario")]
	public GameObject[]															m_ufoPrefabs;
	[Tooltip("Audio event to play when summoning UFOs")]
	public AudioEventData														m_ufoSummoningAudioEventData;
	[Tooltip("Audio event to play when pyramid starts to float")]
	public AudioEventData														m_floatStartAudioEventData;
	[Tooltip("Audio event to play when pyramid stops floating")]
	public AudioEventData														m_floatStopAudioEVentData;

	protected bool																m_isFloating;

	[Tooltip("X and Y offset to use when spawning UFOs")]
	public Vector2																m_ufoSpawnOffset = new Vector2(15.0f, 3.0f);
	[Tooltip("Transform used to position person at the start of the adventure scenario")]
	public Transform															m_adventureStart;
	[Tooltip("Lossy scale size required to start the adventure scenario")]
	public float 																m_desiredSizeForAdenture = 5.0f;
	[Tooltip("Time in seconds to wait before person enters the pyramid at the start of the adventure scenario")]
	public float																m_treasureHuntStartDelayTime = 2.0f;
	[Tooltip("Time in seconds that person stays inside of the pyramid during the adventure scenario")]
	public float																m_treasureHuntTime = 15.0f;
	[Tooltip("Time in seconds to wait for person to leave the pyramid before teleporting him to the end")]
	public float																m_maxLeaveTime = 10.0f;
	[Tooltip("Time in seconds to wait before ending the pyramid scenario and spawning the object bubble")]
	public float																m_treasureHuntCompleteDelayTime = 2.0f;
	[Tooltip("Set of transform points for person to follow as he moves in and out of the pyramid")]
	public Transform[]				    										m_entrancePath;
	[Tooltip("Transform used to position the hint bubble for the pyramid")]
	public Transform															m_hintPos;
	[Tooltip("Texture to show to indicate the player needs to scale this object up before starting the adventure scenario")]
	public Texture																m_growHintTexture;
	[Tooltip("Texture to show to indicate that there are still UFOs to interact with befor starting the adventure scenario")]
	public Texture																m_ufoHintTexture;
	[Tooltip("Texture to show when person is now available for starting the adventure scenario")]
	public Texture																m_personHintTexture;
	[Tooltip("Data used to scroll to person in the player's object menu")]
	public ObjectMenuEntryData													m_personHintObjectMenuEntryData;
	[Tooltip("Additional meta data used to store pyramid's state for saving and loading")]
	public PyramidMetaData														m_metaData = new PyramidMetaData();

	protected override void Awake()
	{
		base.Awake();

		// Init all growth data so they can be grown
		for (int i = 0, count = m_growthDatas.Length; i < count; i++) 
		{
			m_growthDatas[i].Init(this);
		}

		// If the pyramid is already grown, the person collect button can be accessed immediately
		if (m_currentGrowthState == PyramidGrowthState.Complete) 
		{
			// Context menu entry 3 is the treasure hunt button. Entries 0 to 2 match m_growthDatas
			// by index.
			SetTreasureHuntButtonEnabled(true);
		}
	}

	protected override void OnDestroy()
	{
		// Cleanup resource growth data
		for (int i = 0, count = m_growthDatas.Length; i < count; i++) 
		{
			m_growthDatas[i].Shutdown();
		}

		base.OnDestroy();
	}

	public void StartTreasureHunt()
	{
		// Check for whether or not player has exhausted attempts to find a person to start the scenario. 
		// Indicators include the pyramid being too small, the UFOs not being collected, no person is available,
		// and finally checking that no scenario is already in progress.
		if (transform.lossyScale.x < m_desiredSizeForAdenture - 0.1f) 
		{
			UIManager.Instance.ShowHintBubble(m_growHintTexture, this.transform, m_hintPos.localPosition, 0.0f, 3.0f);
			return;
		}

		if (m_isFloating) 
		{
			UIManager.Instance.ShowHintBubble(m_ufoHintTexture, this.transform, m_hintPos.localPosition, 0.0f, 3.0f);
			return;
		}

		BasePerson availablePerson = BasePerson.GetAvailablePerson();
		if (availablePerson != null) 
		{
			StartCoroutine(HandleTreasureHunt(availablePerson));
		}
		else 
		{
			UIManager.Instance.ShowHintBubble(m_personHintTexture, this.transform, m_hintPos.localPosition, 0.0f, 3.0f);
			GameplayEventManager.Dispatch(GameplayEventId.WorldObjectNeeded, m_personHintObjectMenuEntryData);
		}

	}

	protected IEnumerator HandleTreasureHunt(BasePerson treasureHunter)
	{
		// Disable person button temporarily until scenario ends
		SetTreasureHuntButtonEnabled(false);

		// Adjust meta data for saving and loading later
		m_metaData.m_adventureState = PyramidAdventureState.TreasureHunt;
		m_metaData.m_treasureHunterId = treasureHunter.Id;

		// Deletion stays blocked for the whole hunt. CanPath also depends on this flag.
		m_canBeDeleted = false;

		// The hunter is parented under the pyramid below, so the pyramid must not stay a
		// descendant of the hunter.
		if (this.transform.root == treasureHunter.transform)
			this.transform.SetParent(null);

		// Store original size since we need to adjust the size temporarily
		Vector3 originalTreasureHunterSize = treasureHunter.transform.lossyScale;

		treasureHunter.EnterExternalControlMode();
		treasureHunter.TeleportTo(m_adventureStart.position);
		treasureHunter.transform.rotation = m_adventureStart.rotation;

		yield return new WaitForSeconds(0.5f);

		yield return StartCoroutine(treasureHunter.TakeOffAllAttachedObjects());

		// Normalize person size with pyramid so he's not obscured by the pyramid geometry
		Utils.SetCollidersEnabled(treasureHunter.gameObject, false);
		treasureHunter.transform.SetParent(this.transform);
		// Sized inversely to the adventure scale, e.g. 1/5 = 0.2 when m_desiredSizeForAdenture is
		// 5.
		Utils.SetSize(treasureHunter.gameObject, Vector3.one / m_desiredSizeForAdenture);

		// wait a bit then move him into the pyramid. Changing parents and when adjusting size he shifts a bit in y so this will
		// give things a bit of time to settle before he starts following the path.
		treasureHunter.EquipMiningGear();
		yield return new WaitForSeconds(m_treasureHuntStartDelayTime);

		treasureHunter.InteractWithPathable(this);
		treasureHunter.transform.position = m_adventureStart.position;

		// Pause until person gets to the end and check if he's enountered the lava at the bottom of the pyramid (which causes ragdoll)
		while (treasureHunter.CurrentMovementMode != BaseGroundActor.MovementMode.PathCompleted) 
		{
			// Dropping more than 0.1 below the pyramid's local origin counts as falling out. The
			// hunter is frozen and reset to the start.
			if (this.transform.InverseTransformPoint(treasureHunter.transform.position).y < -0.1f) 
			{
				treasureHunter.m_rigidbody.isKinematic = true;
				treasureHunter.transform.position = m_adventureStart.position;
				treasureHunter.transform.rotation = m_adventureStart.rotation;
			}
			yield return new WaitForEndOfFrame();
		}

		// person is now inside of the pyramid so it can start mining
		m_animator.SetBool("Rummage", true);
		treasureHunter.StartMining();

		// Wait a bit for melability
		yield return new WaitForSeconds(m_treasureHuntTime);

		m_animator.SetBool("Rummage", false);
		treasureHunter.StopMining();

		treasureHunter.InteractWith(m_adventureStart.position);
		// Caps the wait for the exit. After m_maxLeaveTime seconds the hunter is teleported to the
		// start and stopped.
		float leaveTimer = 0.0f;

		// Wait for person to leave the pyramid
		while (treasureHunter.CurrentMovementMode != BaseGroundActor.MovementMode.None) 
		{
			if (this.transform.InverseTransformPoint(treasureHunter.transform.position).y < -0.1f) 
			{
				treasureHunter.m_rigidbody.isKinematic = true;
				treasureHunter.transform.position = m_adventureStart.position;
				treasureHunter.transform.rotation = m_adventureStart.rotation;
			}
			yield return new WaitForEndOfFrame();

			leaveTimer += Time.deltaTime;
			if (leaveTimer >= m_maxLeaveTime) 
			{
				treasureHunter.TeleportTo(m_adventureStart.position);
				treasureHunter.Stop();
				break;
			}
		}
		treasureHunter.UnequipMiningGear();
		

		// wait a bit to spawn the object bubble and reset the person's size
		yield return new WaitForSeconds(m_treasureHuntCompleteDelayTime);

		// All done - release person once again
		treasureHunter.ExitExternalControlMode();

		// The hunt setup is undone here: unparent, re-enable colliders, restore scale and clear
		// leftover velocity.
		treasureHunter.transform.SetParent(null);
		Utils.SetCollidersEnabled(treasureHunter.gameObject, true);
		Utils.SetSize(treasureHunter.gameObject, originalTreasureHunterSize);
		treasureHunter.m_rigidbody.velocity = Vector3.zero;
		treasureHunter.DoGreet();

		ObjectBubble bubble = null;
		// From here GenerateMetaData no longer saves the hunt.
		m_metaData.m_adventureState = PyramidAdventureState.TreasureHuntComplete;

		// Sandbox mode just skips the object bubble spawning and just shrinks the pyramid back down
		if (Game.Instance.IsSandboxMode) 
		{
			ModifySize(-1.0f);
		}
		else 
		{
			// spawning requires that the object spawn position is halfway up the pyramid
			m_objectSpawnPos.localScale = Vector3.one * 1.0f / this.transform.localScale.x;
			m_objectSpawnPos.localPosition = new Vector3(m_objectSpawnPos.localPosition.x, m_hintPos.localPosition.y, m_objectSpawnPos.localPosition.z);

			bubble = SpawnRandomObjectBubble();
		}

		// The pyramid shrinks when the object bubble is collected
		while (transform.lossyScale.x >= m_desiredSizeForAdenture || (bubble != null && !bubble.Collected)) 
		{
			yield return new WaitForEndOfFrame();
		}
		m_metaData.m_adventureState = PyramidAdventureState.Idle;
		m_metaData.m_treasureHunterId = 0;
		m_canBeDeleted = true;

		SetTreasureHuntButtonEnabled(true);
	}

	// Pyramid shrinks when object bubble is collected since it had grown to a desired treasure hunting size
	public override void OnObjectBubbleCollectAnimationCompleted(ObjectBubble bubble)
	{
		base.OnObjectBubbleCollectAnimationCompleted(bubble);

		ModifySize(-1.0f);
	}

	private void FixedUpdate() 
	{
		// The pyramid can attract resources for all growth datas.
		for (int i = 0, count = m_growthDatas.Length; i < count; i++) 
		{
			m_growthDatas[i].UpdateAttractResources();
		}
	}

	public void ReceiveResource(GameplayResourceType type, int amount)
	{
		// For each growth data, check for one that matches the resource type
		for (int i = 0, count = m_growthDatas.Length; i < count; i++) 
		{
			if (m_growthDatas[i].IncrementResource(type, amount)) 
			{
				// Once the resource need for the growth data has been met, disable the it's attractor
				m_contextMenuEntries[i].m_enabled = false;

				// This relies on enum order and on each growth data completing only once.
				m_currentGrowthState = (PyramidGrowthState)((int)m_currentGrowthState + 1);

				// Show different animation for last grow which includes UFOs entering the area
				if (m_currentGrowthState == PyramidGrowthState.Complete)
				{
					// Only the final stage waits for the animation and then runs
					// OnPyramidComplete.
					TriggerAnimation("Grow", "Pyramid_Idle", OnPyramidComplete);
				}
				else
				{
					TriggerAnimation("Grow");
				}
			}
		}
	}

	private void OnPyramidComplete()
	{
		m_objectMenuEntryData.m_useRefundData = true;

		// Sandbox mode skips summoning of UFOs
		if (!Game.Instance.IsSandboxMode) 
		{
			// Group of UFOs appear for the pyramid UFO scenario
			int numUFOs = m_ufoPrefabs.Length;
			// UFOs are spread evenly at m_ufoSpawnOffset.x out and m_ufoSpawnOffset.y up. With 4
			// prefabs they sit 90° apart, and with none the loop doesn't run.
			float radStep = Mathf.PI * 2.0f / numUFOs;
			for (int i = 0; i < numUFOs; i++) 
			{
				float rad = radStep * i;
				Vector3 pos = transform.right * Mathf.Cos(rad) + transform.forward * Mathf.Sin(rad);
				pos.Normalize();
				pos *= m_ufoSpawnOffset.x;
				pos += transform.up * m_ufoSpawnOffset.y;

				GameObject ufo = PrefabManager.Instance.SpawnPrefab(m_ufoPrefabs[i % m_ufoPrefabs.Length], transform.position + pos, i == 0); //only record one UFO cause it will spawn the rest if it exists
				UFO ufoComponent = ufo.GetComponent<UFO>();
				if(ufoComponent != null)
				{
					ufoComponent.OnPlaced();
					ufoComponent.StartPyramidScenario(i, this);
				}
			}

			if (m_ufoSummoningAudioEventData != null) 
			{
				AudioManager.Instance.Play(m_ufoSummoningAudioEventData);
			}
		}

		SetTreasureHuntButtonEnabled(true);

		GameplayEventManager.Dispatch(GameplayEventId.WorldObjectCompleted, this);
	}

	protected void SetTreasureHuntButtonEnabled(bool enabled)
	{
		m_contextMenuEntries[3].m_enabled = enabled;

		if (enabled) 
		{
			UpdateSparkleState();
		}
	}

	// Certain states prevent the pyramid from being resized
	public override bool CanModifySize(float deltaScale)
	{
		// No resizing during a hunt or while a bubble exists.
		if (m_metaData.m_adventureState == PyramidAdventureState.TreasureHunt || m_spawnedObjectBubble != null) 
		{
			return false;
		}

		// Only the direction of deltaScale matters to ModifySize. For example, at scale 1 with a
		// desired size of 5, +0.5 passes here and ModifySize then jumps straight to 5.
		if(deltaScale > 0.0f)
		{
			return transform.lossyScale.x + deltaScale < m_desiredSizeForAdenture;
		}

		return transform.lossyScale.x + deltaScale > 1.0f;
	}

	public override void ModifySize(float deltaScale)
	{
		// the pyramid can only be set to two scale values
		if(deltaScale > 0.0f)
		{
			Utils.SetSize(gameObject, Vector3.one * m_desiredSizeForAdenture);
		}
		else if(deltaScale < 0.0f)
		{
			Utils.SetSize(gameObject, Vector3.one);
		}
	}

	public void SetFloating(bool isFloating)
	{
		// Repeated calls with the same value don't replay the animation or audio.
		if (isFloating == m_isFloating) return;

		m_isFloating = isFloating;
		m_animator.SetBool("Float", m_isFloating);

		if (m_isFloating) 
		{
			if (m_floatStartAudioEventData != null) 
			{
				AudioManager.Instance.Play(m_floatStartAudioEventData, this.gameObject);
			}
		}
		else if (m_floatStopAudioEVentData != null) 
		{
			AudioManager.Instance.Play(m_floatStopAudioEVentData, this.gameObject);
		}

		// check so that we don't just try to force enable if the tribe is floating already
		if(m_metaData.m_adventureState != PyramidAdventureState.TreasureHunt)
		{
			m_canBeDeleted = !m_isFloating;
		}
	}

	public void ToggleWater()
	{
		// Indices 0, 1 and 2 tie water, sunlight and moonlight to the order of m_growthDatas.
		m_growthDatas[0].ToggleAttractResource();
	}

	public void ToggleSunlight()
	{
		m_growthDatas[1].ToggleAttractResource();
	}

	public void ToggleMoonLight()
	{
		m_growthDatas[2].ToggleAttractResource();
	}

	public override string GenerateMetaData()
	{
		// save the adventure state while the treasure hunter is still on the way to the pyramid or digging around
		if(m_metaData.m_adventureState == PyramidAdventureState.TreasureHunt)
		{
			return JsonUtility.ToJson(m_metaData);
		}

		return base.GenerateMetaData();
	}

	public override void LoadMetaData(string metaDataString)
	{
		// A null or empty string keeps the current metadata.
		if (string.IsNullOrEmpty(metaDataString))
			return;
		m_metaData = JsonUtility.FromJson<PyramidMetaData>(metaDataString);
	}

	public override void OnLoadComplete()
	{
		base.OnLoadComplete();

		BaseWorldObject obj;
		// Resumes only if the saved hunter still exists and is a BasePerson. Otherwise the loaded
		// state is left as it is.
		if(m_metaData.m_adventureState == PyramidAdventureState.TreasureHunt && BaseWorldObject.FindWithId(m_metaData.m_treasureHunterId, out obj) && obj is BasePerson)
		{
			StartCoroutine(HandleTreasureHunt(obj as BasePerson));
		}
	}

	#region IPathable implementation

	public Transform[] GetPath ()
	{
		return m_entrancePath;
	}

	public bool CanPath (GameObject pathFollower)
	{
		// True whenever deletion is blocked, which covers the hunt and floating.
		return !m_canBeDeleted;
	}

	public void OnPathStart (GameObject pathFollower)
	{
		pathFollower.transform.parent = transform;
	}

	public void OnPathCompleted (GameObject pathFollower)
	{
	}

	public bool CanBreakAway ()
	{
		return false;
	}

	public void OnLeavePath (GameObject pathFollower)
	{
		pathFollower.transform.parent = null;
	}

	#endregion
}
