/*
 * Runs the scene-wide game session as a singleton: Awake scales the screen resolution, caches the
 * input and scenario managers, loads the UI scene additively and subscribes to gameplay events,
 * and StartGame and EndGame bracket a session that Update and LateUpdate then drive. Each
 * LateUpdate casts rays from the camera gaze and from any held touch or mouse point onto terrain,
 * grows m_worldBounds to include the hits, and eases six wall transforms toward the faces of those
 * bounds. In story mode it also spawns dig points on random terrain hits on a timer, and on a
 * longer timer refreshes spawner sparkles and logs an analytics beat. Object bubbles take their
 * contents from per-category trackers that move each entry from not spawned to spawned to
 * collected. Collected object ids and unlock ids are kept in collections that ResetGameData clears
 * for a new game.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// Expects a single live instance: Awake overwrites s_instance, and most members dereference the
/// cached managers and the serialized wall transforms without null checks.
/// </summary>
public class Game : MonoBehaviour
{
    /// <summary>
    /// Assigned only in Awake, so Instance is null for any caller that runs before this component
    /// has woken.
    /// </summary>
    private static Game s_instance;

    /// <summary>
    /// Both managers are found once in Awake with FindObjectOfType and never refreshed, so they
    /// must already exist in the loaded scene at that point.
    /// </summary>
    private PlayerInputManager m_playerInputManager;
    private ScenarioManager m_scenarioManager;

    #region Fields
    [Tooltip("Whether or not to show the FPS display")]
	public bool m_showFPS = false;
    /// <summary>
    /// Exponential moving average of the frame time that Update uses to smooth the FPS and
    /// millisecond readouts.
    /// </summary>
    private float m_fpsDeltaTime;
    private float m_msec;
    private float m_fps;

    [Tooltip("Time in seconds between digpoint spawns")]
    public float m_digPointSpawnTime = 10f;

    [Tooltip("Whether or not digpoint should appear randomly")]
    public bool m_shouldSpawnDigPoints;
    [Tooltip("Max number of digpoints allowed in the environment")]
    public int m_maxDigPoints = 20;
    /// <summary>
    /// Counts down only while fewer than m_maxDigPoints dig points exist; it is not reduced while
    /// the cap is reached.
    /// </summary>
    private float m_digPointSpawnTimer = 0f;
    [Tooltip("Set of prefabs to randomly choose when spawning digpoints")]
    public GameObject[] m_digPointPrefabs;
    /// <summary>
    /// Tracks spawned dig points; destroyed ones compare equal to null in Unity and are pruned each
    /// story Update and on DigPointDestroyed.
    /// </summary>
    private List<GameObject> m_digPoints = new List<GameObject>();

    [Tooltip("Prefab used to spawn object bubbles")]
    public GameObject m_objectBubblePrefab;
    [Tooltip("Data describing what each object bubble category can spawn")]
    public ObjectBubbleSpawnOrderData[] m_objectBubbleSpawnOrderDatas;
    [Tooltip("Data describing a set of fallback objects to spawn at random once an object bubble spawn order category is exhausted")]
    public ObjectBubbleSpawnOrderData m_randomizeObjectBubbleData;
    [Tooltip("Default sparkle VFX prefab to add to objects that do not define their own sparkles")]
    public GameObject m_defaultSparklesPrefab;
    [Tooltip("Time in seconds between each refresh of the sparkle state to help indicate available actions to players, also used for the game beat analytics time")]
    public float m_availableItemDetectionTime = 60f;
    /// <summary>
    /// Accumulates time in story mode; DetectAvailableItems resets it to zero each time it reaches
    /// m_availableItemDetectionTime.
    /// </summary>
    private float m_availableItemDetectionTimer = 0f;

    [Tooltip("Parent world object that holds all the world bounds")]
    public GameObject m_worldBoundsGroup;
    [Tooltip("Transform controlling the positve X world bound")]
    public Transform m_xPositiveWorldBounds;
    [Tooltip("Transform controlling the negative X world bound")]
    public Transform m_xNegativeWorldBounds;
    [Tooltip("Transform controlling the positve Y world bound")]
    public Transform m_yPositiveWorldBounds;
    [Tooltip("Transform controlling the negative Y world bound")]
    public Transform m_yNegativeWorldBounds;
    [Tooltip("Transform controlling the positve Z world bound")]
    public Transform m_zPositiveWorldBounds;
    [Tooltip("Transform controlling the negative Z world bound")]
    public Transform m_zNegativeWorldBounds;
    [Tooltip("Texture to display on world bounds during daytime lighting")]
    public Texture m_defaultWorldBoundsTexture;
    [Tooltip("Texture to display on world bounds during nighttime lighting")]
    public Texture m_nightTimeWorldBoundsTexture;
    /// <summary>
    /// Filled once in Awake from the bounds group's children; the fade and texture methods write to
    /// each renderer's material, and the fade coroutine reads its starting value from the first
    /// entry, so the group needs at least one renderer.
    /// </summary>
    private Renderer[] m_worldBoundsRenderers;
    [Tooltip("Space in unity units to separate the world bounds from the generated terrain to prevent z fighting")]
    public float m_worldBoundsBuffer = 0.01f;
    [Tooltip("Scalar that affects the lerp speed for world bounds")]
    public float m_worldBoundsTransitionSpeed = 2f;
    [Tooltip("Starting world bound positions")]
    public Vector3 m_initialCameraBoundsExtents = Vector3.one;
    [Tooltip("Buffer area around the player camera used to calculate world bounds")]
    public Vector3 m_cameraBoundsExtents = new Vector3(1f, 0.1f, 1f);
    [Tooltip("Time in seconds world bounds should fade in when the game starts")]
    public float m_worldBoundsFadeInTime = 3f;
    [Tooltip("Max distance that world bounds will show away from the player's position during room scan")]
    public float m_roomScanWorldBoundsFadeMax = 10f;
    [Tooltip("Max distance that world bounds will show away from the player's position during gameplay")]
    public float m_gameplayWorldBoundsFadeMax = .5f;
    [Tooltip("Bounds used to keep track of the calculated world bound positions")]
    public Bounds m_worldBounds = new Bounds();
    /// <summary>
    /// Recomputed at the start of every DetermineWorldBounds, so it reflects only the current
    /// frame's gaze ray.
    /// </summary>
    protected bool m_hitTerrain;

    [Tooltip("Generic audio event to play when world objects are scaling up")]
    public AudioEventData m_growAudioEventData;
    [Tooltip("Generic audio event to play when world objects are scaling down")]
    public AudioEventData m_shrinkAudioEventData;
    [Tooltip("Generic audio event to play when the player is interacting with an object or UI")]
    public AudioEventData m_genericInteractionAudioEventData;
    [Tooltip("Generic audio event to play when the player experiences an error moment or hint")]
    public AudioEventData m_genericErrorAudioEventData;

    [Tooltip("Path container used to guide the rocket cluster around during the final scenario")]
    public PathContainer m_finalSequencePath;
    [Tooltip("Prefab used to spawn the sky hole at the end of the final scenario")]
    public GameObject m_finalHolePrefab;

    /// <summary>
    /// Gates LateUpdate's story work and the pause and resume handling; set by StartGame and
    /// cleared by EndGame.
    /// </summary>
    protected bool m_gameStarted;
    public GameMode m_currentGameMode = GameMode.None;
    /// <summary>
    /// Replaced with a new dictionary by ResetGameData, so references handed out earlier through
    /// the property go stale after a new game.
    /// </summary>
    private Dictionary<ObjectBubbleSpawnOrderData.Category, ObjectBubbleSpawnOrderTracker> m_objectBubbleSpawnOrderMapping = new Dictionary<ObjectBubbleSpawnOrderData.Category, ObjectBubbleSpawnOrderTracker>();

    [Tooltip("Set of all objects the player has collected or encountered during their game session")]
    public HashSet<int> m_collectedObjects = new HashSet<int>();
    [Tooltip("Set of world object data that represents all possible objects that can be collected in the game")]
    public ObjectMenuData[] m_allObjectCollectionDatas;
    [Tooltip("Set of gameplay events that ")]
    public List<GameplayEventId> m_unlockIds = new List<GameplayEventId>();

    /// <summary>
    /// Holds the story collection set while debug mode swaps in a full one; it stores the set
    /// object itself, not a copy.
    /// </summary>
    protected HashSet<int> m_debugCachedStoryCollectedObjects = new HashSet<int>();

    [Tooltip("Height resolution to use when using the hardware resolution scaling")]
    public float m_desiredResolutionHeight = 1080f;
    [HideInInspector]
    public int m_screenWidth = 1920;
    [HideInInspector]
    public int m_screenHeight = 1080;
    [Tooltip("Desired refresh rate used when setting the hardware resolution scaling")]
    public int m_screenRefreshRate = 60;

    [Tooltip("Terrain texture to use during the room scan phase")]
    public Material m_roomScanTerrainTexture;
    [Tooltip("Terrain texture to use during initial gameplay")]
    public Material m_gameplayTerrainTexture;

    /// <summary>
    /// Handle of the running fade so a new fade request can stop the previous one before both write
    /// _FadeEnd.
    /// </summary>
    private Coroutine m_worldBoundsFadeCoroutine;
    #endregion

    #region Properties
    public static Game Instance
    {
        get
        {
            return s_instance;
        }
    }

    public PlayerInputManager PlayerInputManager
    {
        get 
        {
            return m_playerInputManager;
        }
    }

    public ScenarioManager ScenarioManager
    {
        get
        {
            return m_scenarioManager;
        }
    }

    /// <summary>
    /// Reciprocal of the smoothed frame time, updated every Update.
    /// </summary>
    public float FPS
    {
        get
        {
            return m_fps;
        }
    }

    public bool HitTerrain
    {
        get
        {
            return m_hitTerrain;
        }
    }

    public bool GameStarted
    {
        get
        {
            return m_gameStarted;
        }
    }

    public bool IsSandboxMode
    {
        get
        {
            return m_currentGameMode == GameMode.Sandbox;
        }
    }

    /// <summary>
    /// Exposes the live dictionary; callers can mutate trackers through it.
    /// </summary>
    public Dictionary<ObjectBubbleSpawnOrderData.Category, ObjectBubbleSpawnOrderTracker> ObjectBubbleSpawnOrderMapping
    {
        get
        {
            return m_objectBubbleSpawnOrderMapping;
        }
    }
    #endregion

    #region Unity Methods
    /// <summary>
    /// Order matters here: the singleton is assigned before the UI scene loads and before handlers
    /// are registered, and the bounds renderers are cached only after the group is activated so
    /// inactive children are not skipped.
    /// </summary>
    private void Awake()
    {
        AnalyticsManager.Instance.LogAppStart();

        // Disable sleep timeout
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // We scale the screen resolution because Android and iOS devices are so powerful compared to PC's... we use a fixed resolution height that was deemed good during testing
        float desiredResolutionAspect = m_desiredResolutionHeight / Screen.height;
        // The scale factor is the desired height over the real height; for example a 2560x1440
        // screen gives 1080/1440 = 0.75 and a 1920x1080 target, while a screen already 1080 high
        // keeps its size.
        m_screenWidth = Mathf.CeilToInt(Screen.width * desiredResolutionAspect);
        m_screenHeight = Mathf.CeilToInt(Screen.height * desiredResolutionAspect);

        // Requests fullscreen at the scaled size with the configured refresh rate.
        Screen.SetResolution(m_screenWidth, m_screenHeight, true, m_screenRefreshRate);

        s_instance = this;

        m_playerInputManager = FindObjectOfType<PlayerInputManager>();
        m_scenarioManager = FindObjectOfType<ScenarioManager>();

        // Load up the UI
        SceneManager.LoadScene("MainUI", LoadSceneMode.Additive);

        // Make sure world bounds are always around so its consistent with Unity editor animations while lerping is running
        m_worldBoundsGroup.SetActive(true);
        // Non-override merge against the default zero-size bounds at the origin, so this leaves
        // the bounds at that point and only runs UpdateFinalSequencePath.
        UpdateBounds(m_worldBounds.min, m_worldBounds.max, false);
        m_worldBoundsRenderers = m_worldBoundsGroup.GetComponentsInChildren<Renderer>();

        // Each registration here is paired with an Unregister in OnDestroy; add or remove them
        // together so the manager is not left holding handlers of a destroyed instance.
        GameplayEventManager.Register(GameplayEventId.IntroCompleted, OnIntroCompleted);
        GameplayEventManager.Register(GameplayEventId.WorldObjectPlaced, RegisterObjectToCollection);
        GameplayEventManager.Register(GameplayEventId.WorldObjectCompleted, RegisterObjectToCollection);
        GameplayEventManager.Register(GameplayEventId.EnableDebugMode, OnDebugModeEnabled);
        GameplayEventManager.Register(GameplayEventId.DisableDebugMode, OnDebugModeDisabled);
        GameplayEventManager.Register(GameplayEventId.DigPointDestroyed, OnDigPointDestroyed);
        GameplayEventManager.Register(GameplayEventId.UnlockGrowRay, OnGrowRayUnlock);
        GameplayEventManager.Register(GameplayEventId.UnlockShrinkRay, OnShrinkRayUnlock);
        // All four engine crash events share one handler, which takes the unlock id from the
        // dispatched engine rather than from the event.
        GameplayEventManager.Register(GameplayEventId.UnlockSandyEngineCrashDialog, OnEngineCrashDialogUnlock);
        GameplayEventManager.Register(GameplayEventId.UnlockIcyEngineCrashDialog, OnEngineCrashDialogUnlock);
        GameplayEventManager.Register(GameplayEventId.UnlockPoopyEngineCrashDialog, OnEngineCrashDialogUnlock);
        GameplayEventManager.Register(GameplayEventId.UnlockLegendaryEngineCrashDialog, OnEngineCrashDialogUnlock);
        GameplayEventManager.Register(GameplayEventId.LightingChangedToNight, OnLightingChangedToNight);
        GameplayEventManager.Register(GameplayEventId.LightingChangedToDefault, OnLightingChangedToDefault);
        // Day lighting reuses the default handler, so day and default show the same wall texture.
        GameplayEventManager.Register(GameplayEventId.LightingChangedToDay, OnLightingChangedToDefault);
        GameplayEventManager.Register(GameplayEventId.PlayerMechStarted, OnPlayerMechStarted);
    }

    private void OnDestroy()
    {
        // Mirrors the registrations in Awake with the same handler methods.
        GameplayEventManager.Unregister(GameplayEventId.IntroCompleted, OnIntroCompleted);
        GameplayEventManager.Unregister(GameplayEventId.WorldObjectPlaced, RegisterObjectToCollection);
        GameplayEventManager.Unregister(GameplayEventId.WorldObjectCompleted, RegisterObjectToCollection);
        GameplayEventManager.Unregister(GameplayEventId.EnableDebugMode, OnDebugModeEnabled);
        GameplayEventManager.Unregister(GameplayEventId.DisableDebugMode, OnDebugModeDisabled);
        GameplayEventManager.Unregister(GameplayEventId.DigPointDestroyed, OnDigPointDestroyed);
        GameplayEventManager.Unregister(GameplayEventId.UnlockGrowRay, OnGrowRayUnlock);
        GameplayEventManager.Unregister(GameplayEventId.UnlockShrinkRay, OnShrinkRayUnlock);
        GameplayEventManager.Unregister(GameplayEventId.UnlockSandyEngineCrashDialog, OnEngineCrashDialogUnlock);
        GameplayEventManager.Unregister(GameplayEventId.UnlockIcyEngineCrashDialog, OnEngineCrashDialogUnlock);
        GameplayEventManager.Unregister(GameplayEventId.UnlockPoopyEngineCrashDialog, OnEngineCrashDialogUnlock);
        GameplayEventManager.Unregister(GameplayEventId.UnlockLegendaryEngineCrashDialog, OnEngineCrashDialogUnlock);
        GameplayEventManager.Unregister(GameplayEventId.LightingChangedToNight, OnLightingChangedToNight);
        GameplayEventManager.Unregister(GameplayEventId.LightingChangedToDefault, OnLightingChangedToDefault);
        GameplayEventManager.Unregister(GameplayEventId.LightingChangedToDay, OnLightingChangedToDefault);
        GameplayEventManager.Unregister(GameplayEventId.PlayerMechStarted, OnPlayerMechStarted);
    }

    /// <summary>
    /// Unity calls this with true when the app goes to the background and false when it returns.
    /// </summary>
    protected void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            OnPause();
        }
        else
        {
            OnResume();
        }
    }

    /// <summary>
    /// Does nothing in the editor or before a session has started; shooter sessions are not
    /// autosaved but are still logged as closed.
    /// </summary>
    protected void OnPause()
    {
        if (!Application.isEditor && GameStarted)
        {
            if (m_currentGameMode != GameMode.Shooter)
            {
                TangoWoorldSaveManager.Instance.DoAutoSave();
            }

            AnalyticsManager.Instance.LogGameClosed();
        }
    }

    /// <summary>
    /// Shooter mode restarts its scenario in place; every other mode tears the session down with
    /// EndGame and then either reloads the last autosave or returns to the title screen.
    /// </summary>
    protected void OnResume()
    {
        if (!Application.isEditor && GameStarted)
        {
            if (m_currentGameMode == GameMode.Shooter)
            {
                // Destroy all mesh chunks so game looks clean when resuming
                TangoAccessor.Instance.TangoDynamicMesh.Clear();

                // Only restart shooter scenario if in the middle of playing it
                UIManager.Instance.RestartShooterScenario();
            }
            else
            {
                // EndGame clears m_gameStarted and world objects before the reload, so the loaded
                // save starts from an empty world.
                EndGame();

                // Destroy all mesh chunks so game looks clean when resuming
                TangoAccessor.Instance.TangoDynamicMesh.Clear();

                // We hide all the UI so the percent demo fades in after native loads
                UIManager.Instance.HideTextBubble();
                // Hides the HUD using the two boolean flags as given; what they select is decided
                // by UIManager.
                UIManager.Instance.HideHintBubble();
                UIManager.Instance.HideHUD(true, true);

                // With no autosave on record there is nothing to restore, so the player is sent
                // back to the title.
                if (TangoWoorldSaveManager.Instance.LastAutoSaveData != null)
                {
                    // No need to load any objects initially when starting up the app, will regen at the loaded camera position
                    UIManager.Instance.m_loadGameOverlay.Load(TangoWoorldSaveManager.Instance.LastAutoSaveData);
                }
                else
                {
                    // Returns to the title with false and a zero value, left to UIManager to
                    // interpret.
                    UIManager.Instance.QuitToTitle(false, 0f);
                }
            }
        }
    }

    private void Update()
    {
        // Moves the average 10% of the way toward the latest frame time; for example an average of
        // 0.020 s and a 0.030 s frame give 0.021 s, so about 47.6 FPS.
        m_fpsDeltaTime += (Time.deltaTime - m_fpsDeltaTime) * 0.1f;
        m_msec = m_fpsDeltaTime * 1000f;
        m_fps = 1f / m_fpsDeltaTime;

        // Only story mode has per-frame work; dig points also wait for the intro to complete,
        // which sets m_shouldSpawnDigPoints.
        switch (m_currentGameMode)
        {
            case GameMode.Story:
                if (m_shouldSpawnDigPoints)
                {
                    UpdateDigPointSpawning();
                }
                break;
            case GameMode.Shooter:
                break;
        }
    }

    /// <summary>
    /// Bounds are gathered and walls eased every frame, even before a game starts, so the walls
    /// follow the camera during room scanning; per-mode work waits for StartGame.
    /// </summary>
    private void LateUpdate()
    {
        // Must run before the parameterless UpdateBounds so the walls ease toward this frame's
        // grown bounds.
        DetermineWorldBounds();
        UpdateBounds();

        if (!m_gameStarted)
        {
            return;
        }

        switch (m_currentGameMode)
        {
            case GameMode.Story:
                DetectAvailableItems();
                break;
            case GameMode.Shooter:
                break;
        }
    }
    #endregion

    #region Start Methods
    /// <summary>
    /// Every m_availableItemDetectionTime seconds, refreshes sparkles on every ObjectBubbleSpawner
    /// in the world and logs one beat listing their names.
    /// </summary>
    private void DetectAvailableItems()
    {
        // Used for the analytics and periodic sparkles to show what can be collected/placed/destroyed...
        m_availableItemDetectionTimer += Time.deltaTime;
        if (m_availableItemDetectionTimer >= m_availableItemDetectionTime)
        {
            // Resets to zero rather than subtracting the interval, so any time past the threshold
            // is dropped.
            m_availableItemDetectionTimer = 0f;

            // A set so spawners sharing a display name are reported once in the beat.
            HashSet<string> beatData = new HashSet<string>();
            foreach (KeyValuePair<int, BaseWorldObject> entry in BaseWorldObject.AllWorldObjects)
            {
                ObjectBubbleSpawner spawner = entry.Value as ObjectBubbleSpawner;
                if (spawner == null)
                {
                    continue;
                }

                spawner.UpdateSparkleState();

                // Log a beat if they have objects to collect
                if (spawner.m_objectMenuEntryData != null && !string.IsNullOrEmpty(spawner.m_objectMenuEntryData.m_displayName))
                {
                    beatData.Add(spawner.m_objectMenuEntryData.m_displayName);
                }
                else
                {
                    beatData.Add(spawner.name);
                }
            }

            if (beatData.Count > 0)
            {
                // Joined in the set's enumeration order, for example two spawners give
                // "name1,name2"; no beat is logged when no spawner exists.
                string[] ids = new string[beatData.Count];
                beatData.CopyTo(ids);
                AnalyticsManager.Instance.LogBeat("interactables", String.Join(",", ids));
            }
        }
    }
    #endregion

    #region End Methods
    /// <summary>
    /// Snaps the bounds to a box centred on the camera with m_initialCameraBoundsExtents as
    /// half-size, and the override path moves the walls there at once instead of easing.
    /// </summary>
    public void ResetBounds()
    {
        m_worldBounds.center = Camera.main.transform.position;
        m_worldBounds.extents = m_initialCameraBoundsExtents;
        UpdateBounds(m_worldBounds.min, m_worldBounds.max, true);
    }

    /// <summary>
    /// Starts or resumes a session; a new game resets water, bubble trackers, collection and
    /// unlocks, scenario and inventory, while a loaded game keeps the state already restored.
    /// </summary>
    public void StartGame(GameMode gameMode, bool isNewGame = true)
    {
        m_playerInputManager.m_targetingIndicator.gameObject.SetActive(true);

        // Save to PlayerPref since this is literally the only time we know the user actually completed the intro
        TangoWoorldSaveManager.Instance.SaveIntroCompleted();

        m_gameStarted = true;
        // Dig point spawning waits a full interval after start rather than spawning at once.
        m_digPointSpawnTimer = m_digPointSpawnTime;

        // Set this before reseting the world so we can set correct state
        m_currentGameMode = gameMode;

        if (isNewGame)
        {
            // The mode is already set at this point, so these resets can read IsSandboxMode.
            WaterLevelManager.Instance.Reset();

            ResetGameData();

            // Start the first state of the story
            m_scenarioManager.Reset();

            // Reset the inventory on brand new games
            UIManager.Instance.m_inventory.Reset();
        }

        // Make sure we restore default lighting
        GameplayEventManager.Dispatch(GameplayEventId.LightingChangedToDefault);
        // Sandbox is always disabled first and then re-enabled only for sandbox, so listeners
        // never keep sandbox state from a previous session.
        GameplayEventManager.Dispatch(GameplayEventId.DisableSandboxMode);

        switch (m_currentGameMode)
        {
            case GameMode.Story:
                break;

            case GameMode.Sandbox:
                GameplayEventManager.Dispatch(GameplayEventId.EnableSandboxMode);
                break;

            case GameMode.Shooter:
                break;
        }

        // The recorder is shown only once the title overlay has been viewed.
        UIManager.Instance.m_gameplayRecorder.gameObject.SetActive(TangoWoorldSaveManager.Instance.HasViewedTitleOverlay());
        GameplayEventManager.Dispatch(GameplayEventId.GameStarted);
    }

    /// <summary>
    /// Rebuilds one tracker per configured spawn order with every entry back to not spawned;
    /// Dictionary.Add throws if two datas share a category, so categories must be distinct.
    /// </summary>
    public void ResetGameData()
    {
        // Reset what objects should be/have spawned for this session
        m_objectBubbleSpawnOrderMapping = new Dictionary<ObjectBubbleSpawnOrderData.Category, ObjectBubbleSpawnOrderTracker>();
        ObjectBubbleSpawnOrderTracker tracker;
        for (int i = 0, length = m_objectBubbleSpawnOrderDatas.Length; i < length; ++i)
        {
            tracker = new ObjectBubbleSpawnOrderTracker();
            tracker.Init(m_objectBubbleSpawnOrderDatas[i]);
            m_objectBubbleSpawnOrderMapping.Add(tracker.Data.m_category, tracker);
        }

        m_collectedObjects.Clear();
        m_unlockIds.Clear();
    }

    public void HideWorldBounds()
    {
        m_worldBoundsGroup.SetActive(false);
    }

    /// <summary>
    /// Fades the wall shader's _FadeEnd distance out to the room scan range over
    /// m_worldBoundsFadeInTime and swaps the terrain to its scan material.
    /// </summary>
    public void WorldBoundsFadeToRoomScanDistance(bool optStartFromZero = true)
    {
        if (m_worldBoundsFadeCoroutine != null)
        {
            StopCoroutine(m_worldBoundsFadeCoroutine);
        }

        m_worldBoundsGroup.SetActive(true);

        if (optStartFromZero)
        {
            // When starting from zero, every renderer is set to a zero fade distance first, so the
            // coroutine reads zero as its starting point.
            for (int i = 0, length = m_worldBoundsRenderers.Length; i < length; ++i)
            {
                m_worldBoundsRenderers[i].material.SetFloat("_FadeEnd", 0f);
            }
        }

        TangoAccessor.Instance.TangoDynamicMesh.SetMaterial(m_roomScanTerrainTexture);
        m_worldBoundsFadeCoroutine = StartCoroutine(WorldBoundsFadeTo(m_roomScanWorldBoundsFadeMax, m_worldBoundsFadeInTime));
    }

    /// <summary>
    /// Same as the room scan fade but targets the shorter gameplay distance over the coroutine's
    /// default one second, using the gameplay terrain material.
    /// </summary>
    public void WorldBoundsFadeToGameplayDistance(bool optStartFromZero = true)
    {
        if (m_worldBoundsFadeCoroutine != null)
        {
            StopCoroutine(m_worldBoundsFadeCoroutine);
        }

        m_worldBoundsGroup.SetActive(true);

        if (optStartFromZero)
        {
            for (int i = 0, length = m_worldBoundsRenderers.Length; i < length; ++i)
            {
                m_worldBoundsRenderers[i].material.SetFloat("_FadeEnd", 0f);
            }
        }

        TangoAccessor.Instance.TangoDynamicMesh.SetMaterial(m_gameplayTerrainTexture);
        m_worldBoundsFadeCoroutine = StartCoroutine(WorldBoundsFadeTo(m_gameplayWorldBoundsFadeMax));
    }

    /// <summary>
    /// Interpolates _FadeEnd from the first renderer's current value to fadeMaxDist; for example
    /// starting at 0 toward 10 over 3 s, a frame at 1.5 s sets 5.
    /// </summary>
    private System.Collections.IEnumerator WorldBoundsFadeTo(float fadeMaxDist, float time = 1f)
    {
        float timer = 0f;
        float startDist = m_worldBoundsRenderers[0].material.GetFloat("_FadeEnd");
        while (timer < time)
        {
            for (int i = 0, length = m_worldBoundsRenderers.Length; i < length; ++i)
            {
                m_worldBoundsRenderers[i].material.SetFloat("_FadeEnd", Mathf.Lerp(startDist, fadeMaxDist, timer / time));
            }

            // Time is added after the frame ends, so the first frame always writes the start
            // value, and the loop exits once the summed frame times reach the duration.
            yield return new WaitForEndOfFrame();
            timer += Time.deltaTime;
        }

        // Writes the exact target after the loop, since the last lerp step falls short of t = 1.
        for (int i = 0, length = m_worldBoundsRenderers.Length; i < length; ++i)
        {
            m_worldBoundsRenderers[i].material.SetFloat("_FadeEnd", fadeMaxDist);
        }
    }

    /// <summary>
    /// Passes the position to the wall shader on every renderer; it has no effect on bounds or
    /// spawning.
    /// </summary>
    public void UpdateWorldBoundsTargetingPos(Vector3 worldPos)
    {
        for (int i = 0, length = m_worldBoundsRenderers.Length; i < length; ++i)
        {
            m_worldBoundsRenderers[i].material.SetVector("_TargetingPosition", worldPos);
        }
    }

    /// <summary>
    /// Tears down the session: resets water and scenario, stops dig spawning, clears world objects
    /// and the terrain mesh, hides the targeting indicator and walls, then dispatches GameEnded
    /// after m_gameStarted is cleared.
    /// </summary>
    public void EndGame()
    {
        WaterLevelManager.Instance.Reset();

        // Hide the scenario indicators
        m_scenarioManager.SetActiveScenarioState(null);

        // Reset spawning
        m_shouldSpawnDigPoints = false;
        // Also resets the countdown so a later StartGame begins from a full interval.
        m_digPointSpawnTimer = m_digPointSpawnTime;

        // Clear out all world data
        TangoWoorldSaveManager.Instance.ClearAllWorldObjects();

        // Reset any mesh updates
        TangoAccessor.Instance.TangoDynamicMesh.Clear();

        // Hide any world object utilities
        m_playerInputManager.m_targetingIndicator.gameObject.SetActive(false);

        // Reset world bounds
        m_worldBoundsGroup.SetActive(false);

        // Reset state
        m_gameStarted = false;
        GameplayEventManager.Dispatch(GameplayEventId.GameEnded);
    }
    #endregion

    #region Update Methods
    /// <summary>
    /// Builds this frame's box around the camera, grows it with the terrain point under the gaze
    /// and under each held touch or the held mouse, then merges it into m_worldBounds through the
    /// grow-only path.
    /// </summary>
    private void DetermineWorldBounds()
    {
        m_hitTerrain = false;
        Vector3 playerHeadPos = Camera.main.transform.position;
        // The vector is passed as the Bounds size argument, so the box reaches half of each
        // component on either side of the head, for example 0.5 x 0.05 x 0.5 with the default
        // value.
        Bounds worldBounds = new Bounds(playerHeadPos, m_cameraBoundsExtents);

        Ray playerHeadRay = new Ray(playerHeadPos, Camera.main.transform.forward);
        RaycastHit rayHit;
        // Unlimited distance against the terrain mask only; a miss leaves m_hitTerrain false.
        if (Physics.Raycast(playerHeadRay, out rayHit, float.PositiveInfinity, Utils.kTerrainOnlyLayerMask))
        {
            worldBounds.Encapsulate(rayHit.point);
            m_hitTerrain = true;
        }

        // Update world bounds any mesh we are currently looking at... is this too expensive?
        if (Application.isMobilePlatform)
        {
            // Can have multiple touches at a time
            using (var enumerator = m_playerInputManager.TouchInputs.GetEnumerator())
            {
                // Only touches with a positive hold timer add their terrain hit; each held touch
                // can widen the box.
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.Value.m_inputHoldTimer > 0f && Physics.Raycast(Camera.main.ScreenPointToRay(enumerator.Current.Value.m_currentPosition), out rayHit, float.PositiveInfinity, Utils.kTerrainOnlyLayerMask))
                    {
                        worldBounds.Encapsulate(rayHit.point);
                    }
                }
            }
        }
        else if (m_playerInputManager.MouseInput.m_inputHoldTimer > 0f && Physics.Raycast(Camera.main.ScreenPointToRay(m_playerInputManager.MouseInput.m_currentPosition), out rayHit, float.PositiveInfinity, Utils.kTerrainOnlyLayerMask))
        {
            worldBounds.Encapsulate(rayHit.point);
        }

        // Non-override merge, so the box can only widen m_worldBounds and never shrinks it.
        UpdateBounds(worldBounds.min, worldBounds.max);
    }

    /// <summary>
    /// With optOverride the bounds are replaced and the walls jump to the new faces; without it the
    /// bounds only grow, for example existing min (-1,0,-1) merged with min (-2,0.5,0) becomes
    /// (-2,0,-1).
    /// </summary>
    public void UpdateBounds(Vector3 min, Vector3 max, bool optOverride = false)
    {
        // Update singleton reference to current world bounds
        if (optOverride)
        {
            m_worldBounds.SetMinMax(min, max);
            UpdateFinalSequencePath();

            // Each wall sits on its own axis at the face plus or minus m_worldBoundsBuffer, with
            // its other coordinates set to zero.
            m_xNegativeWorldBounds.position = Vector3.right * (min.x - m_worldBoundsBuffer);
            m_yNegativeWorldBounds.position = Vector3.up * (min.y - m_worldBoundsBuffer);
            m_zNegativeWorldBounds.position = Vector3.forward * (min.z - m_worldBoundsBuffer);

            m_xPositiveWorldBounds.position = Vector3.right * (max.x + m_worldBoundsBuffer);
            m_yPositiveWorldBounds.position = Vector3.up * (max.y + m_worldBoundsBuffer);
            m_zPositiveWorldBounds.position = Vector3.forward * (max.z + m_worldBoundsBuffer);
        }
        else
        {
            // Update singleton reference to current world bounds
            Vector3 newMin = m_worldBounds.min;
            Vector3 newMax = m_worldBounds.max;

            // Update min bounds
            if (min.x <= newMin.x)
            {
                newMin.x = min.x;
            }
            if (min.y <= newMin.y)
            {
                newMin.y = min.y;
            }
            if (min.z <= newMin.z)
            {
                newMin.z = min.z;
            }

            // Update max bounds
            if (max.x >= newMax.x)
            {
                newMax.x = max.x;
            }
            if (max.y >= newMax.y)
            {
                newMax.y = max.y;
            }
            if (max.z >= newMax.z)
            {
                newMax.z = max.z;
            }

            m_worldBounds.SetMinMax(newMin, newMax);
            UpdateFinalSequencePath();
        }
    }

    /// <summary>
    /// Keeps the final sequence path centred on the bounds and scaled to half their extents, so it
    /// follows every bounds change.
    /// </summary>
    public void UpdateFinalSequencePath()
    {
        m_finalSequencePath.transform.position = m_worldBounds.center;
        m_finalSequencePath.transform.localScale = m_worldBounds.extents * .5f;
    }

    /// <summary>
    /// Eases every wall toward its face each frame with factor Time.deltaTime times
    /// m_worldBoundsTransitionSpeed; at 60 FPS and speed 2 each step covers about 3.3% of the
    /// remaining gap.
    /// </summary>
    public void UpdateBounds()
    {
        Vector3 min = m_worldBounds.min;
        Vector3 max = m_worldBounds.max;

        m_xNegativeWorldBounds.position = Vector3.Lerp(m_xNegativeWorldBounds.position, Vector3.right * (min.x - m_worldBoundsBuffer), Time.deltaTime * m_worldBoundsTransitionSpeed);
        m_yNegativeWorldBounds.position = Vector3.Lerp(m_yNegativeWorldBounds.position, Vector3.up * (min.y - m_worldBoundsBuffer), Time.deltaTime * m_worldBoundsTransitionSpeed);
        m_zNegativeWorldBounds.position = Vector3.Lerp(m_zNegativeWorldBounds.position, Vector3.forward * (min.z - m_worldBoundsBuffer), Time.deltaTime * m_worldBoundsTransitionSpeed);

        m_xPositiveWorldBounds.position = Vector3.Lerp(m_xPositiveWorldBounds.position, Vector3.right * (max.x + m_worldBoundsBuffer), Time.deltaTime * m_worldBoundsTransitionSpeed);
        m_yPositiveWorldBounds.position = Vector3.Lerp(m_yPositiveWorldBounds.position, Vector3.up * (max.y + m_worldBoundsBuffer), Time.deltaTime * m_worldBoundsTransitionSpeed);
        m_zPositiveWorldBounds.position = Vector3.Lerp(m_zPositiveWorldBounds.position, Vector3.forward * (max.z + m_worldBoundsBuffer), Time.deltaTime * m_worldBoundsTransitionSpeed);
    }

    /// <summary>
    /// Swaps the main texture on every wall renderer's material; the default handler below reverses
    /// it.
    /// </summary>
    private void OnLightingChangedToNight(object obj = null)
    {
        for (int i = 0, length = m_worldBoundsRenderers.Length; i < length; ++i)
        {
            m_worldBoundsRenderers[i].material.mainTexture = m_nightTimeWorldBoundsTexture;
        }
    }

    private void OnLightingChangedToDefault(object obj = null)
    {
        for (int i = 0, length = m_worldBoundsRenderers.Length; i < length; ++i)
        {
            m_worldBoundsRenderers[i].material.mainTexture = m_defaultWorldBoundsTexture;
        }
    }

    /// <summary>
    /// Prunes destroyed dig points first so the cap counts only live ones, then fires at most one
    /// spawn attempt per elapsed interval.
    /// </summary>
    private void UpdateDigPointSpawning()
    {
        m_digPoints.RemoveAll(digPoint => digPoint == null);
        if (m_digPoints.Count >= m_maxDigPoints)
        {
            return;
        }

        m_digPointSpawnTimer -= Time.deltaTime;
        // The timer is reset before the attempt, so a failed attempt still waits a full interval
        // before the next one.
        if (m_digPointSpawnTimer <= 0f)
        {
            m_digPointSpawnTimer = m_digPointSpawnTime;
            AttemptToSpawnDigPoint();
        }
    }

    /// <summary>
    /// Removes the destroyed dig point's GameObject at once rather than waiting for the next prune;
    /// payloads that are not a DigPoint are ignored.
    /// </summary>
    private void OnDigPointDestroyed(object obj)
    {
        DigPoint digPoint = obj as DigPoint;
        if (digPoint != null)
        {
            m_digPoints.Remove(digPoint.gameObject);
        }
    }

    /// <summary>
    /// Casts from the camera in up to 50 random directions and spawns one random prefab at the
    /// first acceptable terrain hit, aligned to the surface normal; if every try fails nothing
    /// spawns.
    /// </summary>
    private void AttemptToSpawnDigPoint()
    {
        Ray spawnRay = new Ray(Camera.main.transform.position, UnityEngine.Random.onUnitSphere);
        for (int i = 0; i < 50; ++i)
        {
            // Take all results so terrain and clouds get prioritized
            RaycastHit[] hitInfo = Physics.RaycastAll(spawnRay, Mathf.Infinity, Utils.kTerrainOnlyLayerMask);
            for (int j = 0, length = hitInfo.Length; j < length; ++j)
            {
                RaycastHit info = hitInfo[j];

                // Avoid spawning on objects, but let anyone interest in holes spawn here
                BaseWorldObject worldObj = info.collider.GetComponentInParent<BaseWorldObject>();
                // Skips hits whose collider belongs to a world object.
                if (worldObj != null)
                {
                    continue;
                }

                // Keeps dig points at least one unit apart.
                if (DigPointExistsInSphere(info.point, 1f))
                {
                    continue;
                }

                GameObject digPoint = PrefabManager.Instance.SpawnPrefab(m_digPointPrefabs[UnityEngine.Random.Range(0, m_digPointPrefabs.Length)], info.point, true);
                // Points the spawned object's up axis along the surface normal.
                digPoint.transform.up = info.normal;
                m_digPoints.Add(digPoint);
                return;
            }

            // A new direction is drawn only after every hit on the current ray was rejected.
            spawnRay.direction = UnityEngine.Random.onUnitSphere;
        }
    }

    /// <summary>
    /// Inclusive radius test: a dig point exactly radius away counts as inside; destroyed entries
    /// are skipped.
    /// </summary>
    private bool DigPointExistsInSphere(Vector3 pos, float radius)
    {
        for (int i = 0, length = m_digPoints.Count; i < length; ++i)
        {
            if (m_digPoints[i] == null)
            {
                continue;
            }

            float dist = Vector3.Distance(pos, m_digPoints[i].transform.position);
            if (dist <= radius)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Counts dig points within the inclusive radius in the same way as the existence check, but
    /// totals them instead of stopping at the first.
    /// </summary>
    private int GetNumOfDigPointsAroundPos(Vector3 pos, float radius)
    {
        int numOfDigPointsAround = 0;
        for (int i = 0, length = m_digPoints.Count; i < length; ++i)
        {
            float dist = Vector3.Distance(pos, m_digPoints[i].transform.position);
            if (dist <= radius)
            {
                numOfDigPointsAround++;
            }
        }
        return numOfDigPointsAround;
    }
    #endregion
	
	#region Object Bubble Methods
    /// <summary>
    /// Takes the category's next not-yet-spawned entry in order, which the tracker also marks as
    /// spawned; when the category is unknown or exhausted, falls back to a random entry from
    /// m_randomizeObjectBubbleData.
    /// </summary>
    private ObjectMenuEntryData GetObjectBubbleObjectMenuEntryData(ObjectBubbleSpawnOrderData.Category category)
    {
        ObjectMenuEntryData menuData = null;
        ObjectBubbleSpawnOrderTracker tracker;

        if (m_objectBubbleSpawnOrderMapping.TryGetValue(category, out tracker))
        {
            menuData = tracker.GetObjectMenuEntryData();
        }

        // This will happen when a case where we don't have any objects left to collect based on the category provided or they are already spawned in the world
        if (menuData != null)
        {
            return menuData;
        }

        // Fallback and just give anything random
        return m_randomizeObjectBubbleData.GetRandomObjectMenuEntryData();
    }

    /// <summary>
    /// Instantiates the bubble, fills it from the category's spawn order, wires the caller's
    /// callbacks and then its own collection tracking, parents and places it, plays its spawn sound
    /// and announces it with ObjectBubbleSpawned.
    /// </summary>
    public ObjectBubble SpawnObjectBubble(ObjectBubbleSpawnOrderData.Category category, Vector3 pos, Quaternion rotation, Transform optParent = null, Action<ObjectBubble> optOnCollect = null, Action<ObjectBubble> optOnCollectAnimationComplete = null)
    {
        GameObject objBubbleGO = Instantiate(m_objectBubblePrefab, pos, rotation);
        ObjectBubble objBubble = objBubbleGO.GetComponent<ObjectBubble>();
        // Drawing the entry here advances the tracker, so each call uses up one entry of the
        // category's order.
        ObjectMenuEntryData entryData = GetObjectBubbleObjectMenuEntryData(category);
        objBubble.Init(entryData);

        // Add optional callback
        if (optOnCollect != null)
        {
            objBubble.RegisterOnCollectListener(optOnCollect);
        }

        if (optOnCollectAnimationComplete != null)
        {
            objBubble.RegisterOnCollectAniamtionCompleted(optOnCollectAnimationComplete);
        }

        // Add extra callbacks
        objBubble.RegisterOnCollectListener((ObjectBubble collectedBubble) =>
            {
                OnObjectBubbleCollected(category, entryData);
            });

        // A null parent places the bubble at the scene root; scale is reset to one after parenting
        // so it is one relative to the parent.
        objBubble.transform.SetParent(optParent);
        objBubble.transform.localScale = Vector3.one;

        objBubble.OnPlaced();

        // Play audio
        if (objBubble.m_objectMenuEntryData != null && objBubble.m_objectMenuEntryData.m_spawnAudioEventData != null)
        {
            AudioManager.Instance.Play(objBubble.m_objectMenuEntryData.m_spawnAudioEventData, objBubbleGO, false, -1);
        }

        // Notify others this object bubble was spawned
        GameplayEventManager.Dispatch(GameplayEventId.ObjectBubbleSpawned, objBubble);
        return objBubble;
    }

    /// <summary>
    /// Moves the first matching spawned entry of the category to collected; unknown categories are
    /// ignored.
    /// </summary>
    private void OnObjectBubbleCollected(ObjectBubbleSpawnOrderData.Category category, ObjectMenuEntryData data)
    {
        ObjectBubbleSpawnOrderTracker tracker;
        if (ObjectBubbleSpawnOrderMapping.TryGetValue(category, out tracker))
        {
            tracker.MarkAsCollected(data);
        }
    }

    /// <summary>
    /// True in sandbox, for an unknown category or for an empty order; otherwise false while any
    /// entry has not spawned.
    /// </summary>
    public bool ObjectBubbleCategoryFullySpawned(ObjectBubbleSpawnOrderData.Category category)
    {
        if (IsSandboxMode)
        {
            return true;
        }

        ObjectBubbleSpawnOrderTracker tracker;
        if (ObjectBubbleSpawnOrderMapping.TryGetValue(category, out tracker) && tracker != null)
        {
            for (int i = 0, length = tracker.States.Length; i < length; ++i)
            {
                if (tracker.States[i] == ObjectBubbleSpawnOrderTracker.TrackerState.HasNotSpawned)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Stricter than the spawned check: every entry must be collected, so a spawned but uncollected
    /// entry makes it false.
    /// </summary>
    public bool ObjectBubbleCategoryFullyCollected(ObjectBubbleSpawnOrderData.Category category)
    {
        if (IsSandboxMode)
        {
            return true;
        }

        ObjectBubbleSpawnOrderTracker tracker;
        if (ObjectBubbleSpawnOrderMapping.TryGetValue(category, out tracker) && tracker != null)
        {
            for (int i = 0, length = tracker.States.Length; i < length; ++i)
            {
                if (tracker.States[i] != ObjectBubbleSpawnOrderTracker.TrackerState.Collected)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Reports whether one position in the category's order has left the not-spawned state;
    /// sandbox, an unknown category and an index at or past the end all give true.
    /// </summary>
    public bool ObjectBubbleCategoryIndexSpawned(ObjectBubbleSpawnOrderData.Category category, int index)
    {
        if (IsSandboxMode)
        {
            return true;
        }

        ObjectBubbleSpawnOrderTracker tracker;
        // Skip this step if they have already collected all for this tipe
        if (Game.Instance.ObjectBubbleSpawnOrderMapping.TryGetValue(category, out tracker) && tracker != null && index < tracker.States.Length)
        {
            return tracker.States[index] != ObjectBubbleSpawnOrderTracker.TrackerState.HasNotSpawned;
        }

        return true;
    }

    /// <summary>
    /// Same rules as the index-spawned check but requires that position to be collected.
    /// </summary>
    public bool ObjectBubbleCategoryIndexCollected(ObjectBubbleSpawnOrderData.Category category, int index)
    {
        if (IsSandboxMode)
        {
            return true;
        }

        ObjectBubbleSpawnOrderTracker tracker;
        // Skip this step if they have already collected all for this tipe
        if (Game.Instance.ObjectBubbleSpawnOrderMapping.TryGetValue(category, out tracker) && tracker != null && index < tracker.States.Length)
        {
            return tracker.States[index] == ObjectBubbleSpawnOrderTracker.TrackerState.Collected;
        }

        return true;
    }
	#endregion

	#region Screenshot Methods
	/// <summary>
	/// Names the capture with a 14-digit timestamp to the second, so two captures in the same
	/// second share a name; the returned name is relative on mobile and a full persistentDataPath
	/// path elsewhere.
	/// </summary>
	public string TakeScreenShot()
	{
		string filename = string.Format("TangoWoorld-{0}.png", DateTime.Now.ToString("yyyyMMddHHmmss"));
		if (Application.isMobilePlatform)
		{
			Application.CaptureScreenshot(filename);
		}
		else
		{
            filename = System.IO.Path.Combine(Application.persistentDataPath, filename);
			Application.CaptureScreenshot(filename);
		}

		return filename;
	}
	#endregion
	
	#region Collect Objects
    /// <summary>
    /// Null data is ignored.
    /// </summary>
    public void RegisterObjectCollected(ObjectMenuEntryData data)
    {
        if (data == null)
        {
            return;
        }

        m_collectedObjects.Add(data.GetCollectionUnlockPrefabId());
    }

    public bool ObjectHasBeenCollectedBefore(int prefabId)
    {
        return m_collectedObjects.Contains(prefabId);
    }
    #endregion
	
	#region Unlocks
    /// <summary>
    /// Sandbox reports every unlock as held; otherwise only ids added by the unlock handlers count,
    /// until ResetGameData clears them.
    /// </summary>
    public bool HasUnlock(GameplayEventId unlockId)
    {
        if (IsSandboxMode)
        {
            return true;
        }

        return m_unlockIds.Contains(unlockId);
    }

    private void OnGrowRayUnlock(object obj)
    {
        m_unlockIds.Add(GameplayEventId.UnlockGrowRay);
    }

    private void OnShrinkRayUnlock(object obj)
    {
        m_unlockIds.Add(GameplayEventId.UnlockShrinkRay);
    }

    /// <summary>
    /// Payloads that are not a BaseEngine add nothing.
    /// </summary>
    private void OnEngineCrashDialogUnlock(object obj)
    {
        BaseEngine engine = obj as BaseEngine;
        if (engine != null)
        {
            m_unlockIds.Add(engine.m_unlockId);
        }
    }

    public void OnPlayerMechStarted(object obj)
    {
        m_unlockIds.Add(GameplayEventId.PlayerMechStarted);
    }
    #endregion
	
	#region Cheats
    /// <summary>
    /// Turns off the FPS display and puts back the collection set cached when debug mode was
    /// enabled.
    /// </summary>
    private void OnDebugModeDisabled(object obj)
    {
        m_showFPS = false;
        DebugRestoreCachedObjectCollection();
    }

    /// <summary>
    /// Turns on the FPS display and swaps in a collection containing every object, keeping the
    /// story set aside.
    /// </summary>
    private void OnDebugModeEnabled(object obj)
    {
        m_showFPS = true;
        DebugCompleteObjectCollection();
    }
	#endregion

	#region Start Methods
    /// <summary>
    /// Story mode spawns dig points only after this; EndGame turns it off again.
    /// </summary>
    private void OnIntroCompleted(object obj)
    {
        m_shouldSpawnDigPoints = true;
    }

    /// <summary>
    /// Both placing and completing a world object record its menu entry as collected; payloads that
    /// are not a BaseWorldObject are ignored.
    /// </summary>
    private void RegisterObjectToCollection(object obj)
    {
        BaseWorldObject baseWorldObject = obj as BaseWorldObject;
        if (baseWorldObject != null)
        {
            RegisterObjectCollected(baseWorldObject.m_objectMenuEntryData);
        }
    }

    /// <summary>
    /// Caching the set by reference is enough because CompleteObjectCollection assigns a new set
    /// instead of clearing the existing one.
    /// </summary>
    public void DebugCompleteObjectCollection()
    {
        // Cache normal collected objects since we will gather all objects
        m_debugCachedStoryCollectedObjects = m_collectedObjects;

        CompleteObjectCollection();
    }

    /// <summary>
    /// Registers every entry of every collection data into a new set, then has the UI refresh its
    /// menu entries.
    /// </summary>
    public void CompleteObjectCollection()
    {
        m_collectedObjects = new HashSet<int>();
        for (int i = 0, length = m_allObjectCollectionDatas.Length; i < length; ++i)
        {
            ObjectMenuData objectMenuData = m_allObjectCollectionDatas[i];
            for (int j = 0, length2 = objectMenuData.m_entries.Length; j < length2; j++)
            {
                RegisterObjectCollected(objectMenuData.m_entries[j]);
            }
        }
        UIManager.Instance.UpdateAllObjectMenuEntries();
    }

    /// <summary>
    /// Reassigns the cached set and refreshes the menus.
    /// </summary>
    public void DebugRestoreCachedObjectCollection()
    {
        m_collectedObjects = m_debugCachedStoryCollectedObjects;
        UIManager.Instance.UpdateAllObjectMenuEntries();
    }
	#endregion

	#region Audio
    public void PlayGenericInteractionAudioEvent()
    {
        if (m_genericInteractionAudioEventData != null)
        {
            AudioManager.Instance.Play(m_genericInteractionAudioEventData);
        }
    }

    public void PlayGenericErrorAudioEvent()
    {
        if (m_genericErrorAudioEventData != null)
        {
            AudioManager.Instance.Play(m_genericErrorAudioEventData);
        }
    }
    #endregion

    /// <summary>
    /// Tracks one category's spawn order with one state per entry; Init must run before any other
    /// member, since the state array is created there.
    /// </summary>
    public class ObjectBubbleSpawnOrderTracker
    {
        /// <summary>
        /// Entries only move forward from not spawned to spawned to collected; ResetGameData makes
        /// new trackers to start over.
        /// </summary>
        public enum TrackerState
        {
            HasNotSpawned,
            Spawned,
            Collected
        };

        private ObjectBubbleSpawnOrderData m_data;
        private TrackerState[] m_states;

        public ObjectBubbleSpawnOrderData Data
        {
            get
            {
                return m_data;
            }
        }

        public TrackerState[] States
        {
            get
            {
                return m_states;
            }
        }

        public void Init(ObjectBubbleSpawnOrderData data)
        {
            m_data = data;
            // New array elements take the enum's first value, so every entry starts as not
            // spawned.
            m_states = new TrackerState[m_data.m_spawnOrder.Length];
        }

        /// <summary>
        /// Returns the first not-spawned entry in configured order and marks it spawned, or null
        /// once none are left.
        /// </summary>
        public ObjectMenuEntryData GetObjectMenuEntryData()
        {
            ObjectMenuEntryData menuData = null;
            for (int i = 0, length = m_data.m_spawnOrder.Length; i < length; ++i)
            {
                if (m_states[i] == TrackerState.HasNotSpawned)
                {
                    menuData = m_data.m_spawnOrder[i];
                    m_states[i] = TrackerState.Spawned;
                    break;
                }
            }

            return menuData;
        }

        /// <summary>
        /// Marks only the first matching entry that is currently spawned; an entry that was never
        /// spawned or is already collected is left unchanged, and an order with repeated entries
        /// advances one per call.
        /// </summary>
        public void MarkAsCollected(ObjectMenuEntryData data)
        {
            for (int i = 0, length = m_data.m_spawnOrder.Length; i < length; ++i)
            {
                if (m_data.m_spawnOrder[i] == data && m_states[i] == TrackerState.Spawned)
                {
                    m_states[i] = TrackerState.Collected;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// None is the value before any StartGame; Update and LateUpdate do per-mode work only for
    /// Story.
    /// </summary>
    public enum GameMode
    {
        None = 0,
        Story,
        Sandbox,
        Shooter
    }
}
