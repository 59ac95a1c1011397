/*
 * Builds the main gameplay scene in code: a camera carrying the AR pose, screen and post-process
 * components plus a small player collider, the Tango manager objects, the Game object with its
 * world-bound walls and final-sequence path, and the input, scenario, audio, prefab, save, bubble,
 * water, wind and terrain-collision managers. Build is the entry point and calls the private
 * BuildGame helper, which calls Bound once per wall. Component fields are filled from the static
 * Prefabs holders, from Make or from objects created in the same call.
 * MainUIScene.s_startInShooterMode is read once while Build runs, so it must be set before then;
 * changing it later does not reach the TangoApplication made here.
 */
using Tango;
using UnityEngine;

/// <summary>
/// Scene "Main" as the Unity scene held it: the AR camera, the Tango objects, Game with the world bounds and the
/// managers, with the references their code reads. Game.Awake loads "MainUI" additively.
/// </summary>
public static class MainScene
{
    public static void Build()
    {
        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.transform.position = TangoApplication.kDefaultHostPosition;
        cam.AddComponent<Camera>();
        cam.AddComponent<AudioListener>();
        cam.AddComponent<TangoARPoseController>();
        cam.AddComponent<InEditorCameraPoseController>();
        cam.AddComponent<TangoARScreen>();
        cam.AddComponent<ARCameraPostProcess>();
        // A 0.3 m cube collider as a child of the camera, so it moves with the viewer. It is
        // tagged Player for tag lookups and put on Unity's built-in Ignore Raycast layer, which
        // the default raycast mask leaves out, so rays that use that mask do not stop on the
        // player's own body.
        BoxCollider player = Make.New<BoxCollider>("PlayerBody", cam.transform);
        player.size = Vector3.one * 0.3f;
        player.gameObject.tag = "Player";
        player.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");

        // The shooter start scans the room from the first frame (the editor's Tango emulation): nothing on its path turns
        // 3D reconstruction on, and the world bounds grow only where the player looks at scanned surfaces.
        Make.New<TangoApplication>("Tango Manager", null).m_3DReconstructionEnabled = MainUIScene.s_startInShooterMode;
        // The dynamic mesh object gets a renderer with a new Terrain material, so the
        // reconstructed mesh has something to draw with.
        Make.New<TangoDynamicMeshWrapper>("Tango Dynamic Mesh", null).gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material("Terrain");
        Make.New<TangoAccessor>("TangoAccessor", null);

        BuildGame();

        PlayerInputManager input = Make.New<PlayerInputManager>("PlayerInputManager", null);
        input.m_tapVFXPrefab = Prefabs.s_tapVFX;
        // The targeting indicator is its own root object, not a child of the input manager; the
        // two are tied only by this reference.
        input.m_targetingIndicator = Make.New<TargetingIndicator>("TargetingIndicator", null);
        input.m_targetingIndicator.m_defaultIndicator = Make.Renderer("Reticle", input.m_targetingIndicator.transform).gameObject;
        // The reticle is a child of the indicator, and the whole indicator starts inactive, so the
        // reticle stays hidden until something activates it.
        input.m_targetingIndicator.gameObject.SetActive(false);

        ScenarioManager scenario = Make.New<ScenarioManager>("ScenarioManager", null);
        scenario.m_initialStatePrefab = Prefabs.s_storyStartState;
        // ScenarioManager receives both the story and the shooter start states; nothing here
        // chooses which one runs.
        scenario.m_initialShooterStatePrefab = Prefabs.s_shooterStartState;

        AudioManager audio = Make.New<AudioManager>("AudioManager", null);
        audio.m_defaultAudioSourcePrefab = Prefabs.s_audioSource;

        PrefabManager prefabs = Make.New<PrefabManager>("PrefabManager", null);
        prefabs.m_prefabResourcePath = Prefabs.kResourcePath;
        prefabs.m_defaultSpawnVFXPrefab = Prefabs.s_spawnVFX;

        Make.New<TangoWoorldSaveManager>("TangoWoorldSaveManager", null);
        Make.New<ObjectBubbleManager>("ObjectBubbleManager", null);
        WaterLevelManager water = Make.New<WaterLevelManager>("WaterLevelManager", null);
        // The water renderer is a child of the manager and starts inactive.
        water.m_water = Make.Renderer("Water", water.transform).gameObject;
        water.m_water.SetActive(false);
        Make.New<WindManager>("WindManager", null);
        Make.New<TerrainCollisionManager>("TerrainCollisionManager", null);
    }

