/*
 * Builds the template objects for scenarios that involve no person and links them to one another
 * and to the pyramid. BuildObjectScenarioPrefabs runs the builders in dependency order: the
 * snowman before the cloud that holds it, the cloud before the mushroom that names it as a hint,
 * the UFO before the saucer and pyramid that list it, and the flower before the spring that throws
 * it. Shared helpers do the common work: Placeable makes a standing, pinnable root, Part makes a
 * sub-object with no entries, Need fills a resource requirement, and Producer builds an aimable
 * particle emitter of one resource. Finally the fridge, mushroom and saucer entries are paired
 * with spawn categories in s_categorySpawnOrders.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The world objects with scenarios of their own that run without the person: rain/snow cloud and snowman, refrigerator,
/// mushroom, saucer and UFOs, flower spring, bridge, seesaw, faucet, water drop, rubber duck, balloon, night lamp, tin-can
/// phone. Context-menu entries call what the prefab's inspector wired; animators get the states their code waits for.
/// </summary>
public static partial class Prefabs
{
    /// <summary>
    /// BuildMushroom reads this template's menu entry as its hint, so it has to be assigned before
    /// that builder runs.
    /// </summary>
    public static Cloud s_cloud;
    /// <summary>
    /// The saucer and the pyramid each list this one object three times as their UFO prefabs.
    /// </summary>
    public static UFO s_ufo;
    public static Mushroom s_mushroom;
    public static Saucer s_saucer;

    static partial void BuildObjectScenarioPrefabs()
    {
        // Kept only as a local, because the first spawn order at the end needs its menu entry.
        Refrigerator fridge = BuildRefrigerator();
        // The snowman is built first and handed to the cloud, which stores it as its snowman
        // prefab.
        s_cloud = BuildCloud(BuildSnowMan());
        s_mushroom = BuildMushroom();
        s_ufo = BuildUFO();
        s_saucer = BuildSaucer(s_ufo);
        // Replaces the empty array left by the pyramid builder with three references to the same
        // UFO template.
        s_pyramid.m_ufoPrefabs = new GameObject[] { s_ufo.gameObject, s_ufo.gameObject, s_ufo.gameObject };
        BuildFlowerSpring(BuildFlower());
        BuildBridge();
        BuildSeesaw();
        BuildWaterObjects();
        BuildBalloon();
        BuildNightLamp();
        BuildTinCanPhone();
        // Chains the objects through their categories: Mushroom is paired with the fridge, Saucer
        // with the mushroom, and UFO with the saucer. The mushroom and the UFO top below carry the
        // Mushroom and UFO categories.
        s_categorySpawnOrders.Add(SpawnOrder(ObjectBubbleSpawnOrderData.Category.Mushroom, fridge.m_objectMenuEntryData));
        s_categorySpawnOrders.Add(SpawnOrder(ObjectBubbleSpawnOrderData.Category.Saucer, s_mushroom.m_objectMenuEntryData));
        s_categorySpawnOrders.Add(SpawnOrder(ObjectBubbleSpawnOrderData.Category.UFO, s_saucer.m_objectMenuEntryData));
    }

    /// <summary>A root with a box collider of that size (centre raised by half its height) that the player can place.</summary>
    static T Placeable<T>(string name, float size, bool physics = false) where T : Component
    {
        T c = World<T>(name);
        // The box is a cube with edge size, so for example 0.2 gives a 0.2 × 0.2 × 0.2 box.
        StandingBox(c, Vector3.one * size);
        // The physics flag goes on the Pinnable, and only physics objects get a Rigidbody. The
        // duck and the balloon pass true; the balloon then sets gravity off on m_rigidbody.
        c.gameObject.AddComponent<Pinnable>().m_isPurePhysicsObject = physics;
        if (physics)
        {
            c.gameObject.AddComponent<Rigidbody>();
        }
        return c;
    }

    /// <summary>A world object that is part of another (its own id and taps), with no context-menu entries of its own.</summary>
    static T Part<T>(string name, Transform parent, Vector3 localPosition) where T : BaseWorldObject
    {
        T part = Make.New<T>(name, parent, localPosition);
        // An empty array rather than null, so the part has no context entries of its own.
        part.m_contextMenuEntries = new ContextMenuEntryData[0];
        return part;
    }

    /// <summary>
    /// When no hints are passed, params gives an empty hint array, not null. The snowman and the
    /// cloud changes use it that way.
    /// </summary>
    static GameplayResourceGrowthData Need(GameplayResourceType type, int amount, params ObjectMenuEntryData[] hints)
    {
        GameplayResourceGrowthData need = new GameplayResourceGrowthData();
        need.m_requiredResourceType = type;
        need.m_requiredResourceAmount = amount;
        need.m_hintObjectMenuEntryDatas = hints;
        return need;
    }

    /// <summary>A particle producer: its pivot aims, the particle system under it emits along the pivot's up.</summary>
    static ParticleResourceProducer Producer(string name, Transform parent, Vector3 localPosition, GameplayResourceType type)
    {
        ParticleResourceProducer producer = Make.New<ParticleResourceProducer>(name + "Pivot", parent, localPosition);
        producer.m_producedResourceType = type;
        // The pivot is the producer's own transform, so rotating the producer (as the fridge does)
        // turns the emitter with it.
        producer.m_pivot = producer.transform;
        producer.m_particleSystem = Make.New<ParticleSystem>(name + "Particles", producer.transform);
        // A −90° turn about x maps the system's local +z onto the pivot's +y. Emission, which runs
        // along +z for the default cone, therefore points along the pivot's up.
        producer.m_particleSystem.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
        ParticleSystem.EmissionModule emission = producer.m_particleSystem.emission;
        // Emission starts disabled, so a new producer emits nothing until it is turned on.
        emission.enabled = false;
        ParticleSystem.CollisionModule collision = producer.m_particleSystem.collision;
        // ~ inverts the mask, so the particles collide with every layer except "Ignore Raycast".
        collision.collidesWith = ~LayerMask.GetMask("Ignore Raycast");
        GameplayResourceParticle resource = producer.m_particleSystem.gameObject.AddComponent<GameplayResourceParticle>();
        // The particle component is given the same system and resource type as the producer, so
        // what it carries matches what the producer claims to make.
        resource.m_particleSystem = producer.m_particleSystem;
        resource.m_resourceType = type;
        return producer;
    }

    static Refrigerator BuildRefrigerator()
    {
        // A 0.2 cube without physics; its front face is at z = 0.1.
        Refrigerator fridge = Placeable<Refrigerator>("Refrigerator", 0.2f);
        fridge.gameObject.AddComponent<Animator>();
        // the cold blows out of the door (the pivot's up is the fridge's forward)
        fridge.m_resourceProducer = Producer("Cold", fridge.transform, new Vector3(0f, 0.1f, 0.12f), GameplayResourceType.Cold);
        // A +90° turn about x maps the pivot's up onto +z. Together with the particle system's
        // −90°, the stream leaves along the fridge's forward.
        fridge.m_resourceProducer.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        // Only the fridge changes this setting; the cloud's producers keep their default.
        fridge.m_resourceProducer.m_autoAimDown = false;
        fridge.m_contextMenuEntries = new ContextMenuEntryData[] { Entry("Cold", fridge.ToggleOnOff) };
        return fridge;
    }

    static SnowMan BuildSnowMan()
    {
        SnowMan man = Placeable<SnowMan>("SnowMan", 0.15f);
        // A kinematic body: it is present on the snowman but is not moved by physics.
        man.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        man.gameObject.AddComponent<Animator>();
        // The bottom transform sits at the pivot, which is the floor of the standing box.
        man.m_bottom = Make.New<Transform>("SnowManBottom", man.transform);
        // Ten snow with no hint entries.
        man.m_snowGrowthData = Need(GameplayResourceType.Snow, 10);
        man.m_shouldAutoWander = true;
        return man;
    }

    static Cloud BuildCloud(SnowMan snowMan)
    {
        // The cloud hangs off the surface it is put on; its pivot (on that surface) is inside its body.
        Cloud cloud = World<Cloud>("Cloud");
        // A 0.2 cube whose centre is raised 0.09, so it spans y −0.01 to 0.19 and the pivot lies
        // 0.01 inside the body's floor.
        BoxCollider body = cloud.gameObject.AddComponent<BoxCollider>();
        body.size = Vector3.one * 0.2f;
        body.center = new Vector3(0f, 0.09f, 0f);
        cloud.gameObject.AddComponent<Pinnable>();
        cloud.m_cloudRenderer = Model("CloudModel", cloud.transform, Vector3.one * 0.2f, Vector3.zero);
        cloud.m_springBase = Make.New<Transform>("CloudSpringBase", cloud.transform);
        // The parent entry is the cloud's own menu entry.
        cloud.m_parentEntryData = cloud.m_objectMenuEntryData;
        cloud.m_snowManPrefab = snowMan.gameObject;
        // Rain and snow both come from the body's centre. Which one the cloud uses is set per type
        // in m_cloudTypeDatas.
        ParticleResourceProducer rain = Producer("Rain", cloud.transform, body.center, GameplayResourceType.Water);
        ParticleResourceProducer snow = Producer("Snow", cloud.transform, body.center, GameplayResourceType.Snow);
        // Neither producer initialises itself.
        rain.m_autoInit = snow.m_autoInit = false;
        // Both entries start disabled. Their order, Rain at 0 and Snow at 1, is what the indices 0
        // and 1 given to CloudType below refer to.
        cloud.m_contextMenuEntries = new ContextMenuEntryData[] { Entry("Rain", rain.ToggleOnOff, false), Entry("Snow", snow.ToggleOnOff, false) };
        // Each type has a change: a rain cloud becomes snow after 10 Cold, and a snow cloud
        // becomes rain after 10 Sunlight.
        cloud.m_cloudTypeDatas = new Cloud.CloudTypeData[]
        {
            CloudType(Cloud.CloudType.Rain, rain, 0, Need(GameplayResourceType.Cold, 10), Cloud.CloudType.Snow),
            CloudType(Cloud.CloudType.Snow, snow, 1, Need(GameplayResourceType.Sunlight, 10), Cloud.CloudType.Rain),
        };
        return cloud;
    }

    static Cloud.CloudTypeData CloudType(Cloud.CloudType type, ParticleResourceProducer producer, int entry, GameplayResourceGrowthData change, Cloud.CloudType changeType)
    {
        Cloud.CloudTypeData data = new Cloud.CloudTypeData();
        data.m_type = type;
        // The enum's name gives the material its name, for example "RainCloud" or "SnowCloud".
        data.m_material = new Material(type + "Cloud");
        data.m_resourceProducer = producer;
        // This is the index into the cloud's context entries of the button for this type's
        // producer.
        data.m_resourceProductionButtonIndex = entry;
        data.m_changeData = change;
        data.m_changeType = changeType;
        return data;
    }

    static Mushroom BuildMushroom()
    {
        // A 0.15 cube with no physics; its Mushroom category is paired with the fridge above.
        Mushroom mushroom = Placeable<Mushroom>("Mushroom", 0.15f);
        mushroom.gameObject.AddComponent<Animator>().HostAddTransition("Open", "Mushroom_Open");
        mushroom.m_category = ObjectBubbleSpawnOrderData.Category.Mushroom;
        // The spawn point is 0.3 up, twice the height of the box.
        mushroom.m_objectSpawnPos = Make.New<Transform>("MushroomBubblePos", mushroom.transform, new Vector3(0f, 0.3f, 0f));
        // Ten water, with s_cloud's entry as the hint. This is why BuildCloud has to run first.
        mushroom.m_growthData = Need(GameplayResourceType.Water, 10, s_cloud.m_objectMenuEntryData);
        mushroom.m_growthData.m_hintTexture = Make.Texture("Needs rain!");
        mushroom.m_contextMenuEntries = new ContextMenuEntryData[] { Entry("Water", mushroom.ToggleAttractResource) };
        return mushroom;
    }

    static UFO BuildUFO()
    {
        UFO ufo = World<UFO>("UFO");
        // The box has no centre offset, so it spans y −0.015 to 0.015 around the pivot.
        ufo.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.03f, 0.1f);
        ufo.gameObject.AddComponent<Pinnable>();
        // what is put on a UFO sits on its dome, apart from the top (which stays when it leaves)
        ufo.m_pinnedObjectAttachPos = Make.New<Transform>("UFOAttachPos", ufo.transform, new Vector3(0f, 0.055f, 0f));
        ufo.m_textBubble = Bubble("UFOTextBubble", ufo.transform, new Vector3(0f, 0.25f, 0f), "...", 0.1f);
        // The subtitle Text is a child of the text bubble.
        ufo.m_textBubble.m_subtitle = Make.New<Text>("UFOSubtitle", ufo.m_textBubble.transform);
        ufo.m_byeTextBubbleTexture = Make.Texture("Bye!");
        // A Part, so it has no entries of its own.
        UFOTop top = Part<UFOTop>("UFOTop", ufo.transform, new Vector3(0f, 0.035f, 0f));
        top.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.06f, 0.04f, 0.06f);
        top.gameObject.AddComponent<Animator>().HostAddTransition("Open", "UFO Opened State");
        top.m_nudgeable = top.gameObject.AddComponent<Nudgeable>();
        // The link is set both ways: the top points at its UFO, and the UFO's m_ufoTop points at
        // the top.
        top.m_ufo = ufo;
        // The UFO category is paired with the saucer, and bubbles appear 0.15 above the top.
        top.m_category = ObjectBubbleSpawnOrderData.Category.UFO;
        top.m_objectSpawnPos = Make.New<Transform>("UFOBubblePos", top.transform, new Vector3(0f, 0.15f, 0f));
        ufo.m_ufoTop = top;
        return ufo;
    }

    static Saucer BuildSaucer(UFO ufo)
    {
        Saucer saucer = World<Saucer>("Saucer");
        saucer.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.06f, 0.2f);
        saucer.gameObject.AddComponent<Pinnable>();
        saucer.m_model = Model("SaucerModel", saucer.transform, Vector3.one * 0.2f, Vector3.zero).transform;
        saucer.m_textBubble = Bubble("SaucerTextBubble", saucer.transform, new Vector3(0f, 0.3f, 0f), "...", 0.2f);
        saucer.m_objectBubbleSpawnPos = Make.New<Transform>("SaucerBubblePos", saucer.transform, new Vector3(0f, 0.3f, 0f));
        // Three references to the same UFO template, to be spawned 1.5 by 0.5 away
        // (m_ufoSpawnOffset).
        saucer.m_ufoPrefabs = new GameObject[] { ufo.gameObject, ufo.gameObject, ufo.gameObject };
        saucer.m_ufoSpawnOffset = new Vector2(1.5f, 0.5f);
        saucer.m_ufoTextCycleTime = 2f;
        // Each tip gets a texture named by its text and a term "UFO/Tip 1" to "UFO/Tip 4". Both
        // arrays have the tips' length, so index i pairs a texture with its term.
        string[] tips = { "Our saucer fell over!", "It can't fly upside down.", "Please help us!", "Just flip it over!" };
        saucer.m_ufoCycleTextTextures = new Texture[tips.Length];
        saucer.m_ufoCycleLocalizationTerms = new string[tips.Length];
        for (int i = 0; i < tips.Length; i++)
        {
            saucer.m_ufoCycleTextTextures[i] = Make.Texture(tips[i]);
            saucer.m_ufoCycleLocalizationTerms[i] = "UFO/Tip " + (i + 1);
        }
        // An empty array, so the saucer has no tip sounds.
        saucer.m_ufoTipsAudioEventData = new AudioEventData[0];
        saucer.m_tapTextBubbleTexture = Make.Texture("Tap me!");
        saucer.m_thankyouTextBubbleTexture = Make.Texture("Thank you!");
        saucer.m_byeTextBubbleTexture = Make.Texture("Bye!");
        return saucer;
    }

    static BaseWorldObject BuildFlower()
    {
        BaseWorldObject flower = Placeable<BaseWorldObject>("Flower", 0.1f);
        flower.gameObject.AddComponent<Animator>();
        flower.gameObject.AddComponent<BoundsPositionUpdater>();
        // The head sits at y 0.1, on top of the 0.1 box.
        flower.gameObject.AddComponent<FlowerLookAtPlayer>().m_head = Make.New<Transform>("FlowerHead", flower.transform, new Vector3(0f, 0.1f, 0f));
        return flower;
    }

    static void BuildFlowerSpring(BaseWorldObject flower)
    {
        // A narrow base with its top up on the spring: the top throws the flowers around the base.
        ObjectSpawningSpringBase spring = World<ObjectSpawningSpringBase>("FlowerSpring");
        // A narrow base, 0.06 wide and 0.1 tall.
        StandingBox(spring, new Vector3(0.06f, 0.1f, 0.06f));
        spring.gameObject.AddComponent<Pinnable>();
        // The top sits 0.3 up, 0.2 above the top of the base, and has a 0.2 cube collider that is
        // centred on it.
        spring.m_attachedWorldObj = Part<BaseWorldObject>("FlowerSpringTop", spring.transform, new Vector3(0f, 0.3f, 0f));
        spring.m_attachedWorldObj.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
        // What the spring spawns is the flower template.
        spring.m_objectPrefab = flower.gameObject;
    }

    static void BuildBridge()
    {
        // The root has no collider. Only the two ends, 0.4 apart, stand and pin on their own.
        Bridge bridge = World<Bridge>("Bridge");
        bridge.gameObject.AddComponent<LineRenderer>();
        // Multi-sampling is off for the bridge's Pinnable.
        bridge.gameObject.AddComponent<Pinnable>().m_useMultiSampling = false;
        bridge.m_start = BridgeEnd("BridgeEndA", bridge.transform, -0.2f);
        bridge.m_end = BridgeEnd("BridgeEndB", bridge.transform, 0.2f);
    }

    static BridgeEnd BridgeEnd(string name, Transform bridge, float x)
    {
        // Each end is a Part with its own 0.08 standing box and its own Pinnable, so the ends are
        // placed separately.
        BridgeEnd end = Part<BridgeEnd>(name, bridge, new Vector3(x, 0f, 0f));
        StandingBox(end, Vector3.one * 0.08f);
        end.gameObject.AddComponent<Pinnable>();
        return end;
    }

    static void BuildSeesaw()
    {
        // The plank turns about the fulcrum on top of the base; a tap on it gives it a push.
        BaseWorldObject seesaw = Placeable<BaseWorldObject>("Seesaw", 0.2f);
        // The fulcrum is at y 0.2, the top of the base's 0.2 box.
        Transform fulcrum = Make.New<Transform>("SeesawFulcrum", seesaw.transform, new Vector3(0f, 0.2f, 0f));
        SeesawPivot plank = Part<SeesawPivot>("SeesawPlank", fulcrum, Vector3.zero);
        // The plank is 0.8 long, four times the base.
        plank.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.8f, 0.04f, 0.2f);
        // The body is not kinematic but has gravity off. It keeps level until something pushes it.
        plank.gameObject.AddComponent<Rigidbody>().useGravity = false;
        // m_unparentOnNudge is false, so a nudge leaves the plank under the fulcrum.
        plank.gameObject.AddComponent<Nudgeable>().m_unparentOnNudge = false;
    }

    static void BuildWaterObjects()
    {
        GameplayEventWorldObject faucet = Placeable<GameplayEventWorldObject>("Faucet", 0.1f);
        // The faucet raises WaterOn when it is placed and WaterOff when it is destroyed.
        faucet.m_onPlacedGameplayEventId = GameplayEventId.WaterOn;
        faucet.m_onDestroyGameplayEventId = GameplayEventId.WaterOff;

        // Built without Placeable because it needs a sphere: radius 0.025, 0.05 across. It is a
        // pure physics object with a dynamic body.
        WaterSphere drop = World<WaterSphere>("WaterDrop");
        drop.gameObject.AddComponent<SphereCollider>().radius = 0.025f;
        drop.gameObject.AddComponent<Pinnable>().m_isPurePhysicsObject = true;
        drop.gameObject.AddComponent<Rigidbody>();
        drop.m_bounceAudioEvent = Make.Sound("Plop");

        // physics is true, so the duck gets the Rigidbody as well as Buoyancy.
        BaseWorldObject duck = Placeable<BaseWorldObject>("RubberDuck", 0.08f, true);
        duck.gameObject.AddComponent<Buoyancy>();
        duck.gameObject.AddComponent<OnTapAudio>().m_audioEventData = Make.Sound("Squeak");
    }

    static void BuildBalloon()
    {
        // physics is true, so a body exists. With gravity off, it drifts only under forces such as
        // AffectedByWind.
        BaseWorldObject balloon = Placeable<BaseWorldObject>("Balloon", 0.1f, true);
        balloon.m_rigidbody.useGravity = false;
        balloon.gameObject.AddComponent<AffectedByWind>();
    }

    static void BuildNightLamp()
    {
        // A tap raises LightingChangedToNight; the lamp has nothing else beyond Placeable.
        Placeable<BaseWorldObject>("NightLamp", 0.1f).gameObject.AddComponent<OnTapGameplayEvent>().m_eventId = GameplayEventId.LightingChangedToNight;
    }

    static void BuildTinCanPhone()
    {
        // Two cans on a string: the second comes along on the first; deleting either deletes both.
        BaseWorldObject can = Placeable<BaseWorldObject>("TinCanPhone", 0.08f);
        // 0.16 to the side is two can widths of 0.08, so the cans stand apart.
        BaseWorldObject other = Part<BaseWorldObject>("TinCanPartner", can.transform, new Vector3(0.16f, 0f, 0f));
        StandingBox(other, Vector3.one * 0.08f);
        other.gameObject.AddComponent<Pinnable>();
        // Each LinkedObject names the other can's object as its partner.
        can.gameObject.AddComponent<LinkedObject>().m_partner = other.gameObject;
        other.gameObject.AddComponent<LinkedObject>().m_partner = can.gameObject;
    }
}
