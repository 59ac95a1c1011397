/*
 * Saves and restores a whole world session and keeps a few persistent flags. A save fills a new
 * save-data object from the current game, UI, camera, world objects and two camera captures, then
 * writes it under the world name or an autosave key; outside sandbox mode it also merges collected
 * objects into a global record. A load runs as a coroutine that resets the game, replays saved
 * state in a fixed order across several frames, rebuilds world objects and parenting, then
 * restarts the game. Saving an area description runs on a separate thread, and the save paths
 * either refuse or wait while it runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Tango;
using UnityEngine;
using UnityEngine.Serialization;

public class TangoWoorldSaveManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and never cleared, so the most recently awakened instance wins.
    /// </summary>
    private static TangoWoorldSaveManager sInstance;

    public static TangoWoorldSaveManager Instance
    {
        get
        {
            return sInstance;
        }
    }

    /// <summary>
    /// Group and key under which the cross-session collection record is written.
    /// </summary>
    public const string kGlobalGroup = "__GLOBAL__";
    public const string kGlobalSaveDataKey = "__GLOBAL_SAVE_DATA__";
    /// <summary>
    /// Autosaves use one of two fixed keys, chosen by whether the saved game was in sandbox mode,
    /// so each mode keeps a single autosave slot.
    /// </summary>
    public const string kAutoSaveName = "__AUTOSAVE__";
    public const string kAutoSaveSandboxName = "__AUTOSAVE_SB__";
    /// <summary>
    /// The flag keys below are only tested for presence in PlayerPrefs; their stored value is never
    /// read.
    /// </summary>
    public const string kIntroCompletedKey = "__INTRO_COMPLETED__";
    public const string kHasViewedTitleOverlay = "__TITLE_OVERLAY_VIEWED__";
    public const string kGameplayRecordingDiscovered = "__GAMEPLAY_RECORDING_DISCOVERED__";
    public const string kSandboxUnlockedKey = "__SANDBOX_UNLOCKED__";

    [Tooltip("Name of the current world session")]
    public string m_worldName = "MyWoorld";

    [Tooltip("Save thumbnail's width in pixels")]
    public int m_thumbnailWidth = 200;
    [Tooltip("Save thumbnail's height in pixels")]
    public int m_thumbnailHeight = 150;
    /// <summary>
    /// Render target and CPU-side read buffer for the thumbnail capture, both sized once in Awake.
    /// </summary>
    private RenderTexture m_thumbnailRenderTexture;
    private Texture2D m_thumbnailReadTexture;

    [Tooltip("Whether or not to automatically assign the width and height of the save alignment image")]
    public bool m_useScreenSizeForAlignmentImageSize = true;
    [Tooltip("Factor to multiple the alignment image size by when using screen size")]
    public float m_screenSizeAlignmentImageScaler = 1f;
    [Tooltip("Save alignment image width in pixels")]
    public int m_alignmentImageWidth = 1920;
    [Tooltip("Save alignment image height in pixels")]
    public int m_alignmentImageHeight = 1200;
    /// <summary>
    /// Render target and read buffer for the alignment capture; later edits to the size fields do
    /// not resize them.
    /// </summary>
    private RenderTexture m_alignmentImageRenderTexture;
    private Texture2D m_alignmentImageReadTexture;

    /// <summary>
    /// Data of the last manual save, last load or SetSaveData call; Load() with no name reuses it
    /// instead of reading storage.
    /// </summary>
    private TangoWoorldSaveData m_saveData;
    public TangoWoorldSaveData SaveData
    {
        get { return m_saveData; }
    }

    /// <summary>
    /// Kept apart from m_saveData, so an autosave never changes what Load() with no name restores.
    /// </summary>
    private TangoWoorldSaveData m_lastAutoSaveData;
    public TangoWoorldSaveData LastAutoSaveData
    {
        get { return m_lastAutoSaveData; }
    }

    /// <summary>
    /// Written by the background area-description thread and read by PopulateSaveData for the saved
    /// UUID.
    /// </summary>
    private AreaDescription m_areaDescription;
    public AreaDescription AreaDescription
    {
        get { return m_areaDescription; }
    }

    private Thread m_areaDescriptionSaveThread;
    public bool IsSavingAreaDescription
    {
        // True only while a thread started by SaveAreaDescription is still running.
        get { return m_areaDescriptionSaveThread != null && m_areaDescriptionSaveThread.IsAlive; }
    }

    private void Awake()
    {
        sInstance = this;
        // Render textures get a 24-bit depth buffer so the camera can depth-test while rendering
        // into them; mipmaps are off because only the top level is read back.
        m_thumbnailRenderTexture = new RenderTexture(m_thumbnailWidth, m_thumbnailHeight, 24);
        m_thumbnailRenderTexture.autoGenerateMips = false;
        m_thumbnailReadTexture = new Texture2D(m_thumbnailWidth, m_thumbnailHeight, TextureFormat.RGB24, false);

        // With the screen-size option, e.g. a 2560x1600 screen and scaler 0.5 gives 1280x800; the
        // int cast truncates any fraction.
        if (m_useScreenSizeForAlignmentImageSize)
        {
            m_alignmentImageWidth = (int)(Screen.width * m_screenSizeAlignmentImageScaler);
            m_alignmentImageHeight = (int)(Screen.height * m_screenSizeAlignmentImageScaler);
        }
        m_alignmentImageRenderTexture = new RenderTexture(m_alignmentImageWidth, m_alignmentImageHeight, 24);
        m_alignmentImageRenderTexture.autoGenerateMips = false;
        m_alignmentImageReadTexture = new Texture2D(m_alignmentImageWidth, m_alignmentImageHeight, TextureFormat.RGB24, false);
    }

    /// <summary>
    /// Renders the main camera once into renderTexture, copies a width by height region starting at
    /// the origin into readTexture and returns it as PNG bytes. The region must fit both textures,
    /// which is why callers pass the sizes the pair was created with.
    /// </summary>
    public byte[] CaptureScreenShot(RenderTexture renderTexture, Texture2D readTexture, int width, int height)
    {
        Camera.main.targetTexture = renderTexture;
        Camera.main.Render();
        RenderTexture.active = renderTexture;
        readTexture.ReadPixels(new Rect(0f, 0f, width, height), 0, 0, false);

        // Resetting the target and active texture returns the camera to normal on-screen rendering
        // after the capture.
        Camera.main.targetTexture = null;
        RenderTexture.active = null;

        return readTexture.EncodeToPNG();
    }

    [ContextMenu("Save using name")]
    public void Save(Action optOnComplete = null)
    {
        Save(m_worldName, optOnComplete);
    }

    /// <summary>
    /// Returns without saving and without calling optOnComplete while the area-description thread
    /// runs, so callers cannot rely on the callback firing.
    /// </summary>
    public void Save(string worldName, Action optOnComplete = null)
    {
        if (m_areaDescriptionSaveThread != null && m_areaDescriptionSaveThread.IsAlive)
        {
            // don't save while the AreaDescription saving thread is running, as it overrides some of our data
            return;
        }

        m_worldName = worldName;
        DoSave(optOnComplete);
    }

    /// <summary>
    /// Unlike Save, this blocks the calling thread until the area-description save ends, so an
    /// autosave is never skipped.
    /// </summary>
    public void DoAutoSave(Action optOnComplete = null)
    {
        if (IsSavingAreaDescription)
        {
            // the AreaDescription saving thread overrides some of our data: let it finish first
            m_areaDescriptionSaveThread.Join();
        }

        m_lastAutoSaveData = new TangoWoorldSaveData();
        PopulateSaveData(m_lastAutoSaveData);
        m_lastAutoSaveData.m_isAutoSave = true;
        // The key follows the sandbox flag just captured in the data, not a separate check.
        if (m_lastAutoSaveData.m_isSandboxMode)
            SaveLoadUtility.SaveData(kAutoSaveSandboxName, m_lastAutoSaveData);
        else
            SaveLoadUtility.SaveData(kAutoSaveName, m_lastAutoSaveData);


        // Sandbox sessions do not add their collections to the global record.
        if (!Game.Instance.IsSandboxMode)
        {
            SaveGlobalData(m_lastAutoSaveData.m_collectedObjects);
        }

        if (optOnComplete != null)
        {
            optOnComplete();
        }

        AnalyticsManager.Instance.LogGameAutoSaved();
    }

    /// <summary>
    /// Writes under m_worldName, so Save(string) must set that name first; the complete event fires
    /// before the global record update and before the callback.
    /// </summary>
    private void DoSave(Action optOnComplete = null)
    {
        GameplayEventManager.Dispatch(GameplayEventId.GameSaveStarted);
        m_saveData = new TangoWoorldSaveData();
        PopulateSaveData(m_saveData);
        SaveLoadUtility.SaveData(m_worldName, m_saveData);
        GameplayEventManager.Dispatch(GameplayEventId.GameSaveComplete);

        if (!Game.Instance.IsSandboxMode)
        {
            SaveGlobalData(m_saveData.m_collectedObjects);
        }

        if (optOnComplete != null)
        {
            optOnComplete();
        }

        AnalyticsManager.Instance.LogGameSaved();
    }

    /// <summary>
    /// Copies the live session into saveData and captures the alignment and thumbnail images. It
    /// changes camera culling and the visibility of two UI objects during the captures and restores
    /// them before returning.
    /// </summary>
    private void PopulateSaveData(TangoWoorldSaveData saveData)
    {
        //preserve a nice string version of the date/time that can be displayed in the Load menu
        saveData.m_timeStamp = System.DateTime.Now.ToString("MM\\/dd\\/yyyy - hh:mm tt");
        //just in case we need the more programatically friendly version still
        saveData.m_dateTime = System.DateTime.Now.ToBinary();

        saveData.m_worldName = m_worldName;

        // Without an area description the UUID field keeps whatever value a new save-data object
        // has.
        if (m_areaDescription != null)
        {
            saveData.m_areaDescriptionUUID = m_areaDescription.m_uuid;
        }

        //prepare Game data
        List<int> collectedObjects = new List<int>(Game.Instance.m_collectedObjects);
        saveData.m_collectedObjects = collectedObjects;
        saveData.m_inventoryDatas = GenerateInventoryData();
        saveData.m_objectBubbleSpawnOrderDatas = GenerateObjectBubbleSpawnOrderData();
        saveData.m_scenarioSaveData = GenerateScenarioSaveData();
        saveData.m_unlockIds = new List<GameplayEventId>(Game.Instance.m_unlockIds);
        // Stored relative to the water bottom, e.g. level 3.5 with bottom 1.0 saves 2.5; the load
        // path passes this value straight to LoadWaterLevel.
        saveData.m_waterLevel = WaterLevelManager.Instance.WaterLevel - WaterLevelManager.Instance.WaterBottom;

        //prepare camera data
        saveData.m_cameraPos = new TangoWoorldSaveData.Vector3Serial(Camera.main.transform.position);
        saveData.m_cameraRotation = new TangoWoorldSaveData.Vector3Serial(Camera.main.transform.eulerAngles);

        //prepare WorldObject data
        saveData.m_worldObjectIdTracker = BaseWorldObject.s_idTracker;
        saveData.m_worldObjectDatas = GenerateWorldObjectSaveData();

        //prepare hand object data
        saveData.m_rightHandObjectId = GetHeldObjectId(UIManager.Instance.m_rightGrabButton.m_magicHand);
        saveData.m_leftHandObjectId = GetHeldObjectId(UIManager.Instance.m_leftGrabButton.m_magicHand);
        saveData.m_centerHandObjectId = GetHeldObjectId(UIManager.Instance.m_inventory.m_magicHand);

        saveData.m_minBounds = new TangoWoorldSaveData.Vector3Serial(Game.Instance.m_worldBounds.min);
        saveData.m_maxBounds = new TangoWoorldSaveData.Vector3Serial(Game.Instance.m_worldBounds.max);

        saveData.m_isSandboxMode = Game.Instance.IsSandboxMode;
        saveData.m_shouldSpawnDigPoints = Game.Instance.m_shouldSpawnDigPoints;

        saveData.m_isLandscapeModeSave = UIManager.Instance.m_isLandscapeMode;

        //prepare thumbail image
        bool showWorldBounds = Game.Instance.m_worldBoundsGroup.activeSelf;
        Game.Instance.m_worldBoundsGroup.SetActive(false);
        bool showTargetingIndicator = Game.Instance.PlayerInputManager.m_targetingIndicator.gameObject.activeSelf;
        Game.Instance.PlayerInputManager.m_targetingIndicator.gameObject.SetActive(false);
        int cullingMask = Camera.main.cullingMask;

        //Capture world in alignment image
        Camera.main.cullingMask = Application.isEditor ? Utils.kTerrainOnlyLayerMask : Utils.kARImageOnlyLayerMask;
        saveData.m_alignmentImage = CaptureScreenShot(m_alignmentImageRenderTexture, m_alignmentImageReadTexture, m_alignmentImageWidth, m_alignmentImageHeight);

        //Capture world in thumbnail image
        Camera.main.cullingMask = Utils.kThumbnailCaptureLayerMask;
        saveData.m_thumbnail = CaptureScreenShot(m_thumbnailRenderTexture, m_thumbnailReadTexture, m_thumbnailWidth, m_thumbnailHeight);

        //restore culling mask
        Camera.main.cullingMask = cullingMask;
        Game.Instance.m_worldBoundsGroup.SetActive(showWorldBounds);
        Game.Instance.PlayerInputManager.m_targetingIndicator.gameObject.SetActive(showTargetingIndicator);
    }

    /// <summary>
    /// Only objects flagged m_shouldBeSaved that also carry menu entry data are saved; partners are
    /// not listed separately here, as LoadWorldObjects reads them from a second record in each
    /// entry.
    /// </summary>
    private List<TangoWoorldSaveData.WorldObjectSaveData> GenerateWorldObjectSaveData()
    {
        List<TangoWoorldSaveData.WorldObjectSaveData> worldObjectDatas = new List<TangoWoorldSaveData.WorldObjectSaveData>();
        foreach (KeyValuePair<int, BaseWorldObject> pair in BaseWorldObject.AllWorldObjects)
        {
            BaseWorldObject worldObject = pair.Value;
            if (!worldObject.m_shouldBeSaved)
                continue;
            if (worldObject.m_objectMenuEntryData != null)
            {
                TangoWoorldSaveData.WorldObjectSaveData saveData = new TangoWoorldSaveData.WorldObjectSaveData();
                saveData.Init(worldObject);
                worldObjectDatas.Add(saveData);
            }
        }
        return worldObjectDatas;
    }

    /// <summary>
    /// Returns 0 when the hand holds nothing; InitializeHeldObject then grabs only if an object
    /// with that id is found.
    /// </summary>
    private int GetHeldObjectId(MagicHand magicHand)
    {
        if (magicHand.Target != null)
        {
            return magicHand.Target.Id;
        }
        return 0;
    }

    private List<TangoWoorldSaveData.InventorySaveData> GenerateInventoryData()
    {
        List<TangoWoorldSaveData.InventorySaveData> inventoryDatas = new List<TangoWoorldSaveData.InventorySaveData>();
        // One record per inventory entry, keyed by prefab id with its amount.
        foreach (KeyValuePair<int, InventoryEntry> pair in UIManager.Instance.m_inventory.InventoryEntries)
        {
            TangoWoorldSaveData.InventorySaveData inventoryData = new TangoWoorldSaveData.InventorySaveData();
            inventoryData.m_prefabId = pair.Key;
            inventoryData.m_amount = pair.Value.m_amount;
            inventoryDatas.Add(inventoryData);
        }

        return inventoryDatas;
    }

    private List<TangoWoorldSaveData.ObjectBubbleSpawnOrderSaveData> GenerateObjectBubbleSpawnOrderData()
    {
        List<TangoWoorldSaveData.ObjectBubbleSpawnOrderSaveData> spawnOrderDatas = new List<TangoWoorldSaveData.ObjectBubbleSpawnOrderSaveData>();

        foreach (KeyValuePair<ObjectBubbleSpawnOrderData.Category, Game.ObjectBubbleSpawnOrderTracker> pair in Game.Instance.ObjectBubbleSpawnOrderMapping)
        {
            TangoWoorldSaveData.ObjectBubbleSpawnOrderSaveData saveData = new TangoWoorldSaveData.ObjectBubbleSpawnOrderSaveData();
            saveData.m_category = pair.Key;
            saveData.m_states = pair.Value.States;
            spawnOrderDatas.Add(saveData);
        }

        return spawnOrderDatas;
    }

    /// <summary>
    /// Only the checkpoint scenario's prefab id is kept, so a load resumes at that scenario.
    /// </summary>
    private TangoWoorldSaveData.ScenarioSaveData GenerateScenarioSaveData()
    {
        return new TangoWoorldSaveData.ScenarioSaveData
        {
            m_prefabId = Game.Instance.ScenarioManager.CheckPointScenarioPrefabId
        };
    }

    /// <summary>
    /// Prefers the data already in memory; only when none is held does it read the save stored
    /// under m_worldName.
    /// </summary>
    public void Load(bool optEstimateObjectPositions = false)
    {
        if (m_saveData != null)
        {
            StartCoroutine(DoLoad(m_saveData, optEstimateObjectPositions));
        }
        else
        {
            Load(m_worldName, optEstimateObjectPositions);
        }
    }

    [ContextMenu("Load using name")]
    public void LoadUsingName()
    {
        Load(m_worldName, false);
    }

    [ContextMenu("Load using name - estimate positions")]
    public void LoadUsingNameEstimatedPositions()
    {
        Load(m_worldName, true);
    }

    /// <summary>
    /// Does nothing if the stored data cannot be read or reads back as null.
    /// </summary>
    public void Load(string worldName, bool optEstimateObjectPositions = false)
    {
        TangoWoorldSaveData saveData;
        if (SaveLoadUtility.LoadData(worldName, out saveData))
        {
            if (saveData != null)
            {
                StartCoroutine(DoLoad(saveData, optEstimateObjectPositions));
            }
        }
    }

    /// <summary>
    /// Restores a save across several frames. Each step depends on the ones before: game data is
    /// reset, state that objects may read is loaded, old objects are cleared, saved objects are
    /// rebuilt and reparented, and the game restarts only after held objects and the scenario are
    /// set.
    /// </summary>
    private IEnumerator DoLoad(TangoWoorldSaveData saveData, bool optEstimateObjectPositions = false)
    {
        Game.Instance.EndGame();
        Game.Instance.ResetGameData();

        // Adopting the loaded data here means a later Load() with no name reloads this same save.
        m_saveData = saveData;
        m_worldName = saveData.m_worldName;

        GameplayEventManager.Dispatch(GameplayEventId.GameLoadStarted);

        //wait for the end of the frame in case the loading interrupts some coroutines that update the
        //things we're about to load, especially the game data
        yield return new WaitForEndOfFrame();

        //stop Game.Instance.Update from running while we're loading
        Time.timeScale = 0f;
        // Turned off while saved objects are recreated and only turned back on after the id
        // counter is restored and two more frames have passed.
        BaseWorldObject.s_autoManageIds = false;

        Game.GameMode gameMode = Game.GameMode.Story;
        // Sandbox loads take the collection from LoadGlobalObjectCollectionData rather than from
        // the save; story loads use the save's own list.
        if (m_saveData.m_isSandboxMode)
        {
            //assume we've already completed the game? at least for loading for now
            gameMode = Game.GameMode.Sandbox;
            LoadGlobalObjectCollectionData();
        }
        else
        {
            LoadCollectedObjects(m_saveData.m_collectedObjects);
        }

        //wait for the end of the frame in case the loading interrupts some coroutines that update the
        //things we're about to load
        yield return new WaitForEndOfFrame();

        LoadObjectSpawnBubbleOrder(m_saveData.m_objectBubbleSpawnOrderDatas);
        LoadInventory(m_saveData.m_inventoryDatas);
        InitializeUnlocks(m_saveData.m_unlockIds);
        Game.Instance.m_shouldSpawnDigPoints = m_saveData.m_shouldSpawnDigPoints;
        InitializeWaterLevel(m_saveData.m_waterLevel);

        // Clears the registry and id counter immediately, but Destroy only takes effect at the end
        // of the frame, hence the wait before rebuilding.
        ClearAllWorldObjects();

        //wait for the end of the frame in case the loading interrupts some coroutines that update the
        //things we're about to load
        yield return new WaitForEndOfFrame();

        LoadWorldObjects(m_saveData.m_worldObjectDatas, m_saveData.m_cameraPos.AsVec3, m_saveData.m_cameraRotation.AsVec3, optEstimateObjectPositions);
        // Set after LoadWorldObjects so the counter reset by ClearAllWorldObjects is replaced by
        // the saved value before ids are managed automatically again.
        BaseWorldObject.s_idTracker = m_saveData.m_worldObjectIdTracker;

        //wait for the end of the frame, in case one of the objects we just loaded spawns another object on load
        yield return new WaitForEndOfFrame();

        //wait for the end of the frame, in case one of the objects we loaded was an anchor point, and needs to wait a frame
        //so that it can update it's parent to it's partner's parent
        yield return new WaitForEndOfFrame();

        BaseWorldObject.s_autoManageIds = true;

        //one time initialization of objects
        InitializeWorldObjects();

        //[HACK] if this modifies any unlocks like DigPoint or EnableCollectionIndicator, we should probably call game state changed
        //events on Game.Instance
        InitializeHeldObject(UIManager.Instance.m_rightGrabButton.m_magicHand, m_saveData.m_rightHandObjectId);
        InitializeHeldObject(UIManager.Instance.m_leftGrabButton.m_magicHand, m_saveData.m_leftHandObjectId);
        InitializeHeldObject(UIManager.Instance.m_inventory.m_magicHand, m_saveData.m_centerHandObjectId);
        InitializeCurrentScenario(m_saveData.m_scenarioSaveData);

        Time.timeScale = 1f;

        // The time scale is restored before StartGame so the game starts in normal time.
        Game.Instance.StartGame(gameMode, false);
        Game.Instance.WorldBoundsFadeToGameplayDistance(true);
        GameplayEventManager.Dispatch(GameplayEventId.LightingChangedToDefault);

        GameplayEventManager.Dispatch(GameplayEventId.GameLoadComplete);
        AnalyticsManager.Instance.LogGameLoaded();
    }

    /// <summary>
    /// Recreates each saved object from its first record and, when the object already has a linked
    /// partner and the entry holds a second record, restores that partner from it. Parents are
    /// attached afterwards, since a parent may appear later in the list. The world bounds start
    /// from the camera position with the initial extents and grow to hold every restored object.
    /// </summary>
    private void LoadWorldObjects(List<TangoWoorldSaveData.WorldObjectSaveData> worldObjectDatas, Vector3 camPos = default(Vector3), Vector3 camRotationEuler = default(Vector3), bool optEstimateObjectPositions = false)
    {
        // Used to reparent loaded objects
        Dictionary<int, int> idToParentId = new Dictionary<int, int>();
        List<BaseWorldObject> topLevelParents = new List<BaseWorldObject>();

        Bounds worldBounds = new Bounds(Camera.main.transform.position, Game.Instance.m_initialCameraBoundsExtents);
        for (int i = 0, imax = worldObjectDatas.Count; i < imax; ++i)
        {
            TangoWoorldSaveData.WorldObjectSaveData saveData = worldObjectDatas[i];
            // Each entry's first record describes the object itself; a second record, if present,
            // describes its partner.
            TangoWoorldSaveData.WorldObjectSaveData.RestorationData objectData = saveData.m_data[0];

            BaseWorldObject restoredObject = RestoreWorldObject(objectData, optEstimateObjectPositions);
            // Entries whose prefab id is unknown are skipped and add nothing to the bounds.
            if (restoredObject == null)
            {
                continue;
            }
            worldBounds.Encapsulate(restoredObject.GetBounds());

            // See if we need to reparent it
            if (objectData.m_parentId >= 0)
            {
                idToParentId.Add(objectData.m_id, objectData.m_parentId);
            }
            else
            {
                topLevelParents.Add(restoredObject);
            }

            // See if there is a partner
            if (saveData.m_data.Length > 1 && restoredObject.m_linkedObject != null && restoredObject.m_linkedObject.m_partner != null)
            {
                // The partner is not instantiated here; it already exists through the restored
                // object's link and only gets its saved state.
                BaseWorldObject partner = restoredObject.m_linkedObject.m_partner.GetComponent<BaseWorldObject>();
                if (partner != null)
                {
                    TangoWoorldSaveData.WorldObjectSaveData.RestorationData objectDataPart = saveData.m_data[1];
                    partner.RestoreFromData(objectDataPart, optEstimateObjectPositions);

                    // See if we need to reparent it
                    if (objectDataPart.m_parentId >= 0)
                    {
                        idToParentId.Add(objectDataPart.m_id, objectDataPart.m_parentId);
                    }
                    else
                    {
                        topLevelParents.Add(partner);
                    }

                    worldBounds.Encapsulate(partner.GetBounds());
                }
            }
        }

        // Reparent the objects now that all objects are loaded into the scene
        foreach (KeyValuePair<int, int> idToParent in idToParentId)
        {
            BaseWorldObject child;
            BaseWorldObject parent;

            if (BaseWorldObject.AllWorldObjects.TryGetValue(idToParent.Key, out child) &&
                BaseWorldObject.AllWorldObjects.TryGetValue(idToParent.Value, out parent))
            {
                // Children are attached under the parent's pinned-object attach point, not under
                // its root transform.
                child.transform.SetParent(parent.m_pinnedObjectAttachPos);
            }
        }

        // If an encapsulated bounds turned the minimum into NaN, the initial camera-centred bounds
        // are used instead.
        if (float.IsNaN(worldBounds.min.x))
        {
            worldBounds = new Bounds(Camera.main.transform.position, Game.Instance.m_initialCameraBoundsExtents);
        }
        Game.Instance.UpdateBounds(worldBounds.min, worldBounds.max, true);
    }

    private void LoadInventory(List<TangoWoorldSaveData.InventorySaveData> inventoryDatas)
    {
        // The inventory is emptied first, so the load replaces it rather than adding to it.
        UIManager.Instance.m_inventory.Clear();

        for (int i = 0, imax = inventoryDatas.Count; i < imax; ++i)
        {
            TangoWoorldSaveData.InventorySaveData inventoryData = inventoryDatas[i];
            GameObject worldObjectPrefab;
            // Entries whose prefab is unknown or lacks menu entry data are dropped.
            if (PrefabManager.Instance.TryGetPrefab(inventoryData.m_prefabId, out worldObjectPrefab))
            {
                ObjectMenuEntryData objectMenuEntryData = worldObjectPrefab.GetComponent<ObjectMenuEntryData>();
                if (objectMenuEntryData != null)
                {
                    UIManager.Instance.m_inventory.AddInventoryEntry(objectMenuEntryData, inventoryData.m_amount, 0f, false);
                }
            }
        }
    }

    /// <summary>
    /// Only categories that exist in the live mapping are restored; each state is kept only if it
    /// was Collected and is otherwise reset to HasNotSpawned.
    /// </summary>
    private void LoadObjectSpawnBubbleOrder(List<TangoWoorldSaveData.ObjectBubbleSpawnOrderSaveData> datas)
    {
        for (int i = 0, imax = datas.Count; i < imax; ++i)
        {
            TangoWoorldSaveData.ObjectBubbleSpawnOrderSaveData data = datas[i];
            Game.ObjectBubbleSpawnOrderTracker spawnOrderTracker;
            if (Game.Instance.ObjectBubbleSpawnOrderMapping.TryGetValue(data.m_category, out spawnOrderTracker))
            {
                for (int j = 0, jmax = spawnOrderTracker.States.Length; j < jmax; ++j)
                {
                    if (data.m_states[j] == Game.ObjectBubbleSpawnOrderTracker.TrackerState.Collected)
                    {
                        spawnOrderTracker.States[j] = data.m_states[j];
                    }
                    else
                    {
                        spawnOrderTracker.States[j] = Game.ObjectBubbleSpawnOrderTracker.TrackerState.HasNotSpawned;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A null list leaves the collection set from ResetGameData unchanged.
    /// </summary>
    private void LoadCollectedObjects(List<int> collectedObjects)
    {
        if (collectedObjects == null)
            return;

        Game.Instance.m_collectedObjects = new HashSet<int>(collectedObjects);
    }

    /// <summary>
    /// If the saved prefab id is not found, no scenario is spawned or activated.
    /// </summary>
    private void InitializeCurrentScenario(TangoWoorldSaveData.ScenarioSaveData data)
    {
        GameObject scenarioStatePrefab;
        if (PrefabManager.Instance.TryGetPrefab(data.m_prefabId, out scenarioStatePrefab))
        {
            BaseScenarioState scenarioState = Game.Instance.ScenarioManager.SpawnScenarioState(scenarioStatePrefab);
            Game.Instance.ScenarioManager.SetActiveScenarioState(scenarioState);
        }
    }

    private void InitializeWorldObjects()
    {
        // Both passes iterate a copy of the registry, because a callback that adds or removes
        // objects would otherwise change the dictionary during enumeration and throw.
        Dictionary<int, BaseWorldObject> backupDictionary = new Dictionary<int, BaseWorldObject>(BaseWorldObject.AllWorldObjects);

        // Every object gets OnPlaced before any object gets OnLoadComplete.
        foreach (KeyValuePair<int, BaseWorldObject> pair in backupDictionary)
        {
            pair.Value.OnPlaced();
        }

        foreach (KeyValuePair<int, BaseWorldObject> pair in backupDictionary)
        {
            pair.Value.OnLoadComplete();
        }
    }

    /// <summary>
    /// Grabs around the object's bounds centre, parents it to the hand and moves it into the
    /// holding pose; an id with no live object leaves the hand empty.
    /// </summary>
    private void InitializeHeldObject(MagicHand magicHand, int objectId)
    {
        BaseWorldObject worldObject;
        if (BaseWorldObject.FindWithId(objectId, out worldObject) && worldObject != null)
        {
            magicHand.SetTarget(worldObject);
            magicHand.Grab(worldObject.GetBounds().center);
            magicHand.ParentTargetToHand();
            magicHand.MoveObjectToHoldingPosition();
        }
    }

    /// <summary>
    /// Each unlock event is dispatched again so its listeners reapply it; the id is added only if
    /// it is not already in the list, avoiding duplicates when a listener adds it too.
    /// </summary>
    private void InitializeUnlocks(List<GameplayEventId> unlockIds)
    {
        Game.Instance.m_unlockIds.Clear();

        for (int i = 0, imax = unlockIds.Count; i < imax; ++i)
        {
            GameplayEventManager.Dispatch(unlockIds[i]);
            if (!Game.Instance.m_unlockIds.Contains(unlockIds[i]))
            {
                Game.Instance.m_unlockIds.Add(unlockIds[i]);
            }
        }
    }

    private void InitializeWaterLevel(float waterLevel)
    {
        WaterLevelManager.Instance.LoadWaterLevel(waterLevel);
    }

    /// <summary>
    /// Returns null when the prefab id is unknown; otherwise instantiates the prefab, restores it
    /// from the record, and adds a Spin component if it was saved spinning.
    /// </summary>
    private BaseWorldObject RestoreWorldObject(TangoWoorldSaveData.WorldObjectSaveData.RestorationData data, bool optUseCamRelativePoseData = false)
    {
        GameObject worldObjectPrefab;
        BaseWorldObject restoredWorldObject = null;
        if (PrefabManager.Instance.TryGetPrefab(data.m_prefabId, out worldObjectPrefab))
        {
            GameObject instantiatedObject = GameObject.Instantiate(worldObjectPrefab);
            restoredWorldObject = instantiatedObject.GetComponent<BaseWorldObject>();
            restoredWorldObject.RestoreFromData(data, optUseCamRelativePoseData);
            if (data.m_isSpinning)
            {
                restoredWorldObject.gameObject.AddComponent<Spin>();
            }
        }

        return restoredWorldObject;
    }

    /// <summary>
    /// Works on a snapshot of the registry; null entries, such as objects Unity has already
    /// destroyed, are skipped. Objects are marked for deletion before the deferred Destroy, the
    /// registry is emptied at once, and the id counter restarts at 1.
    /// </summary>
    public void ClearAllWorldObjects()
    {
        List<BaseWorldObject> worldObjects = new List<BaseWorldObject>(BaseWorldObject.AllWorldObjects.Values);
        for (int i = 0, imax = worldObjects.Count; i < imax; ++i)
        {
            if (worldObjects[i] != null)
            {
                worldObjects[i].m_isMarkedForDeletion = true;
                Destroy(worldObjects[i].gameObject);
            }
        }
        BaseWorldObject.AllWorldObjects.Clear();
        BaseWorldObject.s_idTracker = 1;
    }

    /// <summary>
    /// Lets a caller choose which data the next Load() with no name restores, and makes its name
    /// the current world name.
    /// </summary>
    public void SetSaveData(TangoWoorldSaveData saveData)
    {
        m_saveData = saveData;
        m_worldName = m_saveData.m_worldName;
    }

    /// <summary>
    /// Saves the current area description on a new thread and names its metadata after the current
    /// save's world name. Save skips and DoAutoSave waits while this thread is alive, since it
    /// writes m_areaDescription.
    /// </summary>
    public void SaveAreaDescription()
    {
        m_areaDescriptionSaveThread = new System.Threading.Thread(() =>
        {
            m_areaDescription = AreaDescription.SaveCurrent();
            if (m_areaDescription != null)
            {
                AreaDescription.Metadata metadata = m_areaDescription.GetMetadata();
                if (metadata != null)
                {
                    metadata.m_name = m_saveData.m_worldName;
                    m_areaDescription.SaveMetadata(metadata);
                }
            }
        });

        m_areaDescriptionSaveThread.Start();
    }

    public void SetAreaDescription(AreaDescription areaDescription)
    {
        m_areaDescription = areaDescription;
    }

    /// <summary>
    /// Merges this session's collected ids with those already stored, so the global record only
    /// grows through this path; duplicates collapse in the set.
    /// </summary>
    private void SaveGlobalData(List<int> collectedObjects)
    {
        HashSet<int> globalObjectSet = new HashSet<int>(collectedObjects);
        TangoWoorldGlobalSaveData globalData = LoadGlobalData();
        globalObjectSet.UnionWith(globalData.m_collectedObjects);
        globalData.m_collectedObjects = new List<int>(globalObjectSet);
        SaveLoadUtility.SaveData(kGlobalSaveDataKey, globalData, kGlobalGroup);
    }

    /// <summary>
    /// Returns a new, empty record when nothing can be read or the read gives null, so callers
    /// never get null.
    /// </summary>
    public TangoWoorldGlobalSaveData LoadGlobalData()
    {
        TangoWoorldGlobalSaveData globalData;
        if (!SaveLoadUtility.LoadData(kGlobalSaveDataKey, out globalData) || globalData == null)
        {
            globalData = new TangoWoorldGlobalSaveData();
        }

        return globalData;
    }

    public void LoadGlobalObjectCollectionData()
    {
        Game.Instance.DebugCompleteObjectCollection();
    }

    /// <summary>
    /// Deletes the keys of the two groups passed, then every PlayerPrefs key, which also resets all
    /// the flags checked below.
    /// </summary>
    public static void DeleteAllSaveData()
    {
        SaveLoadUtility.DeleteAllKeys(string.Empty);
        SaveLoadUtility.DeleteAllKeys(kGlobalGroup);
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
    }

    public bool HasCompletedIntro()
    {
        return PlayerPrefs.HasKey(kIntroCompletedKey);
    }

    public void SaveIntroCompleted()
    {
        // The flag methods below write 1 and save PlayerPrefs at once so the flag persists even if
        // the app closes right away.
        PlayerPrefs.SetInt(kIntroCompletedKey, 1);
        PlayerPrefs.Save();
    }

    public bool HasViewedTitleOverlay()
    {
        return PlayerPrefs.HasKey(kHasViewedTitleOverlay);
    }

    public void SaveHasViewedTitleOverlay()
    {
        PlayerPrefs.SetInt(kHasViewedTitleOverlay, 1);
        PlayerPrefs.Save();
    }

    public bool HasDiscoveredGameplayRecording()
    {
        return PlayerPrefs.HasKey(kGameplayRecordingDiscovered);
    }

    public void SaveGameplayRecordingDiscovered()
    {
        PlayerPrefs.SetInt(kGameplayRecordingDiscovered, 1);
        PlayerPrefs.Save();
    }

    public bool HasSandboxUnlock()
    {
        return PlayerPrefs.HasKey(kSandboxUnlockedKey);
    }

    public void SaveSandboxUnlocked()
    {
        PlayerPrefs.SetInt(kSandboxUnlockedKey, 1);
        PlayerPrefs.Save();
    }
}
