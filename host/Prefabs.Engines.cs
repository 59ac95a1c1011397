/*
 * Builds the four rocket engines and their craters in one loop, pairing each engine with a crash
 * unlock id and a crater category by index. It then chains the craters through spawn orders, so
 * each of the first three craters yields the next engine, and the first two also yield a ray. It
 * also builds the grow and shrink ray entries and the sky hole with a spinning attach point, and
 * gives the person a kinematic rigidbody and his rocket lines. It reads s_person, s_worldEntries
 * and s_categorySpawnOrders, so those have to exist before BuildEnginePrefabs runs.
 */
using UnityEngine;

/// <summary>
/// The rocket engines (one per crash dialog of BaseEngine.kEngineCrashUnlockOrder), their craters (dig points of the
/// engine crater categories, whose bubbles hold the rays and the next engine), the grow and shrink ray bubble contents
/// (collect events UnlockGrowRay / UnlockShrinkRay), the explosion VFX and the sky hole of the finale; the person's
/// rocket lines and his rigidbody (riding, crash and finale use it).
/// </summary>
public static partial class Prefabs
{
    public static BaseEngine[] s_engines;
    public static DigPoint[] s_craters;
    public static ObjectMenuEntryData s_growRayData;
    public static ObjectMenuEntryData s_shrinkRayData;
    public static SkyHole s_skyHole;

    static partial void BuildEnginePrefabs()
    {
        GameObject explosion = Vfx("ExplosionVFX");
        s_growRayData = EngineRayData("GrowRay", GameplayEventId.UnlockGrowRay);
        s_shrinkRayData = EngineRayData("ShrinkRay", GameplayEventId.UnlockShrinkRay);
        // names, categories and BaseEngine.kEngineCrashUnlockOrder are parallel by index, so the
        // unlock order needs at least four entries or the loop throws.
        string[] names = { "Sandy", "Icy", "Poopy", "Legendary" };
        ObjectBubbleSpawnOrderData.Category[] categories =
        {
            ObjectBubbleSpawnOrderData.Category.SandyEngineCrater, ObjectBubbleSpawnOrderData.Category.IcyEngineCrater,
            ObjectBubbleSpawnOrderData.Category.PoopyEngineCrater, ObjectBubbleSpawnOrderData.Category.LegendaryEngineCrater,
        };
        s_engines = new BaseEngine[names.Length];
        s_craters = new DigPoint[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            // The crater comes first because the engine keeps the crater object as its
            // m_craterPrefab; for example, i = 0 builds "SandyCrater" and then "SandyEngine".
            s_craters[i] = EngineCrater(names[i] + "Crater", categories[i]);
            s_engines[i] = BuildEngine(names[i] + "Engine", BaseEngine.kEngineCrashUnlockOrder[i], s_craters[i].gameObject, explosion);
        }
        // A crater's bubbles: the ray of that crash, then the next engine.
        s_categorySpawnOrders.Add(SpawnOrder(categories[0], s_growRayData, s_engines[1].m_objectMenuEntryData));
        // The Icy crater gives the shrink ray and then the third engine (Poopy).
        s_categorySpawnOrders.Add(SpawnOrder(categories[1], s_shrinkRayData, s_engines[2].m_objectMenuEntryData));
        // The Poopy crater has no ray, so it only gives the Legendary engine; the Legendary crater
        // (categories[3]) gets no spawn order here.
        s_categorySpawnOrders.Add(SpawnOrder(categories[2], s_engines[3].m_objectMenuEntryData));

        s_skyHole = EngineUnlisted<SkyHole>("SkyHole");
        // The rocket circles under the hole (a spinning pivot holds the attach point).
        Transform pivot = Make.New<Spin>("FlyAroundPivot", s_skyHole.transform).transform;
        // With an offset of 0.5 on x from the pivot, the attach point traces a circle of radius
        // 0.5, 0.3 below the hole, as the pivot turns.
        s_skyHole.m_pinnedObjectAttachPos = Make.New<Transform>("FlyAroundPos", pivot, new Vector3(0.5f, -0.3f, 0f));
        // A y scale of 0.02 flattens the renderer into a thin disc.
        Make.Renderer("SkyHoleDisc", s_skyHole.transform).transform.localScale = new Vector3(1f, 0.02f, 1f);
        s_skyHole.m_endOfGameText = "The End. Thank you for playing!";
        s_skyHole.m_endOfGameTextDelay = 1f;

        // The person: a kinematic rigidbody (the rocket ride, the crash and the finale take it over) and his rocket lines.
        Rigidbody body = s_person.gameObject.AddComponent<Rigidbody>();
        body.isKinematic = true;
        s_person.m_engineTakeOffTextBubbleDatas = Dialog("Here we go!");
        s_person.m_engineCrashTextBubbleDatas = Dialog("Ouch!");
        s_person.m_finalSequenceCountDownTextBubbleDatas = Dialog("3", "2", "1");
        s_person.m_finalSequencePreFlyAroundTextBubbleData = Line("Bye bye, room!");
    }

