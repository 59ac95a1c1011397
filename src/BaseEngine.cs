/*
 * Drives a thruster attachment that pushes whatever object it is mounted on, then runs the story
 * beats that follow: a crash explosion, a camera-space help dialog, and the final four-engine
 * escape sequence. FixedUpdate applies thrust through a Rigidbody shared with every engine on the
 * same root object, creating a temporary one when the root has none. HandleBlastOff starts all
 * engines on a root together and picks one engine to own the explosion and one to play thruster
 * audio. When thrust times out, the owning engine either restores saved manipulation flags in
 * sandbox mode or scatters the whole assembly. Each scattered engine then spawns a crater on
 * landing, and the chosen help engine waits for a tap to start its dialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseEngine : BaseWorldObject {
    /// <summary>
    /// Order in which engine crash dialogs are preferred; an id's index here is its priority, so a
    /// lower index wins the help dialog and a higher index wins the thruster audio.
    /// </summary>
    public static readonly GameplayEventId[]
        kEngineCrashUnlockOrder = new GameplayEventId[] {
                GameplayEventId.UnlockSandyEngineCrashDialog,
                GameplayEventId.UnlockIcyEngineCrashDialog,
                GameplayEventId.UnlockPoopyEngineCrashDialog,
                GameplayEventId.UnlockLegendaryEngineCrashDialog
                                         };

    /// <summary>
    /// Returns the id's index in kEngineCrashUnlockOrder, e.g. the icy id gives 1; ids not in the
    /// list get int.MaxValue, so they never win the help dialog but do win the thruster-audio
    /// choice.
    /// </summary>
    public static int GetCrashUnlockPriority(GameplayEventId id) {
        for (int i = 0, iceng = kEngineCrashUnlockOrder.Length; i < iceng; i++) {
            if (id == kEngineCrashUnlockOrder[i]) {
                return i;
            }
        }
        return int.MaxValue;
    }

    /// <summary>
    /// Rigidbody this engine pushes; it belongs to the root world object, which is not necessarily
    /// this engine, and several engines can share it.
    /// </summary>
    public Rigidbody ActiveRigidbody {
        get {
            return m_activeRigidbody;
        }
    }

    /// <summary>
    /// True when ActiveRigidbody was added at runtime by an engine rather than belonging to the
    /// object, so it must be destroyed once the last engine using it leaves.
    /// </summary>
    public bool ActiveRigidbodyIsTemp {
        get {
            return m_activeRigidbodyIsTemp;
        }
    }

    [Tooltip("Particle system to enable while thrusting")]
    public ParticleSystem[] m_thrustVFXs;
    /// <summary>
    /// Seconds thrusted since the last SetIsOn; reaching m_thrustTime switches the engine off.
    /// </summary>
    private float m_thrustTimer;
    [Tooltip("Amount of force to apply while thrusting")]
    public float m_thrustForce = 100.0f;
    [Tooltip("Max movement speed, will stop apply force if this movement speed is reached")]
    public float m_maxSpeed = 3;
    [Tooltip("Time in seconds to keep thrusting")]
    public float m_thrustTime = 5;
    /// <summary>
    /// First BaseWorldObject found under this transform's root, resolved by UpdateActiveRigidbody;
    /// it is the object being flown.
    /// </summary>
    private BaseWorldObject m_rootWorldObject;
    private Rigidbody m_activeRigidbody;
    private bool m_activeRigidbodyIsTemp;
    private bool m_isOn;
    [Tooltip("Whether or not this engine should be responsible for handling the crash/explosion VFX")]
    public bool m_shouldHandleExplosion;
    [Tooltip("Whether or not this enegine should create a crater on collision")]
    public bool m_shouldSpawnCrater;
    [Tooltip("Prefab of the crater to create")]
    public GameObject m_craterPrefab;
    [Tooltip("Prefab of the explosion VFX to spawn during the explosion event")]
    public GameObject m_explosionVFXPrefab;
    [Tooltip("Force to apply to objects when the explosion happens")]
    public float m_explosionForce = 1000.0f;
    [Tooltip("Min angular velocity to assign to objects caught in the explosion")]
    public float m_explosionMinAngularVelocity = 1000.0f;
    [Tooltip("Max angular velocity to assign to objects caught in the explosion")]
    public float m_explosionMaxAngularVelocity = 2000.0f;
    [Tooltip("Time in seconds to wait before separating objects during the explosion")]
    public float m_objectSeperationDelay = 0.25f;
    [Tooltip("Time in seconds to reduce gravity while the explosion is happening")]
    public float m_gravitySlowTime = 2.0f;
    [Tooltip("How much to reduce gravity by during the explosion")]
    public float m_gravityModificationFactor = 0.25f;
    [Tooltip("local offset used to position the text bubble")]
    private Vector3 m_textBubbleOffset = Vector3.zero;

    [Tooltip("Time in seconds between displaying each dialog bubble")]
    public float m_timeBetweenTextBubbles = 2f;
    [Tooltip("Camera space position to fly to initially during any dialog")]
    public Vector3 m_engineDialogFlyToPositionOffset = new Vector3(0, 0, 1.25f);
    [Tooltip("Camera space position to move to when the dialog bubble start appearing")]
    public Vector3 m_engineDialogPositionOffset = new Vector3(0, 0, 1.25f);
    [Tooltip("Camera space rotation used to orient the engine so it appears upright")]
    public Vector3 m_engineDialogRotationOffset = new Vector3(-45, -90, 0);
    [Tooltip("Time in seconds it should take the engine to fly to its dialog position")]
    public float m_engineDialogFlyToPositionTime = 2f;
    [Tooltip("Time in seconds to delay show dialog bubbles")]
    public float m_engineDialogStartDelay = 2.0f;
    [Tooltip("time in seconds to wait before ending the dialog sequence")]
    public float m_engineDialogEndDelay = 1.0f;
    [Tooltip("The text bubble controlled by this engine")]
    public TextBubble m_textBubble;
    [Tooltip("Help texture to display after the engine has crashed")]
    public Texture m_helpTextBubbleTexture;
    [Tooltip("Translation term for the help texture")]
    public string m_helpTranslationTerm;
    [Tooltip("Dialog textures to display when the player first discovers this engine")]
    public Texture[] m_firstMeetingTextBubbles;
    [Tooltip("Translation terms for the first time meeting textures")]
    public string[] m_firstMeetingTranslationTerms;
    [Tooltip("Dialog textures to display after the engine has crashed by itself")]
    public Texture[] m_soloAfterCrashTextBubbles;
    [Tooltip("Translation terms for the solo crash textures")]
    public string[] m_soloAfterCrashTranslationTerms;
    [Tooltip("Dialog textures to display after the engine has crashed and other engines where also attached")]
    public Texture[] m_groupAfterCrashTextBubbles;
    [Tooltip("Translation terms fo the group crash textures")]
    public string[] m_groupAfterCrashTranslationTerms;
    [Tooltip("Event id used to identify this engine and determine its priority")]
    public GameplayEventId m_unlockId;
    [Tooltip("Audio event to play when the thrusters are turned on")]
    public AudioEventData m_thrusterAudioEventData;
    [Tooltip("Audio event to play when the explosion event occurs")]
    public AudioEventData m_explosionAudioEventData;
    [Tooltip("Audio event to play when a dialog starts")]
    public AudioEventData m_engineDialogStartAudioEventData;
    [Tooltip("Audio event to play when a dialog bubble appears")]
    public AudioEventData m_engineDialogAudioEventData;
    [Tooltip("Audio event to play when the dialog ends")]
    public AudioEventData m_engineDialogCompleteAudioEventData;
    [Tooltip("Audio event to play when for thrusters during dialog")]
    public AudioEventData m_engineDialogThrustAudioEventData;
    [Tooltip("Audio event to play when the engine turns back into an object bubble during the first time collection")]
    public AudioEventData m_enginePoofAudioEventData;
    [Tooltip("Audio event to play when the engine is grabbed after the help dialog")]
    public AudioEventData m_engineGrabbedAudioEventData;
    [Tooltip("Audio event to play at the start of the final sequence")]
    public AudioEventData m_engineFinalSequenceAudioEventData;
    [Tooltip("Texture to show when person is now available for starting a scenario")]
    public Texture m_personHintTexture;
    [Tooltip("Local offset to position the person hint bubble")]
    public Vector3 m_hintOffset = Vector3.zero;
    [Tooltip("Data used to scroll to person in the player's object menu")]
    public ObjectMenuEntryData m_personHintObjectMenuEntryData;
    [HideInInspector]
    public bool m_isBeingExternallyControlled;
    [HideInInspector]
    public int m_numAttachedRockets = 1;
    [HideInInspector]
    public bool m_bShowHelpTextBubble;
    [HideInInspector]
    public bool m_bShouldPlayThrusterAudioEvent;

    /// <summary>
    /// Person carried during a story-mode flight; HandleBlastOff copies it to every engine so
    /// whichever one handles the explosion can release the person afterwards.
    /// </summary>
    protected BasePerson m_ridingPerson;
    protected Vector3 m_originalLossyScale;

    /// <summary>
    /// Manipulation flags of the assembly's objects, captured before a story flight and written
    /// back after the explosion or sandbox timeout.
    /// </summary>
    protected Dictionary<BaseWorldObject, bool> m_manipulatableStates = new Dictionary<BaseWorldObject, bool>();


    /// <summary>
    /// The text bubble is unparented so it is not carried, scaled or rotated with the engine, and
    /// FollowTarget keeps it at its authored local offset instead; the lossy scale is recorded for
    /// ReturnToOriginalSize.
    /// </summary>
    protected override void Awake() {
        if (m_textBubble != null) {
            m_textBubbleOffset = m_textBubble.transform.localPosition;
            m_textBubble.FollowTarget(transform, m_textBubbleOffset);
            m_textBubble.transform.SetParent(null);
        }
        base.Awake();
        m_originalLossyScale = transform.lossyScale;
    }

    protected override void OnDestroy() {
        // The bubble no longer sits under this object, so it is not destroyed with it and has to
        // be destroyed explicitly.
        if (m_textBubble != null) {
            Destroy(m_textBubble.gameObject);
        }
        base.OnDestroy();
    }

    /// <summary>
    /// When this engine was pushing another object's rigidbody, it drops that reference; a
    /// temporary rigidbody is destroyed only if no other engine still points at it, so attached
    /// siblings keep flying.
    /// </summary>
    public override void OnPickedup() {
        base.OnPickedup();
        if (m_activeRigidbody != null && m_activeRigidbody.transform != transform) {
            if (m_activeRigidbodyIsTemp && IsLastEngine()) {
                Destroy(m_activeRigidbody);
            }
            m_activeRigidbody = null;
            m_activeRigidbodyIsTemp = false;
        }
        m_textBubble.Hide();
    }

    public override void OnPlaced() {
        base.OnPlaced();
        UpdateActiveRigidbody();
        m_textBubble.Hide();
    }

    /// <summary>
    /// Re-resolves the root object and its rigidbody after attachment changes. A person root gets a
    /// 10 second movement delay. For a different root, its own Rigidbody is adopted; the previous
    /// temporary one is destroyed if this was its last user. With nothing found, a kinematic
    /// continuous-collision Rigidbody is added and flagged temporary.
    /// </summary>
    public void UpdateActiveRigidbody() {
        // GetComponentInChildren also checks the root itself, so an engine that stands alone
        // resolves to itself and skips the adoption branch.
        m_rootWorldObject = transform.root.GetComponentInChildren<BaseWorldObject>();
        if (m_rootWorldObject == null) {
            return;
        }

        var p = m_rootWorldObject as BasePerson;
        if (p != null) {
            p.m_movementDelayTimer = 10f;
        }

        if (m_rootWorldObject.transform != transform) {
            Rigidbody root = m_rootWorldObject.GetComponent<Rigidbody>();
            if (root != m_activeRigidbody) {
                if (m_activeRigidbody != null && m_activeRigidbodyIsTemp && IsLastEngine()) {
                    Destroy(m_activeRigidbody);
                }
                m_activeRigidbody = root;
                // Another engine may already have added this rigidbody, so its temporary flag is
                // inherited rather than assumed false.
                m_activeRigidbodyIsTemp = RigidbodyIsTemp(m_activeRigidbody);
            }
        }

        if (m_activeRigidbody == null) {
            m_activeRigidbody = m_rootWorldObject.gameObject.AddComponent<Rigidbody>();
            if (m_activeRigidbody != null) {
                m_activeRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                // Starts kinematic so the new body does not fall before thrust begins; FixedUpdate
                // makes it dynamic once the root object has been placed.
                m_activeRigidbody.isKinematic = true;
                m_activeRigidbodyIsTemp = true;
            }
        }
    }

    /// <summary>
    /// Applies thrust only while on and not driven by a dialog or end sequence; Time.deltaTime here
    /// is the fixed timestep.
    /// </summary>
    private void FixedUpdate() {
        if (!m_isOn || m_isBeingExternallyControlled) {
            return;
        }

        if (m_activeRigidbody == null) {
            UpdateActiveRigidbody();
        }

        // The root object is placed but is no longer this engine's root, meaning the engine was
        // moved to another assembly, so the rigidbody is re-resolved.
        if (m_rootWorldObject != null && m_rootWorldObject.HasBeenPlaced &&
            m_rootWorldObject.transform != transform.root) {
            UpdateActiveRigidbody();
        }

        if (m_activeRigidbody != null) {
            if (m_rootWorldObject != null && m_rootWorldObject.HasBeenPlaced) {
                m_activeRigidbody.isKinematic = false;
            }

            // Force stops above m_maxSpeed, which caps speed without braking.
            if (m_activeRigidbody.velocity.magnitude < m_maxSpeed) {
                // Direction tilts forward thrust upward: forward plus 1.25 up, normalized, so a
                // level engine climbs at about 51 degrees.
                Vector3 dir = transform.forward + Vector3.up * 1.25f;
                dir.Normalize();
                float thrust = m_thrustForce;
                // Thrust per engine shrinks as engines are added: with 100 force and 4 rockets
                // each applies 100 / 3.2 = 31.25, a total of 125 rather than 400.
                if (m_numAttachedRockets > 1) {
                    thrust = thrust / (m_numAttachedRockets * 0.8f);
                }
                // Applied at the engine's bounds center so off-center engines also add torque to
                // the shared body.
                m_activeRigidbody.AddForceAtPosition(dir * thrust * Time.deltaTime, GetBounds().center);
            }

            m_thrustTimer += Time.deltaTime;
            // Only the engine flagged by HandleBlastOff ends the flight; other engines just switch
            // off.
            if (m_thrustTimer >= m_thrustTime) {
                SetIsOn(false);
                if (m_shouldHandleExplosion) {
                    if (Game.Instance.IsSandboxMode) {
                        RestoreManipulatableState();
                    } else {
                        HandleExplosion();
                    }
                }
            }
        }
    }

    /// <summary>
    /// With four or more engines on the root in story mode the tap starts the ending instead of
    /// thrusting; otherwise only this engine toggles.
    /// </summary>
    public void ToggleOnOff() {
        if (CanDoEndSequence()) {
            StartCoroutine(DoEndSequence());
            return;
        }
        SetIsOn(!m_isOn);
    }

    /// <summary>
    /// Same gate as ToggleOnOff, but switches every engine under the root together through
    /// HandleBlastOff.
    /// </summary>
    public void ToggleAllOnOff() {
        if (CanDoEndSequence()) {
            StartCoroutine(DoEndSequence());
            return;
        }
        SetAllOnOff(!m_isOn);
    }

    /// <summary>
    /// Ground actors are put under external control while thrusting so their own movement does not
    /// fight the force.
    /// </summary>
    public void SetIsOn(bool isOn) {
        UpdateActiveRigidbody();
        var groundActor = m_rootWorldObject as BaseGroundActor;
        if (groundActor != null) {
            if (isOn) {
                groundActor.EnterExternalControlMode();
            } else {
                groundActor.ExitExternalControlMode();
            }
        }
        m_isOn = isOn;
        SetThrustVFXEnabled(m_isOn, m_bShouldPlayThrusterAudioEvent);
        m_thrustTimer = 0;

        if (m_activeRigidbody != null) {
            // Also cleared when turning off, so the body falls freely after thrust ends.
            m_activeRigidbody.isKinematic = false;
        }

        if (m_isOn) {
            // Recounts engines beneath the rigidbody to split thrust; zero is raised to 1 so the
            // division in FixedUpdate stays valid.
            BaseEngine[] engines = m_activeRigidbody.GetComponentsInChildren<BaseEngine>();
            m_numAttachedRockets = engines.Length;
            if (m_numAttachedRockets == 0) {
                m_numAttachedRockets = 1;
            }
            // A thrusting engine cannot be grabbed; switching off makes it grabbable again.
            m_canBeManipulated = false;
        } else {
            m_canBeManipulated = true;
        }
    }

    /// <summary>
    /// Particle objects are activated in both cases and only emission is toggled, so particles
    /// already emitted can finish when thrust stops.
    /// </summary>
    public void SetThrustVFXEnabled(bool enabled, bool optPlayAudio = true) {
        for (int i = 0, iceng = m_thrustVFXs.Length; i < iceng; i++) {
            ParticleSystem ps = m_thrustVFXs[i];
            ps.gameObject.SetActive(true);
            ParticleSystem.EmissionModule emission = ps.emission;
            emission.enabled = enabled;
        }
        if (enabled && optPlayAudio && m_thrusterAudioEventData != null) {
            AudioManager.Instance.Play(m_thrusterAudioEventData, gameObject);
        }

        m_animator.SetBool("IsOn", enabled);
    }

    public void SetAllOnOff(bool isOn) {
        StartCoroutine(HandleBlastOff(isOn));
    }

    /// <summary>
    /// Story mode needs a rider: a root that is a person rides itself; otherwise an available
    /// person is seated on top, and with none a hint is shown and no engine starts. Next, every
    /// engine under the root is switched together. This engine owns the explosion, the
    /// highest-priority engine plays thruster audio, and the lowest-priority locked engine is
    /// marked for the help dialog.
    /// </summary>
    protected IEnumerator HandleBlastOff(bool isOn) {
        if (isOn && !Game.Instance.IsSandboxMode) {
            m_ridingPerson = m_rootWorldObject as BasePerson;
            if (m_ridingPerson == null) {
                m_ridingPerson = BasePerson.GetAvailablePerson();
                if (m_ridingPerson == null) {
                    // tell player they need to get a person
                    UIManager.Instance.ShowHintBubble(m_personHintTexture, transform, m_hintOffset, 0, 3);
                    GameplayEventManager.Dispatch(GameplayEventId.WorldObjectNeeded, m_personHintObjectMenuEntryData);
                    yield break;
                }
                // Manipulation flags are saved before the person is added, so the person is not
                // locked by the save.
                SaveManipulatableState();
                m_ridingPerson.EnterExternalControlMode();
                m_ridingPerson.m_proximityTextBubbleEnabled = false;
                m_ridingPerson.transform.rotation = m_rootWorldObject.transform.rotation;
                Bounds b = Utils.GetObjectBounds(m_rootWorldObject.gameObject);
                // Casts down from above the root, one bounds-diagonal higher, to find its top
                // surface; the bounds center is used when nothing is hit.
                Ray ray = new Ray(m_rootWorldObject.transform.position + m_rootWorldObject.transform.up * b.size.magnitude, -m_rootWorldObject.transform.up);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, Mathf.Infinity, Utils.kDefaultLayerMask)) {
                    m_ridingPerson.TeleportTo(hit.point);
                } else {
                    m_ridingPerson.TeleportTo(b.center);
                }
                // Parenting makes the person travel with the root; gravity and free constraints
                // let it tumble in the explosion.
                m_ridingPerson.transform.SetParent(m_rootWorldObject.transform);
                m_ridingPerson.m_rigidbody.useGravity = true;
                m_ridingPerson.m_rigidbody.constraints = RigidbodyConstraints.None;
            }
            yield return new WaitForSeconds(1);
            m_ridingPerson.ShowScenarioTextBubble(m_ridingPerson.m_engineTakeOffTextBubbleDatas[Random.Range(0, m_ridingPerson.m_engineTakeOffTextBubbleDatas.Length)]);

            yield return new WaitForSeconds(1);
        }

        BaseEngine[] engines = transform.root.GetComponentsInChildren<BaseEngine>();
        BaseEngine helpEngine = null;
        // Example: a sandy (0) and an icy (1) engine, neither unlocked, make sandy the help engine
        // and icy the audio engine.
        int bestHelpDialogPriority = int.MaxValue;
        BaseEngine thrustAudioEngine = null;
        int bestThrustAudioPriority = int.MinValue;
        for (int i = 0, iceng = engines.Length; i < iceng; i++) {
            BaseEngine engine = engines[i];
            engine.m_bShowHelpTextBubble = false;
            if (m_ridingPerson != null) {
                engine.m_ridingPerson = m_ridingPerson;
            }
            int priority = GetCrashUnlockPriority(engine.m_unlockId);
            if (!Game.Instance.HasUnlock(engine.m_unlockId) && priority < bestHelpDialogPriority) {
                bestHelpDialogPriority = priority;
                helpEngine = engine;
            }
            if (priority > bestThrustAudioPriority) {
                bestThrustAudioPriority = priority;
                thrustAudioEngine = engine;
            }
        }

        for (int i = 0, iceng = engines.Length; i < iceng; i++) {
            BaseEngine engine = engines[i];
            // Exactly one engine handles the explosion, so FixedUpdate does not start several
            // explosion sequences.
            engine.m_shouldHandleExplosion = engine == this;
            engine.m_bShouldPlayThrusterAudioEvent = engine == thrustAudioEngine;
            engine.SetIsOn(isOn);
        }

        if (!Game.Instance.IsSandboxMode) {
            if (helpEngine != null) {
                helpEngine.m_bShowHelpTextBubble = true;
                // Done after SetIsOn, which recounts the engines, so the help engine keeps the
                // full count for choosing the group crash dialog.
                helpEngine.m_numAttachedRockets = engines.Length;
            }
        }
    }

    // Run some checks on the root object and see if we can do the end sequence
    protected bool CanDoEndSequence() {
        // Requires at least four engines under the root; a root that is not a person also needs an
        // available person, else the hint is shown and the normal toggle path is skipped.
        if (Game.Instance.IsSandboxMode || m_rootWorldObject == null) {
            return false;
        }

        BaseEngine[] engines = m_rootWorldObject.GetComponentsInChildren<BaseEngine>();
        BasePerson person = BasePerson.GetAvailablePerson();
        if (person == null && !(m_rootWorldObject is BasePerson) && engines.Length >= 4) {
            // tell player they need to get a person
            UIManager.Instance.ShowHintBubble(m_personHintTexture, transform, m_hintOffset, 0, 3);
            GameplayEventManager.Dispatch(GameplayEventId.WorldObjectNeeded, m_personHintObjectMenuEntryData);
            return false;
        }

        return engines.Length >= 4;
    }

    /// <summary>
    /// Runs the ending: a person is seated on the root, which is reparented under them, or a person
    /// root is used as is. Everything is locked and moved to the UFO layer; after a countdown it
    /// tweens to the world center and follows the final path faster and faster. A sky hole is
    /// spawned for the finale.
    /// </summary>
    protected IEnumerator DoEndSequence() {
        BasePerson person = m_rootWorldObject as BasePerson;
        if (person == null) {
            person = BasePerson.GetAvailablePerson();
            if (person == null) {
                yield break;
            }
            person.EnterExternalControlMode();

            person.m_proximityTextBubbleEnabled = false;
            Bounds b = Utils.GetObjectBounds(m_rootWorldObject.gameObject);
            Ray ray = new Ray(m_rootWorldObject.transform.position + m_rootWorldObject.transform.up * b.size.magnitude, -m_rootWorldObject.transform.up);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, Utils.kDefaultLayerMask)) {
                person.TeleportTo(hit.point);
            } else {
                person.TeleportTo(b.center);
            }

            person.transform.rotation = m_rootWorldObject.transform.rotation;


            Utils.SetLayerRecursively(person.gameObject, Utils.kUFOLayerIndex, true, true);
            // The root's rigidbody is removed and the root parented to the person, so the person's
            // transform carries the whole craft from here on.
            if (m_rootWorldObject.m_rigidbody != null) {
                Destroy(m_rootWorldObject.m_rigidbody);
            }
            m_rootWorldObject.transform.SetParent(person.transform);
        }

        // Progress is saved and logged before the flight animation, so it is recorded even if the
        // sequence is interrupted.
        TangoWoorldSaveManager.Instance.SaveSandboxUnlocked();
        AnalyticsManager.Instance.LogGameStoryModeCompleted();

        BaseWorldObject[] connectedWorldObjects = m_rootWorldObject.GetComponentsInChildren<BaseWorldObject>();
        for (int i = 0, icwo = connectedWorldObjects.Length; i < icwo; i++) {
            connectedWorldObjects[i].m_canBeManipulated = false;
        }
        Utils.SetLayerRecursively(m_rootWorldObject.gameObject, Utils.kUFOLayerIndex, true, true);

        m_rootWorldObject = person;
        m_activeRigidbody = person.m_rigidbody;
        m_activeRigidbody.useGravity = false;
        // Kinematic with no gravity so the direct transform moves below are not disturbed by
        // physics.
        m_activeRigidbody.isKinematic = true;

        person.DoGreet();
        yield return new WaitForSeconds(person.m_greetTime);

        bool audioStarted = false;
        int numCountDownBubbles = person.m_finalSequenceCountDownTextBubbleDatas.Length;
        for (int i = 0; i < numCountDownBubbles; i++) {
            person.ShowScenarioTextBubble(person.m_finalSequenceCountDownTextBubbleDatas[i]);
            // Final-sequence audio starts with the second-to-last countdown bubble, e.g. at index
            // 1 of 3; with fewer than two bubbles the check never matches and the audio plays
            // after the loop.
            if (i == numCountDownBubbles - 2 && m_engineFinalSequenceAudioEventData != null) {
                AudioManager.Instance.Play(m_engineFinalSequenceAudioEventData, gameObject);
                audioStarted = true;
            }
            yield return new WaitForSeconds(1);
        }
        if (!audioStarted && m_engineFinalSequenceAudioEventData != null) {
            AudioManager.Instance.Play(m_engineFinalSequenceAudioEventData, gameObject);
        }

        // Searches from the person's rigidbody, which now carries every reparented engine.
        BaseEngine[] engines = m_activeRigidbody.GetComponentsInChildren<BaseEngine>();
        for (int i = 0, iceng = engines.Length; i < iceng; i++) {
            engines[i].SetThrustVFXEnabled(true, false);
        }

        yield return new WaitForSeconds(0.5f);

        Bounds worldBounds = Game.Instance.m_worldBounds;
        Vector3[] path = Game.Instance.m_finalSequencePath.GetPath();
        // Moves to the world center over 5 seconds with ease-in while turning up to 90 degrees per
        // second toward upright relative to the camera.
        LeanTween.move(m_rootWorldObject.gameObject, worldBounds.center, 5).setEase(LeanTweenType.easeInQuad)
        .setOnUpdate((Vector3 value) => {
            m_rootWorldObject.transform.rotation = Quaternion.RotateTowards(m_rootWorldObject.transform.rotation,
                                                   Utils.GetOrientTowardCameraRotation(Vector3.up), 90 * Time.deltaTime);
        });

        while (LeanTween.isTweening(m_rootWorldObject.gameObject)) {
            yield return new WaitForEndOfFrame();
        }

        // Keeps turning in place until the world center is in view, so the fly-around begins on
        // screen.
        while (!Utils.IsInCameraView(worldBounds.center)) {
            m_rootWorldObject.transform.rotation = Quaternion.RotateTowards(m_rootWorldObject.transform.rotation, Utils.GetOrientTowardCameraRotation(Vector3.up), 90 * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }

        person.ShowScenarioTextBubble(person.m_finalSequencePreFlyAroundTextBubbleData);
        person.DoGreet();
        yield return new WaitForSeconds(2f);

        int pathIndex = 0;
        float travelTime = 0.5f;
        float timer = 0;
        SkyHole skyHole = null;
        // Each path point takes travelTime seconds: t runs 0.5 to 1 through previous, current and
        // next points. After each point travelTime shrinks by 5% (0.5, 0.475, 0.451...) and turn
        // speed grows 90 degrees per second, so the flight speeds up. Indices clamp at both ends
        // of the path.
        while (pathIndex < path.Length) {
            int startIndex = Mathf.Max(0, pathIndex - 1);
            int endIndex = Mathf.Min(pathIndex + 1, path.Length - 1);

            timer += Time.deltaTime;
            float t = 0.5f + (timer / travelTime) * 0.5f;
            Vector3 dest = Utils.ThreePointLerp(path[startIndex], path[pathIndex], path[endIndex], t);

            Vector3 dir = dest - m_rootWorldObject.transform.position;
            dir.Normalize();
            float turnSpeed = 90 + pathIndex * 90;
            m_rootWorldObject.transform.rotation = Quaternion.RotateTowards(m_rootWorldObject.transform.rotation, Utils.GetOrientTowardCameraRotation(dir), turnSpeed * Time.deltaTime);

            m_rootWorldObject.transform.position = dest;

            if (timer > travelTime) {
                pathIndex++;
                // Leftover time is carried into the next segment so frames that overshoot do not
                // stall.
                timer -= travelTime;
                travelTime *= 0.95f;
            }

            // The sky hole appears once, when the craft first rises past the top world bound, or
            // after the path if it never does.
            if (skyHole == null) {
                if (m_rootWorldObject.transform.position.y >= Game.Instance.m_yPositiveWorldBounds.position.y) {
                    skyHole = SpawnSkyHole(worldBounds);
                }
            }
            yield return new WaitForEndOfFrame();
        }

        if (skyHole == null) {
            skyHole = SpawnSkyHole(worldBounds);
        }

        skyHole.StartFlyAround(m_rootWorldObject);

        yield return new WaitForSeconds(1f);

        skyHole.DoFinale();
    }

    /// <summary>
    /// Casts straight up from the world center against terrain and world bounds to place the hole
    /// on the ceiling; with no hit it uses the top bound's height.
    /// </summary>
    private SkyHole SpawnSkyHole(Bounds worldBounds) {
        RaycastHit hit;
        Ray ray = new Ray(worldBounds.center, Vector3.up);
        Vector3 holeSpawnPos = worldBounds.center;
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, Utils.kTerrainAndWorldBoundsLayerMask)) {
            holeSpawnPos = hit.point;
        } else {
            holeSpawnPos.y = Game.Instance.m_yPositiveWorldBounds.position.y;
        }

        GameObject holeGameObj = PrefabManager.Instance.SpawnPrefab(Game.Instance.m_finalHolePrefab, holeSpawnPos);
        return holeGameObj.GetComponent<SkyHole>();
    }

    private bool MoveRocketTowardsPos(Vector3 pos, float speed, float turnSpeed) {
        Vector3 dir = pos - m_rootWorldObject.transform.position;
        float dist = dir.magnitude;
        if (dist < 0.05f) {
            return true;
        }
        dir.Normalize();
        m_rootWorldObject.transform.rotation = Quaternion.RotateTowards(m_rootWorldObject.transform.rotation, Utils.GetOrientTowardCameraRotation(dir), turnSpeed * Time.deltaTime);
        m_rootWorldObject.transform.position += dir * speed * Time.deltaTime;

        return false;
    }

    /// <summary>
    /// True when no other engine beneath the same rigidbody still references it, or when there is
    /// no rigidbody; callers use it before destroying a temporary body.
    /// </summary>
    public bool IsLastEngine() {
        if (m_activeRigidbody == null) {
            return true;
        }
        BaseEngine[] engines = m_activeRigidbody.GetComponentsInChildren<BaseEngine>();
        for (int i = 0, iceng = engines.Length; i < iceng; i++) {
            BaseEngine engine = engines[i];
            if (engine == this) {
                continue;
            }

            if (engine.m_activeRigidbody == m_activeRigidbody) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Reports whether another engine already flagged rb as its temporary body; a null rb is not
    /// temporary.
    /// </summary>
    public bool RigidbodyIsTemp(Rigidbody rb) {
        if (rb == null) {
            return false;
        }

        BaseEngine[] engines = m_activeRigidbody.GetComponentsInChildren<BaseEngine>();
        for (int i = 0, iceng = engines.Length; i < iceng; i++) {
            BaseEngine engine = engines[i];
            if (engine == this) {
                continue;
            }

            if (engine.ActiveRigidbody == rb && engine.ActiveRigidbodyIsTemp) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Taps do nothing while manipulation is blocked; the help engine starts its dialog instead of
    /// the normal tap.
    /// </summary>
    public override void OnTap(Vector3 inputPos) {
        if (!m_canBeManipulated) {
            return;
        }

        m_textBubble.Hide();

        if (m_bShowHelpTextBubble) {
            StartCoroutine(HandleHelpSequence());
        } else {
            base.OnTap(inputPos);
        }
    }

    /// <summary>
    /// Takes the engine out of its assembly and flies it into camera space under input lock. It
    /// shows the solo or group crash dialog, based on the engine count set in HandleBlastOff, then
    /// dispatches its unlock id. Input is restored and the engine is placed in the inventory. The
    /// help flag is cleared first so a second tap cannot restart this.
    /// </summary>
    private IEnumerator HandleHelpSequence() {
        m_bShowHelpTextBubble = false;
        m_isBeingExternallyControlled = true;
        m_canBeManipulated = false;
        transform.SetParent(null);
        OnPickedup();

        if (m_rigidbody != null) {
            m_rigidbody.isKinematic = true;
            m_rigidbody.useGravity = false;
        }
        DetachAllChildren();

        // Raycast-ignore layer keeps the flying engine from blocking or receiving world raycasts
        // during the dialog.
        Utils.SetLayerRecursively(gameObject, Utils.kRaycastIgnoreLayerIndex, true, true);
        UIManager.Instance.DisableInput();
        Transform dialogParent = UIManager.Instance.m_cameraSpaceOrientationSwapper.m_engineDialogParent;

        transform.SetParent(dialogParent);

        SetThrustVFXEnabled(true, false);
        int audioId = -1;
        if (m_engineDialogThrustAudioEventData != null) {
            // Play returns an id for the looped thrust sound so it can be stopped later; -1 is
            // passed to Stop when no sound was started.
            audioId = AudioManager.Instance.Play(m_engineDialogThrustAudioEventData, gameObject, false);
        }

        yield return StartCoroutine(HandleLerpToCameraPosition(m_engineDialogFlyToPositionOffset, m_engineDialogRotationOffset, m_engineDialogFlyToPositionTime));
        SetHoveringAnimationEnabled(true);
        if (m_engineDialogStartAudioEventData != null) {
            AudioManager.Instance.Play(m_engineDialogStartAudioEventData, gameObject);
        }
        // Restores the scale recorded in Awake, since the engine may have been scaled while
        // attached or carried.
        ReturnToOriginalSize();

        yield return StartCoroutine(HandleLerpToCameraPosition(m_engineDialogPositionOffset, m_engineDialogRotationOffset, m_engineDialogStartDelay));

        if (m_numAttachedRockets > 1) {
            yield return StartCoroutine(HandleDialog(m_groupAfterCrashTextBubbles, m_groupAfterCrashTranslationTerms));
        } else {
            yield return StartCoroutine(HandleDialog(m_soloAfterCrashTextBubbles, m_soloAfterCrashTranslationTerms));
        }

        SetHoveringAnimationEnabled(false);
        if (m_engineDialogCompleteAudioEventData != null) {
            AudioManager.Instance.Play(m_engineDialogCompleteAudioEventData, gameObject);
        }

        yield return StartCoroutine(HandleLerpToCameraPosition(m_engineDialogFlyToPositionOffset, m_engineDialogRotationOffset, m_engineDialogEndDelay));

        SetThrustVFXEnabled(false);
        AudioManager.Instance.Stop(gameObject, audioId);
        GameplayEventManager.Dispatch(m_unlockId, this);

        UIManager.Instance.EnableInput();
        m_canBeManipulated = true;
        m_isBeingExternallyControlled = false;
        if (m_engineGrabbedAudioEventData != null) {
            AudioManager.Instance.Play(m_engineGrabbedAudioEventData, gameObject, false);
        }

        UIManager.Instance.PutWorldObjectIntoInventory(this);
    }

    public void ReturnToOriginalSize() {
        Utils.SetSize(gameObject, m_originalLossyScale);
    }

    /// <summary>
    /// Schedules every bubble up front with staggered delays, 0, 2, 4 seconds for three bubbles by
    /// default, then waits the total (6 s) before showing the tap indicator. translationTerms needs
    /// at least as many entries as dialogTextures.
    /// </summary>
    public IEnumerator HandleDialog(Texture[] dialogTextures, string[] translationTerms) {
        Game.Instance.PlayerInputManager.CloseContextMenu();
        SetDialogAnimationEnabled(true);
        DialogOverlay dialog = UIManager.Instance.m_dialogOverlay;
        dialog.Show();
        float timer = 0;
        for (int i = 0, iceng = dialogTextures.Length; i < iceng; i++) {
            dialog.ShowDialog(i, dialogTextures[i], translationTerms[i], timer, m_engineDialogAudioEventData);
            timer += m_timeBetweenTextBubbles;
        }

        yield return new WaitForSeconds(timer);

        dialog.ShowTapIndicator();
        // Waits for any touch or key before closing; the close transition is awaited so the next
        // step starts after the overlay is gone.
        while (Input.touchCount <= 0 && !Input.anyKey) {
            yield return new WaitForEndOfFrame();
        }

        dialog.Hide();
        SetDialogAnimationEnabled(false);
        yield return new WaitForSeconds(dialog.m_transitionTime);
    }

    /// <summary>
    /// Moves along a curve from the current position through a point in front of the camera parent
    /// to the camera-space target. The target is re-read every frame so camera motion is followed,
    /// and the final pose is set exactly at the end.
    /// </summary>
    public IEnumerator HandleLerpToCameraPosition(Vector3 cameraOffset, Vector3 cameraRotationOffset, float time) {
        Transform dialogParent = UIManager.Instance.m_cameraSpaceOrientationSwapper.m_engineDialogParent;

        Vector3 start = transform.position;
        Vector3 end = dialogParent.TransformPoint(cameraOffset);
        // The control point sits in front of the camera at the larger of half the start distance
        // and the straight-line midpoint's distance, giving an arc that bows out toward the
        // camera.
        float midDist = Mathf.Max(Vector3.Distance(start, dialogParent.position) * 0.5f, Vector3.Distance(Vector3.Lerp(start, end, 0.5f), dialogParent.position));
        float timer = 0;
        while (timer < time) {
            yield return new WaitForEndOfFrame();

            Vector3 mid = dialogParent.position + dialogParent.forward * midDist;
            end = dialogParent.TransformPoint(cameraOffset);
            Bounds bounds = GetBounds();
            // Moves the target by the offset from the bounds center to the target point, so the
            // target is corrected by the distance between the mesh center and the pivot.
            end += (end - bounds.center);

            float t = Mathf.Clamp01(timer / time);
            // Sine ease-out: t = 0.5 becomes about 0.71, so the move starts fast and settles.
            t = Mathf.Sin(Mathf.PI * t * 0.5f);
            transform.position = Utils.ThreePointLerp(start, mid, end, t);
            transform.rotation = Quaternion.Slerp(transform.rotation, dialogParent.rotation * Quaternion.Euler(cameraRotationOffset), t);
            timer += Time.deltaTime;
        }
        end = dialogParent.TransformPoint(cameraOffset);
        Bounds b = GetBounds();
        end += (end - b.center);
        transform.position = end;
        transform.rotation = dialogParent.rotation * Quaternion.Euler(cameraRotationOffset);
    }

    public void SetHoveringAnimationEnabled(bool enabled) {
        m_animator.SetBool("Hovering", enabled);
    }

    public void SetDialogAnimationEnabled(bool enabled) {
        m_animator.SetBool("Talking", enabled);
    }

    /// <summary>
    /// Records every object's current manipulation flag under the root and then locks them all; the
    /// dictionary is replaced, so only the latest flight's state is kept.
    /// </summary>
    private void SaveManipulatableState() {

        m_manipulatableStates = new Dictionary<BaseWorldObject, bool>();
        BaseWorldObject[] connectedWorldObjects = m_rootWorldObject.GetComponentsInChildren<BaseWorldObject>();
        for (int i = 0, icwo = connectedWorldObjects.Length; i < icwo; i++) {
            BaseWorldObject wo = connectedWorldObjects[i];
            m_manipulatableStates.Add(wo, wo.m_canBeManipulated);
            wo.m_canBeManipulated = false;
        }
    }

    /// <summary>
    /// Only objects saved by SaveManipulatableState are restored; objects attached later keep
    /// whatever flag they have.
    /// </summary>
    private void RestoreManipulatableState() {
        foreach (var wo in m_manipulatableStates) {
            wo.Key.m_canBeManipulated = wo.Value;
        }
    }

    private void HandleExplosion() {
        StartCoroutine(HandleExplosionSequence());
    }

    /// <summary>
    /// Detaches all engines and marks them to spawn craters, plays the explosion, then after the
    /// separation delay frees and flings every saved object outward and upward with random spin.
    /// Gravity is reduced for m_gravitySlowTime, e.g. to a quarter for 2 seconds. Finally the rider
    /// is released and manipulation flags are restored.
    /// </summary>
    private IEnumerator HandleExplosionSequence() {
        Bounds bounds = GetBounds();
        BaseEngine[] engines = transform.root.GetComponentsInChildren<BaseEngine>();
        // Objects are gathered before the engines detach, so the list still covers the whole
        // assembly.
        BaseWorldObject[] worldObjs = m_rootWorldObject.GetComponentsInChildren<BaseWorldObject>();
        for (int i = 0, icwo = engines.Length; i < icwo; i++) {
            BaseEngine engine = engines[i];
            engine.OnPickedup();
            engine.transform.SetParent(null);
            // Placing each engine on its own re-resolves its rigidbody for the loose engine.
            engine.OnPlaced();
            engine.m_shouldSpawnCrater = true;
        }

        Vector3 center = bounds.center;


        if (m_explosionVFXPrefab != null) {
            GameObject explosionVfx = Instantiate(m_explosionVFXPrefab,
                                                  center,
                                                  Quaternion.identity);
            if (m_explosionAudioEventData != null) {
                AudioManager.Instance.Play(m_explosionAudioEventData, explosionVfx, false);
            }
        }

        yield return new WaitForSeconds(m_objectSeperationDelay);

        for (int i = 0, icwo = worldObjs.Length; i < icwo; i++) {
            BaseWorldObject wo = worldObjs[i];
            bounds.Encapsulate(wo.GetBounds());
            wo.DetachAllChildren();
            if (wo.m_shouldBeSaved) {
                wo.transform.SetParent(null);
                wo.RestoreRigidbody();
                if (wo.m_rigidbody == null) {
                    // A rigidbody is added when restoring does not provide one.
                    wo.gameObject.AddComponent<Rigidbody>();
                }
                Rigidbody rb = wo.m_rigidbody;
                if (rb == null)
                    continue;
                Vector3 dir = rb.position - center;
                dir.Normalize();
                Utils.Nudge(rb, rb.position, dir + Vector3.up, m_explosionForce, true);
                rb.angularVelocity = Random.onUnitSphere * Random.Range(m_explosionMinAngularVelocity, m_explosionMaxAngularVelocity);
            }
        }

        // Physics.gravity is global, so every physics object in the scene falls slower during this
        // window, not only the debris.
        Vector3 originalGravity = Physics.gravity;
        Physics.gravity = originalGravity * m_gravityModificationFactor;
        yield return new WaitForSeconds(m_gravitySlowTime);
        Physics.gravity = originalGravity;
        if (m_ridingPerson != null) {
            m_ridingPerson.ExitExternalControlMode();
            m_ridingPerson.m_proximityTextBubbleEnabled = true;
            m_ridingPerson.RestoreRigidbodySettings();
            m_ridingPerson.m_rigidbody.velocity = Vector3.zero;
            m_ridingPerson.m_rigidbody.angularVelocity = Vector3.zero;
            m_ridingPerson.ShowScenarioTextBubble(m_ridingPerson.m_engineCrashTextBubbleDatas[Random.Range(0, m_ridingPerson.m_engineCrashTextBubbleDatas.Length)]);
            m_ridingPerson = null;
        }
        RestoreManipulatableState();
    }

    /// <summary>
    /// After an explosion, the first landing on terrain or a roughly horizontal world-bounds
    /// surface spawns a crater and explosion effect at the contact. The engine is set up with its
    /// help bubble, shown only if it is the help engine. The flag is then cleared so one explosion
    /// gives one crater.
    /// </summary>
    public void OnCollisionEnter(Collision c) {
        if (!m_shouldSpawnCrater) {
            return;
        }
        if (c.gameObject.layer != Utils.kTerrainLayerIndex && c.gameObject.layer != Utils.kWorldBoundsLayerIndex) {
            return;
        }

        // World-bounds contacts count only when the normal is within 60 degrees of vertical (|dot|
        // at least 0.5), so side walls are ignored.
        if (c.gameObject.layer == Utils.kWorldBoundsLayerIndex && Mathf.Abs(Vector3.Dot(Vector3.up, c.contacts[0].normal)) < 0.5f) {
            return;
        }

        OnPlaced();

        if (m_craterPrefab != null) {
            PrefabManager.Instance.SpawnPrefab(m_craterPrefab, c.contacts[0].point, Utils.GetOrientTowardCameraRotation(c.contacts[0].normal));
        }

        if (m_explosionVFXPrefab != null) {
            Instantiate(m_explosionVFXPrefab, c.contacts[0].point, Quaternion.identity);
        }

        m_textBubble.SetTexture(m_helpTextBubbleTexture);
        m_textBubble.SetTranslation(m_helpTranslationTerm);
        m_textBubble.FollowTarget(transform, m_textBubbleOffset);
        if (m_bShowHelpTextBubble) {
            m_textBubble.Show(0, 0, 0, null, null, null);
        }
        m_shouldSpawnCrater = false;
    }
}
