/*
 * Runs a wandering character that blinks, greets, poops spawned objects, plays gear animations,
 * shows text bubbles, circles objects it takes interest in and carries objects on its head.
 * Gameplay events registered in Awake feed HandleInterestDetection and SetInterest, which hand the
 * target to circling. OnCirclingStart then shows the interest bubble, and CircleAroundObject drops
 * the interest after m_interestTime. Update holds back base movement while m_movementDelayTimer is
 * positive, a timer set by greeting, eating, carrying and scenario bubbles.
 * OnPickNewWanderDirection picks pickup, put-down or reticle goals that WanderAround walks to and
 * hands to coroutines, and PersonMetaData is saved as JSON and rebound in OnLoadComplete.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BasePerson : BaseGroundActor
{
    /// <summary>
    /// Inspector-authored description of one scripted text bubble; ShowScenarioTextBubble(data)
    /// unpacks every field into the long overload, and the PersonShowScenarioTextBubble event
    /// delivers instances of it.
    /// </summary>
    [System.Serializable]
    public class PersonScenarioTextBubbleData
    {
        [Tooltip("Texture to show on the front of the text bubble")]
        public Texture m_frontTexture;
        [Tooltip("Localization term to use for the front subtitle")]
        public string m_localizationTerm;
        [Tooltip("Texture to show on the back of the text bubble")]
        public Texture m_backTexture;
        [Tooltip("Localization term to use for the back subtitle")]
        public string m_backLocalizationTerm;
        [Tooltip("Number of seconds to display the text bubble")]
        public float m_displayTime = 3f;
        [Tooltip("Whether or not to play the greeting animation when the text bubble appears")]
        public bool m_doGreet = true;
        /// <summary>
        /// This value overwrites the greet's own delay, because the long ShowScenarioTextBubble
        /// overload greets first and sets the timer afterwards, so m_doGreet true with 0 here gives
        /// no pause at all.
        /// </summary>
        [Tooltip("Number of seconds to delay person's movement")]
        public float m_movementDelayTime = 3f;
        /// <summary>
        /// Only consulted when m_backTexture is set; without a back texture the bubble is shown for
        /// m_displayTime with 0 passed as the flip argument.
        /// </summary>
        [Tooltip("Flip the text bubble at the end of the display time instead of hiding it")]
        public bool m_useDisplayTimeAsFlipTime;
        /// <summary>
        /// Resolved to the main camera's transform at show time and used as the look target only
        /// while the movement delay counts down, so it has an effect only with a nonzero
        /// m_movementDelayTime.
        /// </summary>
        [Tooltip("Whether or not person should look at the player while the text bubble is displayed")]
        public bool m_lookAtPlayer;
        [Tooltip("Audio event to play when the text bubble is shown")]
        public AudioEventData m_audioEventData;
        [Tooltip("Audio event to play when the text bubble is flipped")]
        public AudioEventData m_flipAudioEventData;
        [Tooltip("Audio event to play when the text bubble is hidden")]
        public AudioEventData m_hideAudioEventData;
    }

    /// <summary>
    /// Serialized with JsonUtility by GenerateMetaData and LoadMetaData; the two ids use 0 for
    /// none, since EndInterest and ClearObjectOnHead write 0 and OnLoadComplete skips 0.
    /// </summary>
    [System.Serializable]
    public class PersonMetaData
    {
        [Tooltip("World object id of the object person should be interested in")]
        public int m_interestObjectId;
        [Tooltip("World object id of the object on person's head")]
        public int m_objectOnHeadId;
        [Tooltip("Position the object on person's head was picked up from")]
        public Vector3 m_objectOnHeadPickupPosition;
        [Tooltip("Rotation the object on person's head was picked up with")]
        public Quaternion m_objectOnHeadPickupRotation;
        /// <summary>
        /// Stays between 0 and m_poopPrefabs.Length - 1 while pooping: HandlePooping wraps it to 0
        /// after the last prefab, and ActivatePooping refuses to start when it is already at or
        /// past the end.
        /// </summary>
        [Tooltip("Index of the poop that should be spawned next")]
        public int m_poopIndex;
        [Tooltip("Whether or not person should be pooping")]
        public bool m_shouldPoop;
    }

    /// <summary>
    /// Blink intervals are drawn uniformly between this and m_maxTimeBetweenBlinks, so with the
    /// defaults each gap is between 0.5 and 3 seconds, and the first gap is drawn in Awake.
    /// </summary>
    [Tooltip("Min time in seconds between playing the blink animation")]
    public float m_minTimeBetweenBlinks = 0.5f;
    [Tooltip("Max time in seconds between playing the blink animation")]
    public float m_maxTimeBetweenBlinks = 3f;
    [Tooltip("Time in seconds that the greet animation lasts")]
    public float m_greetTime = 1.5f;
    [Tooltip("Time in seconds that the eat animation lasts")]
    public float m_eatTime = 1.5f;
    /// <summary>
    /// Counted only once circling has started, not from the moment the interest is set.
    /// </summary>
    [Tooltip("Time in seconds before person will lose interest in a world object")]
    public float m_interestTime = 10f;
    [Tooltip("Amount of force to apply to poop when it spawns")]
    public float m_poopForce = 50f;
    [Tooltip("Time in seconds between poop spawns")]
    public float m_timeBetweenPoops = 5f;
    /// <summary>
    /// Rolled in OnPickNewWanderDirection only outside sandbox mode and only while nothing is
    /// carried; m_putDownProbability is the matching roll while something is.
    /// </summary>
    [Tooltip("Probability that person will pick up a nearby world object and put it on his head when he decides his next wander direction")]
    [Range(0f, 1f)]
    public float m_pickupProbability = 0.33f;
    [Tooltip("Probability that person will put down an object on his head when he decides his next wander direction")]
    [Range(0f, 1f)]
    public float m_putDownProbability = 0.33f;
    /// <summary>
    /// Also the radius searched for surfaces to set the carried object down on.
    /// </summary>
    [Tooltip("Radius in unity units that person uses to detect nearby world objects to pick up")]
    public float m_pickupDetectionRange = 1f;
    [Tooltip("Time in seconds it should take to play the pick-up or put-down animation")]
    public float m_pickupAnimationTime = 0.5f;
    /// <summary>
    /// Rolled only when no pickup or put-down was committed in the same decision; with the defaults
    /// and something carried, the put-down roll fails about 0.67 of the time, so reticle wandering
    /// follows in about 0.67 × 0.5 ≈ 0.33 of decisions.
    /// </summary>
    [Tooltip("Probability that person will wander toward the player's recticle")]
    [Range(0f, 1f)]
    public float m_wanderToReticleProbability = 0.5f;
    [Tooltip("Set of particle system to enable when person is moving")]
    public ParticleSystem[] m_movementVFX;
    [Tooltip("Texture to use when displaying the proximity text bubble")]
    public Texture m_textBubbleHiTexture;
    [Tooltip("Translation term to use for the proximity text bubble")]
    public string m_hiTranslationTerm;
    [Tooltip("Generic texture to use when person expresses interest in another world object")]
    public Texture m_textBubbleWhatIsThisTexture;
    [Tooltip("Translation term for the 'what is this' texture")]
    public string m_whatIsThisTranslationTerm;
    /// <summary>
    /// Indexed with the same random index as m_randomQuestionsTranslationTerms, so both arrays need
    /// equal length and at least one entry whenever an object's interest data has no back texture.
    /// </summary>
    [Tooltip("Set of texture to display randomly on the back side of the interest text bubble")]
    public Texture[] m_textBubbleRandomQuestions;
    [Tooltip("Set of translation terms that correspond to the random questions textures")]
    public string[] m_randomQuestionsTranslationTerms;
    [Tooltip("Transform used to position poop when they spawn")]
    public Transform m_poopSpawnPos;
    /// <summary>
    /// Spawned in array order, one every m_timeBetweenPoops seconds; the array length also sets the
    /// starting Fatness value in ActivatePooping.
    /// </summary>
    [Tooltip("Prefabs for the order of poops to spawn")]
    public GameObject[] m_poopPrefabs;
    [Tooltip("Audio event to play when poop spawns")]
    public AudioEventData m_poopAudioEventData;
    [Tooltip("Audio event to play when the eat animation plays")]
    public AudioEventData m_eatAudioEventData;
    [Tooltip("Audio event to play when mining gear is equiped")]
    public AudioEventData m_miningGearEquipAudioEventData;
    [Tooltip("Audio event to play when mining gear is unequiped")]
    public AudioEventData m_miningGearUnequipAudioEventData;
    [Tooltip("Audio event to play when mining starts")]
    public AudioEventData m_miningStartAudioEventData;
    [Tooltip("Audio event to play when mining stops")]
    public AudioEventData m_miningStopAudioEventData;
    [Tooltip("Audio event to play when the pick hits during the mining animation")]
    public AudioEventData m_miningPickHitAudioEventData;
    [Tooltip("Audio event to play when the shovel hits during the mining animation")]
    public AudioEventData m_miningShovelHitAudioEventData;
    [Tooltip("Audio event to play when rpg gear is equiped")]
    public AudioEventData m_rpgGearEquipAudioEventData;
    [Tooltip("Audio event to play when rpg gear is unequiped")]
    public AudioEventData m_rpgGearUnequipAudioEventData;
    [Tooltip("Audio event to play when the search animation starts")]
    public AudioEventData m_searchingStartAudioEventData;
    [Tooltip("Audio event to play when the search animation end")]
    public AudioEventData m_searchingStopAudioEventData;
    [Tooltip("Animator controlling the fishing rod")]
    public Animator m_fishingRodAnimator;
    [Tooltip("Audio event to play when fishing animation starts")]
    public AudioEventData m_fishingStartAudioEventData;
    [Tooltip("Audio event to play when fishing animation ends")]
    public AudioEventData m_fishingCompleteAudioEventData;
    [Tooltip("Animtor controlling the scanning hat")]
    public Animator m_scanningGearAnimator;
    [Tooltip("Audio event to play when the scanning hat is equiped")]
    public AudioEventData m_scanningGearEquipAudioEventData;
    [Tooltip("Audio event to play when the scanning hat is unequiped")]
    public AudioEventData m_scanningGearUnequipAudioEventData;
    [Tooltip("Audio event to play when the scanning hat sends out a pulse")]
    public AudioEventData m_scannerPulseAudioEventData;
    [Tooltip("Audio event to play when the scanning hat ticks progress")]
    public AudioEventData m_scannerProgressTickAudioEventData;
    [Tooltip("Set of text bubble person will randomly display when a rocket text off")]
    public PersonScenarioTextBubbleData[] m_engineTakeOffTextBubbleDatas;
    [Tooltip("Set of text bubbles person will randomly display when he crashes")]
    public PersonScenarioTextBubbleData[] m_engineCrashTextBubbleDatas;
    [Tooltip("Set of text bubbles person will display in order before the final sequence")]
    public PersonScenarioTextBubbleData[] m_finalSequenceCountDownTextBubbleDatas;
    [Tooltip("Set of text bubbles person will display in order during the final sequence")]
    public PersonScenarioTextBubbleData m_finalSequencePreFlyAroundTextBubbleData;
    [Tooltip("Additional meta data used to store person's state for saving and loading")]
    public PersonMetaData m_metaData = new PersonMetaData();

    /// <summary>
    /// Counts down to the next blink and is refilled by adding a fresh interval.
    /// </summary>
    protected float m_blinkTimer;
    /// <summary>
    /// While positive, Update skips base.Update and only turns the person toward a look target, and
    /// HandleInterestDetection ignores new objects.
    /// </summary>
    [Tooltip("Timer used to delay person's movement handling")]
    public float m_movementDelayTimer;
    /// <summary>
    /// Look target used during the delay in preference to the interest target; Update clears it
    /// when the delay runs out.
    /// </summary>
    protected Transform m_movementDelayLookAtTarget;
    protected float m_interestTimer;
    protected BaseWorldObject m_interestTarget;
    /// <summary>
    /// Keeps ExpressInterest to once per SetInterest, even if circling starts again for the same
    /// target.
    /// </summary>
    protected bool m_interestExpressed;
    protected float m_poopTimer;
    /// <summary>
    /// Set by OnPickNewWanderDirection and cleared on every movement mode change; while true,
    /// WanderAround re-aims m_wanderDirection at the targeting indicator each frame.
    /// </summary>
    protected bool m_wanderTowardReticle;
    protected BaseWorldObject m_pickupTarget;
    /// <summary>
    /// Remembered so FindPickupTarget skips the object picked up most recently; m_lastPutDownTarget
    /// does the same for FindObjectToPutDownOn.
    /// </summary>
    protected BaseWorldObject m_lastPickupTarget;
    protected BaseWorldObject m_putDownTarget;
    protected BaseWorldObject m_lastPutDownTarget;
    protected BaseWorldObject m_objectOnHead;
    /// <summary>
    /// Where the carried object was lifted from; used as the drop point when no surface is found
    /// nearby, and restored from PersonMetaData on load.
    /// </summary>
    protected Vector3 m_originalPickupPosition = Vector3.zero;
    protected Quaternion m_originalPickupRotation = Quaternion.identity;

    public BaseWorldObject InterestTarget { get { return m_interestTarget; } }
    public BaseWorldObject ObjectOnHead { get { return m_objectOnHead; } }

    /// <summary>
    /// Returns the first person, in the order FindWorldObjectsOfType lists them, that has been
    /// placed and is not externally controlled, or null when none qualifies.
    /// </summary>
    public static BasePerson GetAvailablePerson()
    {
        List<BasePerson> people = BaseWorldObject.FindWorldObjectsOfType<BasePerson>();
        for (int i = 0, icount = people.Count; i < icount; i++)
        {
            BasePerson person = people[i];
            if (person.IsBeingExternallyControlled == false &&
                person.HasBeenPlaced)
            {
                return person;
            }
        }
        return null;
    }

    /// <summary>
    /// WorldObjectSpawned and WorldObjectCompleted reuse OnWorldObjectPlaced, so all three events
    /// can start interest. Every registration here has a matching Unregister in OnDestroy, and the
    /// two lists have to change together so no handler stays registered for a destroyed person.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        m_blinkTimer = Random.Range(m_minTimeBetweenBlinks, m_maxTimeBetweenBlinks);
        GameplayEventManager.Register(GameplayEventId.WorldObjectPickedup, OnWorldObjectPickedUp);
        GameplayEventManager.Register(GameplayEventId.WorldObjectPlaced, OnWorldObjectPlaced);
        GameplayEventManager.Register(GameplayEventId.WorldObjectSpawned, OnWorldObjectPlaced);
        GameplayEventManager.Register(GameplayEventId.WorldObjectCompleted, OnWorldObjectPlaced);
        GameplayEventManager.Register(GameplayEventId.WorldObjectCollected, OnObjectCollected);
        GameplayEventManager.Register(GameplayEventId.ObjectBubbleSpawned, OnObjectBubbleSpawned);
        GameplayEventManager.Register(GameplayEventId.ObjectBubbleSpawnerObjectBubbleCollected, OnObjectBubbleSpawnerObjectBubbleCollected);
        GameplayEventManager.Register(GameplayEventId.PersonShowScenarioTextBubble, OnShowScenarioTextBubble);
    }

    protected override void OnDestroy()
    {
        GameplayEventManager.Unregister(GameplayEventId.WorldObjectPickedup, OnWorldObjectPickedUp);
        GameplayEventManager.Unregister(GameplayEventId.WorldObjectPlaced, OnWorldObjectPlaced);
        GameplayEventManager.Unregister(GameplayEventId.WorldObjectSpawned, OnWorldObjectPlaced);
        GameplayEventManager.Unregister(GameplayEventId.WorldObjectCompleted, OnWorldObjectPlaced);
        GameplayEventManager.Unregister(GameplayEventId.WorldObjectCollected, OnObjectCollected);
        GameplayEventManager.Unregister(GameplayEventId.ObjectBubbleSpawned, OnObjectBubbleSpawned);
        GameplayEventManager.Unregister(GameplayEventId.ObjectBubbleSpawnerObjectBubbleCollected, OnObjectBubbleSpawnerObjectBubbleCollected);
        GameplayEventManager.Unregister(GameplayEventId.PersonShowScenarioTextBubble, OnShowScenarioTextBubble);
        base.OnDestroy();
    }

    /// <summary>
    /// Selecting the person drops any current interest, which also hides the interest bubble.
    /// </summary>
    public override void OnSelect()
    {
        base.OnSelect();

        EndInterest();
    }

    /// <summary>
    /// When the player lifts the carried object or the object being circled, the person forgets it;
    /// the two checks are independent, so an object holding both roles is cleared from both.
    /// </summary>
    protected void OnWorldObjectPickedUp(object obj)
    {
        if (obj as BaseWorldObject == m_objectOnHead)
        {
            ClearObjectOnHead();
        }
        if (obj as BaseWorldObject == m_interestTarget)
        {
            EndInterest();
        }
    }

    /// <summary>
    /// Ignored while the person is externally controlled, following or finishing a path, or has any
    /// parent transform. Only objects with menu entry data can draw interest, and
    /// HandleInterestDetection applies the remaining filters.
    /// </summary>
    protected void OnWorldObjectPlaced(object obj)
    {
        if (m_isBeingExternallyControlled ||
            m_currentMovementMode == MovementMode.Path ||
            m_currentMovementMode == MovementMode.PathCompleted ||
             transform.parent != null)
        {
            return;
        }
        BaseWorldObject worldObj = obj as BaseWorldObject;
        if (worldObj == null || worldObj.m_objectMenuEntryData == null)
        {
            return;
        }
        HandleInterestDetection(worldObj);
    }

    /// <summary>
    /// Does nothing when the index is already at or past the last prefab, which also covers an
    /// empty array. Fatness is set to the number of poops still to come; for example 3 prefabs and
    /// index 1 give Fatness 2, and each spawn lowers it by one, so it reaches 0 with the last poop.
    /// </summary>
    public void ActivatePooping()
    {
        if (m_metaData.m_poopIndex >= m_poopPrefabs.Length)
        {
            return;
        }
        m_metaData.m_shouldPoop = true;
        // Restarting the timer means the first poop comes a full m_timeBetweenPoops after
        // activation.
        m_poopTimer = 0f;
        m_animator.SetBool("Fat", true);
        m_animator.SetFloat("Fatness", m_poopPrefabs.Length - m_metaData.m_poopIndex);
    }

    /// <summary>
    /// Called from Update while m_shouldPoop is set, before the movement-delay return, so pooping
    /// continues during greets and carrying.
    /// </summary>
    protected void HandlePooping()
    {
        m_poopTimer += Time.deltaTime;
        if (m_poopTimer >= m_timeBetweenPoops)
        {
            m_poopTimer = 0;
            GameObject prefab = m_poopPrefabs[m_metaData.m_poopIndex];
            GameObject poopObj = PrefabManager.Instance.SpawnPrefab(prefab, m_poopSpawnPos.position, Random.rotation);
            if (m_poopAudioEventData != null)
            {
                AudioManager.Instance.Play(m_poopAudioEventData, gameObject);
            }
            Poop poop = poopObj.GetComponent<Poop>();
            poop.m_movementDelayTimer = 3f;
            poop.OnPlaced();
            // The launch direction points from this person's center toward the spawn point, tilted
            // by a quarter of the up vector, and is normalized before scaling, so the force
            // magnitude is always m_poopForce.
            poop.m_rigidbody.AddForce(((m_poopSpawnPos.position - transform.position) + (transform.up * 0.25f)).normalized * m_poopForce);
            poop.m_rigidbody.AddTorque(UnityEngine.Random.onUnitSphere * 1000f, ForceMode.VelocityChange);
            DecreaseFatness();
            m_metaData.m_poopIndex++;
            // After the last prefab the cycle ends and the index wraps to 0, so a later
            // ActivatePooping starts again from the first prefab with full Fatness.
            if (m_metaData.m_poopIndex >= m_poopPrefabs.Length)
            {
                m_metaData.m_shouldPoop = false;
                m_metaData.m_poopIndex = 0;
            }
        }
    }

    /// <summary>
    /// Overwrites any remaining movement delay instead of adding to it, so greeting during a longer
    /// delay shortens that delay to m_greetTime.
    /// </summary>
    public void DoGreet()
    {
        m_movementDelayTimer = m_greetTime;
        TriggerAnimation("Greet");
    }

    public void DoEat()
    {
        m_movementDelayTimer = m_eatTime;
        TriggerAnimation("Eat");
        if (m_eatAudioEventData != null)
        {
            AudioManager.Instance.Play(m_eatAudioEventData, gameObject);
        }
    }

    /// <summary>
    /// This and the following equip, mining, RPG, searching, fishing and scanning methods flip one
    /// animator bool through SetBooleanAnimation and play the matching audio event when one is
    /// assigned.
    /// </summary>
    public void EquipMiningGear()
    {
        SetBooleanAnimation("Adventure", true, m_miningGearEquipAudioEventData);
    }

    public void UnequipMiningGear()
    {
        SetBooleanAnimation("Adventure", false, m_miningGearUnequipAudioEventData);
    }

    public void StartMining()
    {
        SetBooleanAnimation("Mining", true, m_miningStartAudioEventData);
    }

    public void StopMining()
    {
        SetBooleanAnimation("Mining", false, m_miningStopAudioEventData);
    }

    public void PlayMiningPickHitAudioEventData()
    {
        if (m_miningPickHitAudioEventData)
        {
            AudioManager.Instance.Play(m_miningPickHitAudioEventData, gameObject);
        }
    }

    public void PlayMiningShovelHitAudioEventData()
    {
        if (m_miningShovelHitAudioEventData)
        {
            AudioManager.Instance.Play(m_miningShovelHitAudioEventData, gameObject);
        }
    }

    public void EquipRPGGear()
    {
        SetBooleanAnimation("RPG", true, m_rpgGearEquipAudioEventData);
    }

    public void UnequipRPGGear()
    {
        SetBooleanAnimation("RPG", false, m_rpgGearUnequipAudioEventData);
    }

    public void StartSearching()
    {
        SetBooleanAnimation("Searching", true, m_searchingStartAudioEventData);
    }

    public void StopSearching()
    {
        SetBooleanAnimation("Searching", false, m_searchingStopAudioEventData);
    }

    public void StartFishing()
    {
        SetBooleanAnimation("Fishing", true, m_fishingStartAudioEventData);
    }

    /// <summary>
    /// Besides clearing the Fishing bool, fires a catch trigger on both the person's animator and
    /// the rod animator, so m_fishingRodAnimator has to be assigned before this is called.
    /// </summary>
    public void StopFishing()
    {
        SetBooleanAnimation("Fishing", false, m_fishingCompleteAudioEventData);
        TriggerAnimation("FishingCatch");
        m_fishingRodAnimator.SetTrigger("Catch");
    }

    public void EquipScanningGear()
    {
        SetBooleanAnimation("Scan", true, m_scanningGearEquipAudioEventData);
    }

    public void UnequipScanningGear()
    {
        SetBooleanAnimation("Scan", false, m_scanningGearUnequipAudioEventData);
    }

    /// <summary>
    /// Takes percent as a 0 to 1 fraction and scales it to the hat animator's 0 to 100 range; for
    /// example 0.25 becomes 25.
    /// </summary>
    public void UpdateScanningProgress(float percent)
    {
        m_scanningGearAnimator.SetFloat("ScanPercentage", percent * 100f);
    }

    public void PlayScannerPulseAudioEventData()
    {
        if (m_scannerPulseAudioEventData != null)
        {
            AudioManager.Instance.Play(m_scannerPulseAudioEventData, gameObject);
        }
    }

    public void PlayScannerProgressTickAudioEventData()
    {
        if (m_scannerProgressTickAudioEventData != null)
        {
            AudioManager.Instance.Play(m_scannerProgressTickAudioEventData, gameObject);
        }
    }

    /// <summary>
    /// Sound is played only when an event is supplied, so callers can pass null for a silent state
    /// change.
    /// </summary>
    public void SetBooleanAnimation(string id, bool isOn, AudioEventData audioEventData = null)
    {
        m_animator.SetBool(id, isOn);
        if (audioEventData != null)
        {
            AudioManager.Instance.Play(audioEventData, gameObject);
        }
    }

    /// <summary>
    /// The animator's Fatness parameter itself is the stored count: it is read, raised by one and
    /// written back, and Fat is switched on.
    /// </summary>
    public void IncreaseFatness()
    {
        m_animator.SetBool("Fat", true);
        float fat = m_animator.GetFloat("Fatness");
        fat += 1f;
        m_animator.SetFloat("Fatness", fat);
    }

    /// <summary>
    /// Does nothing at 0 or below, and switches Fat off when the count reaches 0; for example 1
    /// becomes 0 and clears Fat.
    /// </summary>
    public void DecreaseFatness()
    {
        float fat = m_animator.GetFloat("Fatness");
        if (fat > 0)
        {
            fat -= 1f;
            m_animator.SetFloat("Fatness", fat);
            if (fat <= 0)
            {
                m_animator.SetBool("Fat", false);
            }
        }
    }

    /// <summary>
    /// Each spawned bubble becomes the interest at once, without the movement-delay and exclusion
    /// checks of HandleInterestDetection. If the bubble has a parent, circling is redirected to the
    /// nearest BaseWorldObject on that parent or above it, while m_interestTarget stays the bubble.
    /// </summary>
    protected void OnObjectBubbleSpawned(object obj)
    {
        ObjectBubble objectBubble = obj as ObjectBubble;
        if (objectBubble != null)
        {
            SetInterest(objectBubble);

            // these bubbles can be collected by embiggenering entities which can start a circling interest on the embiggenering entity
            if (objectBubble.transform.parent != null)
            {
                BaseWorldObject worldObj = objectBubble.transform.parent.GetComponentInParent<BaseWorldObject>();
                if (worldObj != null)
                {
                    CircleObject(worldObj);
                }
            }
        }
    }

    /// <summary>
    /// Goes through HandleInterestDetection, so the spawner is ignored during a movement delay or
    /// when it is already the interest target.
    /// </summary>
    public void OnObjectBubbleSpawnerObjectBubbleCollected(object obj)
    {
        ObjectBubbleSpawner objectBubbleSpawner = obj as ObjectBubbleSpawner;
        if (objectBubbleSpawner != null)
        {
            HandleInterestDetection(objectBubbleSpawner);
        }
    }

    /// <summary>
    /// Reads the PersonInterestData component from the registered gameplay prefab for the object's
    /// menu entry rather than from the instance, so every instance of that prefab shares the same
    /// data. Returns null when there is no menu entry, no registered prefab or no component.
    /// </summary>
    protected PersonInterestData GetPersonInterestData(BaseWorldObject worldObj)
    {
        if (worldObj == null || worldObj.m_objectMenuEntryData == null)
        {
            return null;
        }
        int gameplayPrefabId = worldObj.m_objectMenuEntryData.GetGameplayPrefabID();
        GameObject worldObjPrefab;
        if (PrefabManager.Instance.TryGetPrefab(gameplayPrefabId, out worldObjPrefab))
        {
            return worldObjPrefab.GetComponent<PersonInterestData>();
        }
        return null;
    }

    /// <summary>
    /// Filter in front of SetInterest, used by placement events, spawner collection and loading. It
    /// skips objects during a movement delay, the person itself, the current interest and the
    /// carried object. An object whose hierarchy root is this person's transform ends the current
    /// interest instead of starting a new one.
    /// </summary>
    public void HandleInterestDetection(BaseWorldObject worldObj)
    {
        if (m_movementDelayTimer > 0f || 
            worldObj == null ||
            worldObj.m_objectMenuEntryData == null ||
            worldObj == this ||
            worldObj == m_interestTarget ||
            worldObj == m_objectOnHead)
        {
            return;
        }
        // dont wanna get 'interested' in snowmen that are tiny
        SnowMan snowMan = worldObj as SnowMan;
        if (snowMan != null &&
            snowMan.m_currentGrowthState == SnowMan.GrowthState.SnowMound)
        {
            return;
        }
        // stop circling if the interest target is attached to this person
        if (worldObj.transform.root == transform)
        {
            EndInterest();
            return;
        }
        SetInterest(worldObj);
    }

    /// <summary>
    /// Any collected object, whatever it is, ends the current interest and makes the person greet,
    /// which also starts a movement delay of m_greetTime.
    /// </summary>
    protected void OnObjectCollected(object obj)
    {
        if (m_interestTarget != null)
        {
            EndInterest();
        }
        DoGreet();
    }

    /// <summary>
    /// The interest must not be null, since its Id is read for the metadata. The timer and the
    /// expressed flag are reset, so the new target gets a fresh bubble and the full m_interestTime.
    /// </summary>
    public void SetInterest(BaseWorldObject interest)
    {
        m_interestTarget = interest;
        m_metaData.m_interestObjectId = m_interestTarget.Id;
        m_interestExpressed = false;
        m_interestTimer = 0f;
        CircleObject(interest);
    }

    /// <summary>
    /// Runs from OnCirclingStart and disables the proximity bubble until EndInterest re-enables it.
    /// Object bubbles always get the generic front; other objects use their prefab's
    /// PersonInterestData, and nothing is shown when that data is missing.
    /// </summary>
    protected void ExpressInterest(BaseWorldObject interest)
    {
        m_interestExpressed = true;

        m_proximityTextBubbleEnabled = false;
        if (interest as ObjectBubble != null)
        {
            m_textBubble.SetTexture(m_textBubbleWhatIsThisTexture);
            m_textBubble.SetTranslation(m_whatIsThisTranslationTerm);
            m_textBubble.Show(0f, 2f);
        }
        else
        {
            PersonInterestData personInterestData = GetPersonInterestData(interest);
            if (personInterestData != null)
            {
                // The front is generic when the data has no specific texture, and otherwise in 30
                // percent of cases unless m_alwaysUseTextBubbleTexture is set.
                bool useGenericTexture = false;
                if (personInterestData.m_textBubbleTexture == null)
                {
                    useGenericTexture = true;
                }
                else if (!personInterestData.m_alwaysUseTextBubbleTexture)
                {
                    if (Random.value < 0.3f)
                    {
                        useGenericTexture = true;
                    }
                }
                if (useGenericTexture)
                {
                    m_textBubble.SetTexture(m_textBubbleWhatIsThisTexture);
                    m_textBubble.SetTranslation(m_whatIsThisTranslationTerm);
                }
                else
                {
                    m_textBubble.SetTexture(personInterestData.m_textBubbleTexture);
                    m_textBubble.SetTranslation(personInterestData.m_translationTerm);
                }
                // Without a back texture in the data, one random question is picked and its
                // texture and term are taken from the same index of the two parallel arrays.
                if (personInterestData.m_textBubbleBackTexture == null)
                {
                    int randomQuestionIndex = Random.Range(0, m_textBubbleRandomQuestions.Length);
                    m_textBubble.SetBackTexture(m_textBubbleRandomQuestions[randomQuestionIndex]);
                    m_textBubble.SetBackTranslation(m_randomQuestionsTranslationTerms[randomQuestionIndex]);
                }
                else
                {
                    m_textBubble.SetBackTexture(personInterestData.m_textBubbleBackTexture);
                    m_textBubble.SetBackTranslation(personInterestData.m_backTranslationTerm);
                }
                // The flipping call passes 6 and 2 as the second and third Show arguments, where
                // the plain call passes 2 and 0; both forward the data's three audio events.
                if (personInterestData.m_doFlip)
                {
                    m_textBubble.Show(0f, 6f, 2f, personInterestData.m_interestAudioEventData, personInterestData.m_flipAudioEventData, personInterestData.m_hideAudioEventData);
                }
                else
                {
                    m_textBubble.Show(0f, 2f, 0f, personInterestData.m_interestAudioEventData, personInterestData.m_flipAudioEventData, personInterestData.m_hideAudioEventData);
                }
            }
        }
    }

    /// <summary>
    /// Only when an interest existed does it hide the bubble and re-enable the proximity bubble, so
    /// calling it with no interest leaves a scenario bubble and the proximity flag untouched and
    /// only rewrites the cleared fields.
    /// </summary>
    public void EndInterest()
    {
        if (m_interestTarget != null)
        {
            m_textBubble.Hide();
        }
        if (m_interestTarget != null)
        {
            m_proximityTextBubbleEnabled = true;
        }
        m_interestTarget = null;
        m_metaData.m_interestObjectId = 0;
    }

    /// <summary>
    /// Sets the greeting texture and term before the base shows the bubble, so the base call
    /// displays these.
    /// </summary>
    public override void ShowProximityTextBubble()
    {
        m_textBubble.SetTexture(m_textBubbleHiTexture);
        m_textBubble.SetTranslation(m_hiTranslationTerm);
        base.ShowProximityTextBubble();
    }

    /// <summary>
    /// Handler for the PersonShowScenarioTextBubble event; payloads of any other type are ignored.
    /// </summary>
    void OnShowScenarioTextBubble(object obj)
    {
        PersonScenarioTextBubbleData data = obj as PersonScenarioTextBubbleData;
        if (data != null)
        {
            ShowScenarioTextBubble(data);
        }
    }

    /// <summary>
    /// When m_lookAtPlayer is set, Camera.main is read here, so a main camera has to exist at that
    /// moment.
    /// </summary>
    public void ShowScenarioTextBubble(PersonScenarioTextBubbleData data)
    {
        ShowScenarioTextBubble(
        data.m_frontTexture,
        data.m_localizationTerm,
        data.m_displayTime, 
        data.m_backTexture,
        data.m_backLocalizationTerm, 
        data.m_doGreet,
        data.m_movementDelayTime,
        data.m_useDisplayTimeAsFlipTime,
        data.m_lookAtPlayer ? Camera.main.transform : null,
        data.m_audioEventData,
        data.m_flipAudioEventData,
        data.m_hideAudioEventData);
    }

    /// <summary>
    /// Ends any interest first, disables the proximity bubble and marks the bubble as triggered.
    /// The movement delay is assigned after the optional greet, so movementDelayTime replaces
    /// m_greetTime; for example doGreet true with the default 0 leaves no pause.
    /// </summary>
    public void ShowScenarioTextBubble(Texture frontTexture, string localizationTerm, float displayTime, Texture backTexture = null, 
        string backLocalizationTerm = "", bool doGreet = true, float movementDelayTime = 0f, bool useDisplayTimeAsFlipTime = false, 
        Transform lookAtTarget = null, AudioEventData onShowAudioEventData = null, AudioEventData onFlipAudioEventData = null, AudioEventData onHideAudioEventData = null)
    {
        EndInterest();

        m_proximityTextBubbleEnabled = false;
        m_textBubbleTriggered = true;
        if (doGreet)
        {
            DoGreet();
        }
        m_movementDelayTimer = movementDelayTime;
        m_movementDelayLookAtTarget = lookAtTarget;
        m_textBubble.SetTexture(frontTexture);
        m_textBubble.SetTranslation(localizationTerm);
        // With a back texture, the second and third Show arguments are either 0 and the whole
        // displayTime, or displayTime and half of it; for example displayTime 4 gives 4 and 2.
        // Without a back texture, backLocalizationTerm and useDisplayTimeAsFlipTime are not used.
        if (backTexture != null)
        {
            m_textBubble.SetBackTexture(backTexture);
            m_textBubble.SetBackTranslation(backLocalizationTerm);
            if (useDisplayTimeAsFlipTime)
            {
                m_textBubble.Show(0f, 0f, displayTime, onShowAudioEventData, onFlipAudioEventData, onHideAudioEventData);
            }
            else
            {
                m_textBubble.Show(0f, displayTime, displayTime * 0.5f, onShowAudioEventData, onFlipAudioEventData, onHideAudioEventData);
            }
        }
        else
        {
            m_textBubble.Show(0f, displayTime, 0f, onShowAudioEventData, onFlipAudioEventData, onHideAudioEventData);
        }
    }

    /// <summary>
    /// Ends interest after the base stop, so stopping while circling also hides the interest
    /// bubble.
    /// </summary>
    public override void Stop()
    {
        base.Stop();
        EndInterest();
    }

    /// <summary>
    /// Clears the excited pose only for a person that has already been placed, before the base
    /// handles the pickup.
    /// </summary>
    public override void OnPickedup()
    {
        if (m_hasBeenPlaced)
        {
            SetExcitedState(false);
        }
        base.OnPickedup();
    }

    /// <summary>
    /// Blinking and pooping run every frame. While the movement delay is positive, the method
    /// returns before base.Update, so none of the base update runs during greets, carrying or
    /// scenario pauses.
    /// </summary>
    protected override void Update()
    {
        m_blinkTimer -= Time.deltaTime;
        if (m_blinkTimer <= 0f)
        {
            // Adds instead of assigning, so a frame that overshoots zero shortens the next
            // interval by that overshoot.
            m_blinkTimer += Random.Range(m_minTimeBetweenBlinks, m_maxTimeBetweenBlinks);
            TriggerAnimation("Blink");
        }

        if (m_metaData.m_shouldPoop)
        {
            HandlePooping();
        }

        if (m_movementDelayTimer > 0f)
        {
            m_movementDelayTimer -= Time.deltaTime;

            // Look priority during the delay is the explicit look target, then the interest
            // target; with neither, facing is left unchanged.
            if (m_movementDelayLookAtTarget != null)
            {
                LookAt(m_movementDelayLookAtTarget.position);
            }
            else if (m_interestTarget != null)
            {
                LookAt(m_interestTarget.transform.position);
            }
            if (m_movementDelayTimer <= 0f)
            {
                m_movementDelayLookAtTarget = null;
            }
            return;
        }

        base.Update();
    }

    /// <summary>
    /// Every movement mode change cancels reticle wandering and the excited pose.
    /// </summary>
    protected override void SetMovementMode(MovementMode mode)
    {
        base.SetMovementMode(mode);
        m_wanderTowardReticle = false;
        SetExcitedState(false);
    }

    /// <summary>
    /// Emission is toggled on each entry of m_movementVFX, which must contain no null entries. The
    /// walk sound starts only when none is tracked (m_walkAudioId below 0), so repeated enables do
    /// not stack sounds; disabling stops it and resets the id to -1.
    /// </summary>
    protected override void SetMovementFXEnabled(bool enabled)
    {
        base.SetMovementFXEnabled(enabled);
        for (int i = 0, count = m_movementVFX.Length; i < count; i++)
        {
            var emission = m_movementVFX[i].emission;
            emission.enabled = enabled;
        }

        if (enabled)
        {
            if (m_walkAudioId < 0 &&
                m_walkAudioEventData != null)
            {
                m_walkAudioId = AudioManager.Instance.Play(m_walkAudioEventData, gameObject);
            }
            m_animator.SetFloat("Move Speed", 1f);
        }
        else
        {
            AudioManager.Instance.Stop(gameObject, m_walkAudioId);
            m_walkAudioId = -1;
            m_animator.SetFloat("Move Speed", 0f);
            m_animator.SetFloat("Turn Angle", 0f);
        }
    }

    /// <summary>
    /// Only forgets the reference and the saved id; the object stays wherever it currently sits in
    /// the hierarchy.
    /// </summary>
    public void ClearObjectOnHead()
    {
        m_objectOnHead = null;
        m_metaData.m_objectOnHeadId = 0;
    }



    /// <summary>
    /// Returns the first manipulable object within m_pickupDetectionRange on the selection layer
    /// whose prefab interest data allows pickup. It skips the object picked up last and engines
    /// that show their help bubble, and when several objects qualify the overlap order decides.
    /// </summary>
    protected BaseWorldObject FindPickupTarget()
    {
        Collider[] overlappingColliders = Physics.OverlapSphere(transform.position, m_pickupDetectionRange, Utils.kSelectionLayerMask);
        for (int i = 0, count = overlappingColliders.Length; i < count; i++)
        {
            Collider col = overlappingColliders[i];
            BaseWorldObject worldObj = col.GetComponentInParent<BaseWorldObject>();
            if (worldObj != null &&
                worldObj != m_lastPickupTarget &&
                worldObj.m_canBeManipulated)
            {
                BaseEngine engine = worldObj as BaseEngine;
                if (engine != null && engine.m_bShowHelpTextBubble)
                {
                    // dont want to interfere with the help arrows
                    continue;
                }
                PersonInterestData personInterestData = GetPersonInterestData(worldObj);
                if (personInterestData != null &&
                    personInterestData.m_canBePickedUp)
                {
                    return worldObj;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Same overlap search for a surface whose interest data allows objects on it, skipping the
    /// carried object and the last surface used; a null result makes OnPickNewWanderDirection fall
    /// back to the original pickup spot.
    /// </summary>
    protected BaseWorldObject FindObjectToPutDownOn()
    {
        Collider[] overlappingColliders = Physics.OverlapSphere(transform.position, m_pickupDetectionRange, Utils.kSelectionLayerMask);
        for (int i = 0, count = overlappingColliders.Length; i < count; i++)
        {
            Collider col = overlappingColliders[i];
            BaseWorldObject worldObj = col.GetComponentInParent<BaseWorldObject>();
            if (worldObj != null &&
                worldObj != m_objectOnHead &&
                worldObj != m_lastPutDownTarget)
            {
                PersonInterestData personInterestData = GetPersonInterestData(worldObj);
                if (personInterestData != null &&
                    personInterestData.m_canHaveObjectsPutOn)
                {
                    return worldObj;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Holds external control and a movement delay while the target is made kinematic, parented to
    /// the attach point and moved along a three-point arc whose middle point lies above the halfway
    /// point by this person's bounds extent. If m_objectOnHead becomes null mid-animation, for
    /// example through OnWorldObjectPickedUp, it releases control without greeting.
    /// </summary>
    protected IEnumerator DoPickup(BaseWorldObject target)
    {
        m_isBeingExternallyControlled = true;
        m_movementDelayTimer = m_pickupAnimationTime;
        m_objectOnHead = target;
        m_metaData.m_objectOnHeadId = m_objectOnHead.Id;
        m_lastPickupTarget = target;

        m_originalPickupPosition = target.transform.position;
        m_originalPickupRotation = target.transform.rotation;
        m_metaData.m_objectOnHeadPickupPosition = m_originalPickupPosition;
        m_metaData.m_objectOnHeadPickupRotation = m_originalPickupRotation;

        Vector3 middlePos = Vector3.Lerp(m_originalPickupPosition, m_pinnedObjectAttachPos.position, 0.5f) + (transform.up * GetBounds().extents.magnitude);

        if (target.m_rigidbody != null)
        {
            target.m_rigidbody.isKinematic = true;
        }
        // SetParent keeps the world position by default, so the arc below still starts from where
        // the object was lying.
        target.transform.SetParent(m_pinnedObjectAttachPos);

        float timer = 0f;
        while (timer <= m_pickupAnimationTime)
        {
            if (m_objectOnHead == null)
            {
                break;
            }
            timer += Time.deltaTime;
            float percent = Mathf.Clamp01(timer / m_pickupAnimationTime);

            LookAt(m_originalPickupPosition);

            m_objectOnHead.transform.position = Utils.ThreePointLerp(m_originalPickupPosition, middlePos, m_pinnedObjectAttachPos.position, percent);
            // Lerping from the current rotation by a growing percent eases in faster than linear
            // and reaches identity at percent 1.
            m_objectOnHead.transform.localRotation = Quaternion.Lerp(m_objectOnHead.transform.localRotation, Quaternion.identity, percent);

            yield return new WaitForEndOfFrame();
        }

        if (m_objectOnHead == null)
        {
            ClearObjectOnHead();
            m_isBeingExternallyControlled = false;
            yield break;
        }
        // Final snap so the object ends exactly at the attach point, whatever the last frame's
        // percent was.
        m_objectOnHead.transform.position = m_pinnedObjectAttachPos.position;
        m_objectOnHead.transform.localRotation = Quaternion.identity;

        m_isBeingExternallyControlled = false;

        DoGreet();
    }

    /// <summary>
    /// Waits for MoveObjectTo to finish, with looking at the destination on, then clears the head
    /// reference, releases control and greets.
    /// </summary>
    protected IEnumerator DoPutDown(Vector3 destPos, Quaternion destRotation, Transform destParent = null)
    {
        m_isBeingExternallyControlled = true;
        m_movementDelayTimer = m_pickupAnimationTime;

        yield return StartCoroutine(MoveObjectTo(m_objectOnHead, destPos, destRotation, destParent, true));

        ClearObjectOnHead();

        m_isBeingExternallyControlled = false;

        DoGreet();
    }

    /// <summary>
    /// Arcs the object to destPos over m_pickupAnimationTime seconds. With a destParent, the
    /// destination follows that parent's current position every frame, while the middle point stays
    /// fixed from the start. Parenting happens only at the end, and a null destParent unparents the
    /// object; if the object is destroyed, it stops without the final placement.
    /// </summary>
    public IEnumerator MoveObjectTo(BaseWorldObject worldObj, Vector3 destPos, Quaternion destRotation, Transform destParent = null, bool optLookAtDestPos = true)
    {
        if (worldObj == null)
        {
            yield break;
        }

        Vector3 startPos = worldObj.transform.position;
        Vector3 middlePos = Vector3.Lerp(startPos, destPos, 0.5f) + (transform.up * GetBounds().extents.magnitude);
        float timer = 0f;

        while (timer <= m_pickupAnimationTime)
        {
            if (worldObj == null)
            {
                yield break;
            }
            if (destParent != null)
            {
                destPos = destParent.transform.position;
            }
            timer += Time.deltaTime;
            float percent = Mathf.Clamp01(timer / m_pickupAnimationTime);

            if (optLookAtDestPos)
            {
                LookAt(destPos);
            }

            worldObj.transform.position = Utils.ThreePointLerp(startPos, middlePos, destPos, percent);
            worldObj.transform.rotation = Quaternion.Lerp(worldObj.transform.rotation, destRotation, percent);

            yield return new WaitForEndOfFrame();
        }
        if (worldObj == null)
        {
            yield break;
        }
        worldObj.transform.SetParent(destParent);
        worldObj.transform.position = destPos;
        worldObj.transform.rotation = destRotation;
    }

    /// <summary>
    /// Drops each BaseWorldObject directly under the attach point in turn, using a sphere cast
    /// straight down from a point offset to the right by the bounds extent plus 0.2 and raised by
    /// the size of all child colliders. Each move finishes before the next cast, so a later object
    /// can land on an earlier one and be parented to its attach point. Objects whose cast hits
    /// nothing stay attached, and the head reference is cleared at the end in either case.
    /// </summary>
    public IEnumerator TakeOffAllAttachedObjects()
    {
        Bounds bounds = GetBounds();
        Bounds totalBounds = Utils.GetBounds(GetComponentsInChildren<Collider>());

        Ray placementRay = new Ray(transform.position + (transform.right * (bounds.extents.magnitude + 0.2f)) + (transform.up * totalBounds.size.magnitude), -transform.up);

        // Children are collected into a list first because MoveObjectTo reparents them, which
        // would change the hierarchy being iterated.
        List<BaseWorldObject> attachedWorldObjects = new List<BaseWorldObject>();
        foreach (Transform attachPos in m_pinnedObjectAttachPos)
        {
            BaseWorldObject worldObj = attachPos.GetComponent<BaseWorldObject>();
            if (worldObj != null)
            {
                attachedWorldObjects.Add(worldObj);
            }
        }

        for (int i = 0, count = attachedWorldObjects.Count; i < count; i++)
        {
            RaycastHit hit;
            if (Physics.SphereCast(placementRay, 0.02f, out hit, Mathf.Infinity, Utils.kDefaultLayerMask))
            {
                Transform destParent = null;
                BaseWorldObject hitWorldObject = hit.collider.GetComponentInParent<BaseWorldObject>();
                if (hitWorldObject != null)
                {
                    destParent = hitWorldObject.m_pinnedObjectAttachPos;
                }
                yield return StartCoroutine(MoveObjectTo(attachedWorldObjects[i], hit.point, Utils.GetOrientTowardCameraRotation(hit.normal), destParent, false));
            }
        }
        ClearObjectOnHead();
    }

    /// <summary>
    /// Drops any pending pickup or put-down goal so plain wandering starts fresh.
    /// </summary>
    public override void StartWandering()
    {
        m_pickupTarget = null;
        m_putDownTarget = null;
        base.StartWandering();
    }

    /// <summary>
    /// A pending pickup target comes before a put-down, and both come before plain wandering.
    /// Arrival means being within the target's bounds extent plus 0.1; the coroutine then starts
    /// and the target is cleared in the same frame, so it starts only once.
    /// </summary>
    protected override void WanderAround()
    {
        if (m_pickupTarget != null)
        {
            MoveTowards(m_pickupTarget.transform.position, 1f, false, useSnapFacing: false);
            if (Vector3.Distance(m_pickupTarget.transform.position, transform.position) <= (m_pickupTarget.GetBounds().extents.magnitude + 0.1f))
            {
                StartCoroutine(DoPickup(m_pickupTarget));
                m_pickupTarget = null;
            }
        }
        else if (m_putDownTarget != null)
        {
            Vector3 destPos = m_originalPickupPosition;
            Quaternion destRotation = m_originalPickupRotation;
            Transform destParent = null;
            // When the put-down target is the carried object itself, the original pickup position
            // and rotation are kept and no parent is used, so the object goes back where it came
            // from.
            if (m_putDownTarget != m_objectOnHead)
            {
                destPos = m_putDownTarget.m_pinnedObjectAttachPos.position;
                destRotation = m_putDownTarget.m_pinnedObjectAttachPos.rotation;
                destParent = m_putDownTarget.m_pinnedObjectAttachPos;
            }

            MoveTowards(destPos, 1f, false, useSnapFacing: false);
            if (Vector3.Distance(destPos, transform.position) <= (m_putDownTarget.GetBounds().extents.magnitude + 0.1f))
            {
                StartCoroutine(DoPutDown(destPos, destRotation, destParent));
                m_lastPutDownTarget = m_putDownTarget;
                m_putDownTarget = null;
            }
        }
        else
        {
            if (m_wanderTowardReticle)
            {
                // Recomputed each frame from the indicator's current position, so the direction
                // tracks the reticle as it moves.
                Vector3 dir = Game.Instance.PlayerInputManager.m_targetingIndicator.transform.position - transform.position;
                m_wanderDirection = dir.normalized;
            }
            base.WanderAround();
        }
    }

    /// <summary>
    /// Outside sandbox mode, a pickup roll with nothing carried may set a target and skip the base
    /// choice. With something carried, a successful put-down roll always commits, falling back to
    /// the carried object itself, which WanderAround treats as a return to its pickup spot.
    /// </summary>
    protected override void OnPickNewWanderDirection()
    {
        m_wanderTowardReticle = false;
        
        if (Game.Instance.IsSandboxMode == false)
        {
            if (m_objectOnHead == null)
            {
                if (Random.value <= m_pickupProbability)
                {
                    m_pickupTarget = FindPickupTarget();
                    if (m_pickupTarget != null)
                    {
                        return;
                    }
                }
            }
            else
            {
                if (Random.value <= m_putDownProbability)
                {
                    m_putDownTarget = FindObjectToPutDownOn();
                    if (m_putDownTarget == null)
                    {
                        m_putDownTarget = m_objectOnHead;
                    }
                    return;
                }
            }
            if (Random.value <= m_wanderToReticleProbability)
            {
                m_wanderTowardReticle = true;
                // Reticle wandering uses a random speed from 0.5 to 1 and the full maximum time
                // before the next direction change.
                m_wanderSpeed = UnityEngine.Random.Range(0.5f, 1f);
                m_wanderTimer = m_maxTimeBetweenWanderDirectionChange;
                return;
            }
        }
        base.OnPickNewWanderDirection();
    }

    /// <summary>
    /// Stops when the interest target is no longer placed, for example after it is lifted. Once
    /// circling has begun, the interest timer counts up; at m_interestTime the person ends
    /// interest, greets and starts wandering, and base.CircleAroundObject still runs in that frame.
    /// </summary>
    protected override void CircleAroundObject()
    {
        if (m_interestTarget != null)
        {
            if (InterestTarget.HasBeenPlaced == false)
            {
                Stop();
                return;
            }

            if (m_circlingStarted)
            {
                m_interestTimer += Time.deltaTime;
                if (m_interestTimer >= m_interestTime)
                {
                    EndInterest();
                    SetExcitedState(false);
                    DoGreet();
                    StartWandering();
                }
            }
        }
        base.CircleAroundObject();
    }

    /// <summary>
    /// Each start of circling excites the person and greets, but the bubble appears only on the
    /// first start for a given interest.
    /// </summary>
    protected override void OnCirclingStart()
    {
        base.OnCirclingStart();
        SetExcitedState(true);
        DoGreet();
        if (m_interestTarget != null && m_interestExpressed == false)
        {
            ExpressInterest(m_interestTarget);
        }
    }

    protected override void OnCirclingEnd()
    {
        base.OnCirclingEnd();
        SetExcitedState(false);
    }

    public void SetExcitedState(bool isExcited)
    {
        m_animator.SetBool("Excited", isExcited);
    }

    /// <summary>
    /// Adds manipulable world objects that are direct children of this transform ahead of whatever
    /// the base list returns.
    /// </summary>
    public override List<BaseWorldObject> GetAllChildObjects()
    {
        List<BaseWorldObject> list = new List<BaseWorldObject>();

        foreach (Transform childObj in transform)
        {
            BaseWorldObject worldObj = childObj.GetComponent<BaseWorldObject>();
            if (worldObj != null)
            {
                if (worldObj.m_canBeManipulated)
                {
                    list.Add(worldObj);
                }
            }
        }

        list.AddRange(base.GetAllChildObjects());
        return list;
    }

    /// <summary>
    /// Saves only PersonMetaData, so timers and targets that are not mirrored there are not
    /// persisted.
    /// </summary>
    public override string GenerateMetaData()
    {
        return JsonUtility.ToJson(m_metaData);
    }

    /// <summary>
    /// Replaces m_metaData wholesale; when pooping was active, ActivatePooping restarts it from the
    /// saved index, which resets the poop timer and rebuilds Fatness from the remaining count.
    /// </summary>
    public override void LoadMetaData(string metaDataString)
    {
        m_metaData = JsonUtility.FromJson<PersonMetaData>(metaDataString);
        if (m_metaData.m_shouldPoop)
        {
            ActivatePooping();
        }
    }

    /// <summary>
    /// Saved ids are resolved through AllWorldObjects, and an id that is not found is left in the
    /// metadata unchanged. The interest passes through HandleInterestDetection's filters, while the
    /// carried object is only referenced again here and is neither moved nor reparented.
    /// </summary>
    public override void OnLoadComplete()
    {
        base.OnLoadComplete();
        if (m_metaData.m_interestObjectId != 0)
        {
            BaseWorldObject interestWorldObj;
            if (BaseWorldObject.AllWorldObjects.TryGetValue(m_metaData.m_interestObjectId, out interestWorldObj))
            {
                HandleInterestDetection(interestWorldObj);
            }
        }
        if (m_metaData.m_objectOnHeadId != 0)
        {
            BaseWorldObject worldObj;
            if (BaseWorldObject.AllWorldObjects.TryGetValue(m_metaData.m_objectOnHeadId, out worldObj))
            {
                m_objectOnHead = worldObj;
                m_originalPickupPosition = m_metaData.m_objectOnHeadPickupPosition;
                m_originalPickupRotation = m_metaData.m_objectOnHeadPickupRotation;
            }
        }
    }
}
