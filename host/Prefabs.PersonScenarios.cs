/*
 * Builds the template objects for scenarios that involve the person and adjusts the person
 * template for them. The three resource producers come first because their menu entries are the
 * hints in the pyramid's and the cup's growth data. The pyramid is kept in s_pyramid so its UFO
 * list can be filled later, and the poop is built before the person's poop list is set. Body
 * (collider, model, Pinnable), Entry (a context entry with one listener) and Growth (ten of one
 * resource with one producer hint and a hint texture) are shared by the builders. s_person must
 * already be built, since several hints and the final block read it.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The world objects with scenarios of their own that the person takes part in: House and Key (dungeon adventure),
/// Pyramid (grows on water, sunlight and moonlight; treasure hunt), Cup (fills with water; fishing), Toilet and Poop (flush),
/// Donut (a person eats it, grows fat, poops), and the Sun, Moon and WateringCan whose particles carry those resources.
/// Context-menu entries call their handlers as the inspector's persistent calls did. The Pyramid's UFO prefabs are built
/// in Prefabs.ObjectScenarios.cs: its m_ufoPrefabs is left empty here, and the UFO's builder fills it.
/// </summary>
public static partial class Prefabs
{
    /// <summary>The pyramid template, whose m_ufoPrefabs the UFO's builder may fill.</summary>
    public static Pyramid s_pyramid;

    static partial void BuildPersonScenarioPrefabs()
    {
        // Each Producer call returns only the producer's menu entry, which is all the growth data
        // needs.
        ObjectMenuEntryData water = Producer("WateringCan", GameplayResourceType.Water);
        ObjectMenuEntryData sunlight = Producer("Sun", GameplayResourceType.Sunlight);
        ObjectMenuEntryData moonlight = Producer("Moon", GameplayResourceType.Moonlight);
        BuildHouse();
        // The key is a thin 0.03 × 0.06 × 0.01 box with a dynamic body.
        Body(World<Key>("Key"), new Vector3(0.03f, 0.06f, 0.01f)).gameObject.AddComponent<Rigidbody>();
        s_pyramid = BuildPyramid(water, sunlight, moonlight);
        BuildCup(water);
        // A 0.04 cube with a dynamic body. This one template fills all of the person's poop slots
        // below.
        Poop poop = Body(World<Poop>("Poop"), Vector3.one * 0.04f);
        poop.gameObject.AddComponent<Rigidbody>();
        poop.m_hoverDistance = 0.05f;
        BuildToilet();
        BuildDonut();

        // The person's part in these scenarios: a body that they stop (m_rigidbody.velocity) when they let him go,
        // and the seven poops (a toilet's worth) that he makes after a donut, from behind him.
        if (s_person.GetComponent<Rigidbody>() == null)
        {
            // Unity allows only one Rigidbody per object. Without this check, AddComponent would
            // return null and setting isKinematic would throw.
            s_person.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        }
        // Needs m_poopSpawnPos to be present already. The spawn point is 0.05 up and 0.05 behind
        // the person.
        s_person.m_poopSpawnPos.localPosition = new Vector3(0f, 0.05f, -0.05f);
        s_person.m_poopPrefabs = new GameObject[7];
        for (int i = 0; i < 7; i++)
        {
            s_person.m_poopPrefabs[i] = poop.gameObject;
        }
    }

    /// <summary>The world object's collider (a box standing on its pivot), model and placement.</summary>
    static T Body<T>(T obj, Vector3 size) where T : BaseWorldObject
    {
        // The model takes the collider's size and centre, so the model and the box cover the same
        // space. The method returns the same object, so calls can be chained.
        Model(obj.name + "Model", obj.transform, size, StandingBox(obj, size).center);
        obj.gameObject.AddComponent<Pinnable>();
        return obj;
    }

    static ContextMenuEntryData Entry(string label, UnityAction action, bool enabled = true)
    {
        ContextMenuEntryData data = new ContextMenuEntryData();
        data.m_label = label;
        // The icon is a blank texture named by the label.
        data.m_icon = Make.Texture(label);
        // Each entry gets a new UnityEvent with exactly one listener. enabled defaults to true,
        // and passing false makes an entry start greyed.
        data.m_action = new UnityEvent();
        data.m_action.AddListener(action);
        data.m_enabled = enabled;
        return data;
    }

    static GameplayResourceGrowthData Growth(GameplayResourceType type, ObjectMenuEntryData producer, string hint)
    {
        GameplayResourceGrowthData data = new GameplayResourceGrowthData();
        data.m_requiredResourceType = type;
        // The amount is fixed at ten, unlike Need in the other builder file, and there is always
        // exactly one hint, the producer's entry.
        data.m_requiredResourceAmount = 10;
        data.m_hintObjectMenuEntryDatas = new ObjectMenuEntryData[] { producer };
        data.m_hintTexture = Make.Texture(hint);
        return data;
    }

    /// <summary>A world object whose nozzle sends particles of one resource to the growth data that asks for it; the
    /// particle system sits under the nozzle turned so that it emits along the nozzle's up, which the producer aims.</summary>
    static ObjectMenuEntryData Producer(string name, GameplayResourceType type)
    {
        // A 0.08 cube; the nozzle at y 0.1 sits 0.02 above its top.
        BaseWorldObject obj = Body(World<BaseWorldObject>(name), Vector3.one * 0.08f);
        Transform nozzle = Make.New<Transform>(name + "Nozzle", obj.transform, new Vector3(0f, 0.1f, 0f));
        ParticleSystem particles = Make.New<ParticleSystem>(type + "Particles", nozzle);
        // A −90° turn about x points emission along the nozzle's up.
        particles.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
        ParticleSystem.MainModule main = particles.main;
        main.startSpeed = 2f;
        // Speed 2 with a gravity multiplier of 0.2 gives a stream that arcs gently down.
        main.gravityModifierMultiplier = 0.2f;
        ParticleSystem.CollisionModule collision = particles.collision;
        collision.collidesWith = ~LayerMask.GetMask("Ignore Raycast");
        particles.gameObject.AddComponent<GameplayResourceParticle>().m_resourceType = type;
        // Here the producer is on the nozzle, not on its own pivot object, and the nozzle is its
        // aim.
        ParticleResourceProducer producer = nozzle.gameObject.AddComponent<ParticleResourceProducer>();
        producer.m_producedResourceType = type;
        producer.m_particleSystem = particles;
        producer.m_pivot = nozzle;
        return obj.m_objectMenuEntryData;
    }

    static void BuildHouse()
    {
        House house = World<House>("House");
        // A 0.2 cube, so the front face is at z = 0.1.
        Body(house, Vector3.one * 0.2f);
        house.gameObject.AddComponent<Animator>();
        house.m_category = ObjectBubbleSpawnOrderData.Category.House;
        // The path runs from just outside the front face (z = 0.12) to the house's centre.
        house.m_path = new Transform[]
        {
            Make.New<Transform>("HousePathDoor", house.transform, new Vector3(0f, 0f, 0.12f)),
            Make.New<Transform>("HousePathInside", house.transform, new Vector3(0f, 0f, 0f)),
        };
        house.m_personJoint = Make.New<Transform>("HousePersonJoint", house.transform, new Vector3(0f, 0.04f, 0f));
        house.m_personJoint.localScale = Vector3.one * 0.1f; // the house sizes its occupant 10 in here: he stays at size 1
        house.m_objectSpawnPos = Make.New<Transform>("HouseObjectSpawnPos", house.transform, new Vector3(0f, 0.3f, 0f));
        house.m_pinnedObjectAttachPos = Make.New<Transform>("HouseRoof", house.transform, new Vector3(0f, 0.2f, 0f));
        // The dungeon start is at z 0.16, further out than the door point. The key hold point is
        // on the front at 0.1 high.
        house.m_dungeonStart = Make.New<Transform>("DungeonStart", house.transform, new Vector3(0f, 0f, 0.16f));
        house.m_keyHoldPos = Make.New<Transform>("KeyHoldPos", house.transform, new Vector3(0f, 0.1f, 0.11f));
        house.m_keyHoleSparkles = Vfx("KeyHoleSparkles", 0f);
        // The sparkles are moved under the key hold point and start hidden.
        house.m_keyHoleSparkles.transform.SetParent(house.m_keyHoldPos, false);
        house.m_keyHoleSparkles.SetActive(false);
        house.m_unlockVFX = Vfx("UnlockVFX");
        house.m_keyHintTexture = Make.Texture("Use the key!");
        house.m_personHintTexture = Make.Texture("Need a person!");
        house.m_personHintObjectMenuEntryData = s_person.m_objectMenuEntryData;
        // Adventure starts disabled.
        house.m_contextMenuEntries = new ContextMenuEntryData[] { Entry("Adventure", house.StartAdventure, false) };
    }

    static Pyramid BuildPyramid(ObjectMenuEntryData water, ObjectMenuEntryData sunlight, ObjectMenuEntryData moonlight)
    {
        // 0.1 wide and 0.08 tall, so its front face is at z = 0.05.
        Pyramid pyramid = Body(World<Pyramid>("Pyramid"), new Vector3(0.1f, 0.08f, 0.1f));
        Animator animator = pyramid.gameObject.AddComponent<Animator>();
        animator.HostAddTransition("Grow", "Pyramid_Idle");
        pyramid.m_category = ObjectBubbleSpawnOrderData.Category.Pyramid;
        // The pyramid needs ten each of water, sunlight and moonlight, and each hint is the
        // matching producer's entry.
        pyramid.m_growthDatas = new GameplayResourceGrowthData[]
        {
            Growth(GameplayResourceType.Water, water, "Need water!"),
            Growth(GameplayResourceType.Sunlight, sunlight, "Need sunlight!"),
            Growth(GameplayResourceType.Moonlight, moonlight, "Need moonlight!"),
        };
        // An empty array, not null, until BuildObjectScenarioPrefabs sets the three UFO
        // references.
        pyramid.m_ufoPrefabs = new GameObject[0];
        // The adventure start is at z 0.08, in front of the 0.05 face. The entrance path runs from
        // that face to a chamber 0.01 above the centre.
        pyramid.m_adventureStart = Make.New<Transform>("AdventureStart", pyramid.transform, new Vector3(0f, 0f, 0.08f));
        pyramid.m_entrancePath = new Transform[]
        {
            Make.New<Transform>("PyramidEntrance", pyramid.transform, new Vector3(0f, 0f, 0.05f)),
            Make.New<Transform>("PyramidChamber", pyramid.transform, new Vector3(0f, 0.01f, 0f)),
        };
        // The hint point is 0.12 up, 0.04 above the 0.08 top; bubbles spawn 0.15 up.
        pyramid.m_hintPos = Make.New<Transform>("PyramidHintPos", pyramid.transform, new Vector3(0f, 0.12f, 0f));
        pyramid.m_objectSpawnPos = Make.New<Transform>("PyramidObjectSpawnPos", pyramid.transform, new Vector3(0f, 0.15f, 0f));
        pyramid.m_growHintTexture = Make.Texture("Make me bigger!");
        pyramid.m_ufoHintTexture = Make.Texture("The UFOs first!");
        pyramid.m_personHintTexture = Make.Texture("Need a person!");
        pyramid.m_personHintObjectMenuEntryData = s_person.m_objectMenuEntryData;
        // The three resource toggles start enabled, and Treasure starts disabled.
        pyramid.m_contextMenuEntries = new ContextMenuEntryData[]
        {
            Entry("Water", pyramid.ToggleWater),
            Entry("Sunlight", pyramid.ToggleSunlight),
            Entry("Moonlight", pyramid.ToggleMoonLight),
            Entry("Treasure", pyramid.StartTreasureHunt, false),
        };
        return pyramid;
    }

    static void BuildCup(ObjectMenuEntryData water)
    {
        Cup cup = Body(World<Cup>("Cup"), new Vector3(0.06f, 0.06f, 0.06f));
        cup.gameObject.AddComponent<Animator>();
        cup.m_category = ObjectBubbleSpawnOrderData.Category.Cup;
        cup.m_growthData = Growth(GameplayResourceType.Water, water, "Need water!");
        // The fishing point is at the rim, at the top of the 0.06 box, 0.02 forward.
        cup.m_fishingTeleportPos = Make.New<Transform>("FishingPos", cup.transform, new Vector3(0f, 0.06f, 0.02f));
        cup.m_objectSpawnPos = Make.New<Transform>("CupObjectSpawnPos", cup.transform, new Vector3(0f, 0.12f, 0f));
        cup.m_waterRippleVFX = Vfx("WaterRipple", 0f);
        cup.m_waterRippleVFX.transform.SetParent(cup.transform, false);
        // The ripple is moved under the cup and starts hidden.
        cup.m_waterRippleVFX.SetActive(false);
        cup.m_growHintTex = Make.Texture("Make me bigger!");
        cup.m_personHintTexture = Make.Texture("Need a person!");
        cup.m_personHintObjectMenuEntryData = s_person.m_objectMenuEntryData;
        cup.m_contextMenuEntries = new ContextMenuEntryData[] { Entry("Water", cup.ToggleWater), Entry("Fish", cup.StartFishing) };
    }

    /// <summary>The flush animation lives on the toilet's model, whose event DestroyPoop its catcher passes on.</summary>
    static void BuildToilet()
    {
        // 0.2 tall, so the poop anchor at 0.22 below sits 0.02 above the top.
        Toilet toilet = Body(World<Toilet>("Toilet"), new Vector3(0.15f, 0.2f, 0.15f));
        // The model is a child at the pivot. Both flush states raise DestroyPoop, which the
        // catcher on the same object receives.
        Animator model = Make.New<Animator>("ToiletModel", toilet.transform);
        model.gameObject.AddComponent<ToiletAnimationEventCatcher>();
        model.HostAddTransition("Flush", "Flush");
        model.HostAddTransition("FlushFast", "FlushFast");
        model.HostAddStateEvent("Flush", "DestroyPoop");
        model.HostAddStateEvent("FlushFast", "DestroyPoop");
        toilet.m_category = ObjectBubbleSpawnOrderData.Category.Toilet;
        toilet.m_poopAnchor = Make.New<Transform>("PoopAnchor", toilet.transform, new Vector3(0f, 0.22f, 0f));
        toilet.m_objectSpawnPos = Make.New<Transform>("ToiletObjectSpawnPos", toilet.transform, new Vector3(0f, 0.35f, 0f));
        toilet.m_poopHintTexture = Make.Texture("Need more poop!");
        toilet.m_contextMenuEntries = new ContextMenuEntryData[] { Entry("Flush", toilet.DoFlush) };
    }

    static void BuildDonut()
    {
        // A flat 0.1 × 0.03 × 0.1 ring.
        Donut donut = Body(World<Donut>("Donut"), new Vector3(0.1f, 0.03f, 0.1f));
        donut.m_model = Make.New<Transform>("DonutModel", donut.transform);
        // Four pieces under the model, each a renderer with a blank material of its own.
        donut.m_segments = new GameObject[4];
        for (int i = 0; i < donut.m_segments.Length; i++)
        {
            donut.m_segments[i] = Make.Renderer("DonutPiece" + i, donut.m_model).gameObject;
        }
        // The seat is 0.07 forward, past the 0.05 half-depth, at the donut's top height. The bite
        // point is 0.04 forward, just inside the rim.
        donut.m_personTeleportPos = Make.New<Transform>("DonutSeat", donut.transform, new Vector3(0f, 0.03f, 0.07f));
        donut.m_eatVFXSpawnPos = Make.New<Transform>("DonutBitePos", donut.transform, new Vector3(0f, 0.03f, 0.04f));
        donut.m_eatVFXPrefab = Vfx("EatVFX");
        donut.m_personHintTexture = Make.Texture("Need a person!");
        donut.m_personHintObjectMenuEntryData = s_person.m_objectMenuEntryData;
        donut.m_contextMenuEntries = new ContextMenuEntryData[] { Entry("Eat", donut.Eat) };
    }
}