    /// <summary>A registered template with its menu entry that no menu shows (saved, spawned by the game itself).</summary>
    static T EngineUnlisted<T>(string name) where T : Component
    {
        T c = World<T>(name);
        // World registers an entry, and removing it from s_worldEntries keeps the template built
        // but unlisted; this expects the object to carry an ObjectMenuEntryData.
        s_worldEntries.Remove(c.GetComponent<ObjectMenuEntryData>());
        return c;
    }

    static ObjectMenuEntryData EngineRayData(string name, GameplayEventId collectEventId)
    {
        ObjectMenuEntryData data = Make.New<ObjectMenuEntryData>(name, s_holder);
        data.InitFromName();
        // Set after InitFromName, so the raw name, such as "GrowRay", is what is displayed.
        data.m_displayName = name;
        data.m_collectEventId = collectEventId;
        return data;
    }

    static DigPoint EngineCrater(string name, ObjectBubbleSpawnOrderData.Category category)
    {
        DigPoint crater = EngineUnlisted<DigPoint>(name);
        // A flat box collider, 0.25 wide and 0.025 high, matching the frame models' footprint.
        crater.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.25f, 0.025f, 0.25f);
        crater.m_category = category;
        crater.m_lifeTime = 0f;
        crater.m_canBeManipulated = false;
        crater.m_objectSpawnPos = Make.New<Transform>("ObjectSpawnPos", crater.transform, new Vector3(0f, 0.25f, 0f));
        crater.m_digVFXPrefab = s_tapVFX;
        // Three dig frames, each a 0.25 model at the crater's origin.
        crater.m_digFrames = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            crater.m_digFrames[i] = Model(name + "Frame" + i, crater.transform, Vector3.one * 0.25f, Vector3.zero).gameObject;
        }
        return crater;
    }

    static Texture[] EngineLines(params string[] lines)
    {
        // One texture per line, in the same order; no lines gives an empty array.
        Texture[] textures = new Texture[lines.Length];
        for (int i = 0; i < lines.Length; i++)
        {
            textures[i] = Make.Texture(lines[i]);
        }
        return textures;
    }

    static BaseEngine BuildEngine(string name, GameplayEventId unlockId, GameObject crater, GameObject explosion)
    {
        BaseEngine engine = World<BaseEngine>(name);
        engine.m_objectMenuEntryData.m_objectBubbleVFX = ObjectBubble.ObjectBubbleVFX.Engine;
        Body(engine, new Vector3(0.09f, 0.15f, 0.09f));
        engine.gameObject.AddComponent<Animator>();
        engine.m_pinnedObjectAttachPos = Make.New<Transform>("AttachPos", engine.transform, new Vector3(0f, 0.15f, 0f));
        ParticleSystem thruster = Make.New<ParticleSystem>("Thruster", engine.transform, new Vector3(0f, 0f, 0f));
        // Euler(90, 0, 0) turns the system's forward axis to point down.
        thruster.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        ParticleSystem.EmissionModule emission = thruster.emission;
        // Emission starts off, so the thruster stays quiet until the engine turns its thrust VFX
        // on.
        emission.enabled = false;
        engine.m_thrustVFXs = new ParticleSystem[] { thruster };
        engine.m_thrustForce = 1500f;
        engine.m_unlockId = unlockId;
        engine.m_craterPrefab = crater;
        engine.m_explosionVFXPrefab = explosion;
        engine.m_textBubble = Bubble(name + "TextBubble", engine.transform, new Vector3(0f, 0.24f, 0f), "...", 0.15f);
        engine.m_helpTextBubbleTexture = Make.Texture("Help me!");
        engine.m_helpTranslationTerm = "";
        engine.m_firstMeetingTextBubbles = EngineLines("Hello! I'm the " + name + ".", "I can fly, you know.", "Take me along!");
        // Each translation term array has as many entries as its text array (3, 2, 2); keep the
        // counts equal when adding lines.
        engine.m_firstMeetingTranslationTerms = new string[] { "", "", "" };
        engine.m_soloAfterCrashTextBubbles = EngineLines(name + ": Too heavy alone...", "Find me friends!");
        engine.m_soloAfterCrashTranslationTerms = new string[] { "", "" };
        engine.m_groupAfterCrashTextBubbles = EngineLines(name + ": Together we fly higher!", "Find us more engines!");
        engine.m_groupAfterCrashTranslationTerms = new string[] { "", "" };
        engine.m_personHintTexture = Make.Texture("I need a rider!");
        engine.m_personHintObjectMenuEntryData = s_person.m_objectMenuEntryData;
        engine.m_hintOffset = new Vector3(0f, 0.045f, 0f);

        ContextMenuEntryData launch = new ContextMenuEntryData();
        launch.m_label = "Launch";
        launch.m_action = new UnityEngine.Events.UnityEvent();
        // The Launch entry calls ToggleAllOnOff on this engine instance.
        launch.m_action.AddListener(engine.ToggleAllOnOff);
        engine.m_contextMenuEntries = new ContextMenuEntryData[] { launch };
        return engine;
    }
}