    static void BuildGame()
    {
        Game game = Make.New<Game>("Game", null);
        game.m_digPointPrefabs = new GameObject[] { Prefabs.s_digPoint.gameObject };
        game.m_objectBubblePrefab = Prefabs.s_objectBubble.gameObject;
        game.m_objectBubbleSpawnOrderDatas = Prefabs.s_spawnOrderDatas;
        game.m_randomizeObjectBubbleData = Prefabs.s_randomSpawnOrderData;
        game.m_defaultSparklesPrefab = Prefabs.s_sparkles;
        game.m_allObjectCollectionDatas = new ObjectMenuData[] { Prefabs.s_allObjectsData };
        game.m_growAudioEventData = Prefabs.s_growAudio;
        game.m_shrinkAudioEventData = Prefabs.s_shrinkAudio;
        game.m_defaultWorldBoundsTexture = Make.Texture("WorldBoundsDay");
        game.m_nightTimeWorldBoundsTexture = Make.Texture("WorldBoundsNight");
        game.m_roomScanTerrainTexture = new Material("RoomScanTerrain");
        game.m_gameplayTerrainTexture = new Material("GameplayTerrain");

        // Six walls share one WorldBounds parent. Each is 0.02 thick along its own axis and 100 on
        // the other two; for example, the X walls are (0.02, 100, 100), thin planes facing along
        // X. Bound passes no position, so all six are created the same way, with no offset from
        // the parent.
        game.m_worldBoundsGroup = new GameObject("WorldBounds");
        Transform bounds = game.m_worldBoundsGroup.transform;
        game.m_xPositiveWorldBounds = Bound("WorldBoundX+", bounds, new Vector3(0.02f, 100f, 100f));
        game.m_xNegativeWorldBounds = Bound("WorldBoundX-", bounds, new Vector3(0.02f, 100f, 100f));
        game.m_yPositiveWorldBounds = Bound("WorldBoundY+", bounds, new Vector3(100f, 0.02f, 100f));
        game.m_yNegativeWorldBounds = Bound("WorldBoundY-", bounds, new Vector3(100f, 0.02f, 100f));
        game.m_zPositiveWorldBounds = Bound("WorldBoundZ+", bounds, new Vector3(100f, 100f, 0.02f));
        game.m_zNegativeWorldBounds = Bound("WorldBoundZ-", bounds, new Vector3(100f, 100f, 0.02f));

        game.m_finalHolePrefab = Prefabs.s_skyHole.gameObject;
        game.m_finalSequencePath = Make.New<PathContainer>("FinalSequencePath", null);
        // Eight waypoints on a unit circle at height 0.5, 45 degrees apart, since angle = i·π/4.
        // For example, i=0 gives (1, 0.5, 0), i=2 gives (0, 0.5, 1) and i=4 gives (-1, 0.5, 0),
        // all in the path container's local space.
        for (int i = 0; i < 8; i++)
        {
            float angle = i * Mathf.PI * 0.25f;
            Make.New<Transform>("Waypoint" + i, game.m_finalSequencePath.transform, new Vector3(Mathf.Cos(angle), 0.5f, Mathf.Sin(angle)));
        }
    }

    /// <summary>One wall of the world bounds: a thin box collider on the WorldBounds layer with a renderer.</summary>
    static Transform Bound(string name, Transform parent, Vector3 size)
    {
        BoxCollider wall = Make.New<BoxCollider>(name, parent);
        wall.size = size;
        // NameToLayer gives -1 when the project has no layer with that name.
        wall.gameObject.layer = LayerMask.NameToLayer("WorldBounds");
        // Each wall gets a new material of its own, named like the wall.
        wall.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(name);
        return wall.transform;
    }
}
