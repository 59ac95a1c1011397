/*
 * Builds every template and data asset in one host batch, under a single holder that is
 * deactivated before anything is created in it. World, Vfx, Bubble and the other helpers create
 * the pieces. World also records each menu-entry object in s_worldEntries, and that list later
 * feeds the all-objects menu and the name lookups used for spawn orders. The order of Build
 * matters: shared VFX first, then the person before the first house that holds him, then the topic
 * builders, then the menu and spawn-order data that search their entries, then the story states
 * and UI templates.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prefab templates and data assets of the game, built in code as the Unity project's prefab and asset files held
/// them. Templates sit under an inactive holder (root active: no Awake, not found, clones come out active); the world
/// ones carry a PrefabIdentifier (id from the name) and are registered under PrefabManager's resource path.
/// </summary>
public static partial class Prefabs
{
    /// <summary>
    /// Every World template is registered at this path plus "/" plus its name. For example, the UFO
    /// enemy becomes "Prefabs/EnemyUFO".
    /// </summary>
    public const string kResourcePath = "Prefabs";

    /// <summary>
    /// This holder is the parent of every template built here, and it stays inactive.
    /// </summary>
    public static Transform s_holder;

    // World objects, scenario states, VFX
    public static BasePerson s_person;
    public static FirstHouse s_firstHouse;
    public static ObjectBubble s_objectBubble;
    public static DigPoint s_digPoint;
    public static GameObject s_storyStartState;
    public static GameObject s_spawnVFX;
    public static GameObject s_tapVFX;
    public static GameObject s_sparkles;
    public static GameObject s_audioSource;

    // UI templates
    public static InventoryEntry s_inventoryEntry;
    public static ObjectMenuEntry s_objectMenuEntry;
    public static ContextMenuEntry s_contextMenuEntry;
    public static DeleteContextMenuEntry s_deleteEntry;
    public static SpinContextMenuEntry s_spinEntry;
    public static GameSaveCard s_gameSaveCard;
    public static CollectionEntry s_collectionEntry;

    /// <summary>The menu entry of every registered world object, in the order built (the sandbox menu shows them all).</summary>
    public static List<ObjectMenuEntryData> s_worldEntries = new List<ObjectMenuEntryData>();
    /// <summary>The bubble spawn orders of the categories other than dig points, added by the topic builders.</summary>
    public static List<ObjectBubbleSpawnOrderData> s_categorySpawnOrders = new List<ObjectBubbleSpawnOrderData>();

    // Data assets
    public static ObjectMenuData s_storyInventoryData;
    public static ObjectMenuData s_allObjectsData;
    public static ObjectBubbleSpawnOrderData[] s_spawnOrderDatas;
    public static ObjectBubbleSpawnOrderData s_randomSpawnOrderData;

    public static void Build()
    {
        EngineLoop.HostBatch(delegate
        {
            s_holder = new GameObject("Prefabs").transform;
            // Deactivated before any template is created under it, so none of the children ever
            // start active inside the holder.
            s_holder.gameObject.SetActive(false);
            // Cleared so that another call to Build does not keep the previous run's entries and
            // spawn orders.
            s_worldEntries.Clear();
            s_categorySpawnOrders.Clear();

            // Built first because Projectile, Enemy and other builders copy these fields when they
            // run.
            s_spawnVFX = Vfx("SpawnVFX");
            s_tapVFX = Vfx("TapVFX");
            s_sparkles = Vfx("Sparkles", 0f);
            s_audioSource = Make.New<AudioSource>("DefaultAudioSource", s_holder).gameObject;

            // The person comes before the first house, because the house uses s_person as its
            // initial occupant.
            s_person = BuildPerson();
            s_firstHouse = BuildFirstHouse();
            s_objectBubble = BuildObjectBubble();
            s_digPoint = BuildDigPoint();

            BuildBubblePrefabs();
            BuildHandlingPrefabs();
            BuildStoryPrefabs();
            BuildPersonScenarioPrefabs();
            BuildObjectScenarioPrefabs();
            // The engine builder runs before the spawn orders, since the dig-point order reads
            // s_engines[0].
            BuildEnginePrefabs();
            BuildShooterPrefabs();

            s_storyInventoryData = MenuData("StoryInventory", s_firstHouse.m_objectMenuEntryData);
            // Built after every topic builder, so it holds all registered menu entries except the
            // dig point, which BuildDigPoint removes.
            s_allObjectsData = MenuData("AllObjects", s_worldEntries.ToArray());
            // The random fallback holds what starts the scenarios; the scenarios' own bubbles hold what no other category gives.
            s_randomSpawnOrderData = SpawnOrder(ObjectBubbleSpawnOrderData.Category.Unassigned, Entries("FirstHouse", "Person", "House", "Key",
                "Pyramid", "WateringCan", "Sun", "Moon", "Cup", "Toilet", "Donut", "Cloud"));
            // Appended after any orders the topic builders added earlier in Build.
            s_categorySpawnOrders.Add(SpawnOrder(ObjectBubbleSpawnOrderData.Category.House, Entries("Rock", "Pebble", "Bridge", "Seesaw", "TinCanPhone")));
            s_categorySpawnOrders.Add(SpawnOrder(ObjectBubbleSpawnOrderData.Category.Pyramid, Entries("Flower", "FlowerSpring", "NightLamp", "Balloon")));
            s_categorySpawnOrders.Add(SpawnOrder(ObjectBubbleSpawnOrderData.Category.Cup, Entries("RubberDuck", "Faucet", "WaterDrop")));
            s_categorySpawnOrders.Add(SpawnOrder(ObjectBubbleSpawnOrderData.Category.Toilet, Entries("Poop", "UFO", "SnowMan")));
            // Inserted at index 0, so the dig-point order comes first in s_spawnOrderDatas, ahead
            // of the topic builders' orders and the four added above.
            s_categorySpawnOrders.Insert(0, SpawnOrder(ObjectBubbleSpawnOrderData.Category.DigPoint, s_sprout.m_objectMenuEntryData, s_sunflowerSprout.m_objectMenuEntryData, s_engines[0].m_objectMenuEntryData));
            s_spawnOrderDatas = s_categorySpawnOrders.ToArray();

            // Built late because the story chain reads s_firstHouse and s_digPoint and needs them
            // set.
            s_storyStartState = BuildStoryStates();
            BuildUITemplates();
        });
    }

    // Each in its own file (Prefabs.<Topic>.cs): dig points and bubbles, objects to handle, the story, the world objects
    // of the person's scenarios, the other world objects with scenarios of their own, the rocket engines, shooter mode.
    static partial void BuildBubblePrefabs();
    static partial void BuildHandlingPrefabs();
    static partial void BuildStoryPrefabs();
    static partial void BuildPersonScenarioPrefabs();
    static partial void BuildObjectScenarioPrefabs();
    static partial void BuildEnginePrefabs();
    static partial void BuildShooterPrefabs();

    /// <summary>A registered template: the component on a root under the holder, with its PrefabIdentifier id.</summary>
    static T World<T>(string name, bool menuEntry = true) where T : Component
    {
        T c = Make.New<T>(name, s_holder);
        PrefabIdentifier id = menuEntry ? c.gameObject.AddComponent<ObjectMenuEntryData>() : c.gameObject.AddComponent<PrefabIdentifier>();
        id.InitFromName();
        ObjectMenuEntryData entry = id as ObjectMenuEntryData;
        if (entry != null)
        {
            entry.m_displayName = name;
            s_worldEntries.Add(entry);
        }
        BaseWorldObject worldObject = c as BaseWorldObject;
        if (worldObject != null)
        {
            worldObject.m_objectMenuEntryData = entry;
            // Every world object starts with an empty array of context menu entries rather than
            // null.
            worldObject.m_contextMenuEntries = new ContextMenuEntryData[0];
        }
        Resources.HostRegister(kResourcePath + "/" + name, c.gameObject);
        return c;
    }

    static GameObject Vfx(string name, float duration = 1f)
    {
        ParticleSystem particles = Make.New<ParticleSystem>(name, s_holder);
        // A duration of 0 or less skips both the duration and the OneShotParticle, so Sparkles
        // keeps its default duration and gets no OneShotParticle.
        if (duration > 0f)
        {
            ParticleSystem.MainModule main = particles.main;
            main.duration = duration;
            particles.gameObject.AddComponent<OneShotParticle>();
        }
        return particles.gameObject;
    }

    static BasePerson.PersonScenarioTextBubbleData Say(string text, float displayTime = 3f)
    {
        BasePerson.PersonScenarioTextBubbleData data = new BasePerson.PersonScenarioTextBubbleData();
        data.m_frontTexture = Make.Texture(text);
        // The localization term is left empty, so these bubbles show only their front texture,
        // drawn from the given text.
        data.m_localizationTerm = "";
        data.m_displayTime = displayTime;
        return data;
    }

    public static BasePerson.PersonScenarioTextBubbleData[] Dialog(params string[] lines)
    {
        // The result has one element per line, in order. With no lines, it is an empty array.
        BasePerson.PersonScenarioTextBubbleData[] set = new BasePerson.PersonScenarioTextBubbleData[lines.Length];
        for (int i = 0; i < lines.Length; i++)
        {
            set[i] = Say(lines[i]);
        }
        return set;
    }

    public static BasePerson.PersonScenarioTextBubbleData Line(string text)
    {
        return Say(text);
    }

    /// <summary>A world-space text bubble of that size; its default material is named after what its art shows.</summary>
    static TextBubble Bubble(string name, Transform parent, Vector3 localPosition, string defaultText, float size = 1f)
    {
        TextBubble bubble = Make.New<TextBubble>(name, parent, localPosition);
        // The size becomes a uniform scale. The person's bubble uses 0.1, for example.
        bubble.transform.localScale = Vector3.one * size;
        bubble.m_renderer = Make.Renderer(defaultText, bubble.transform);
        // Each bubble template starts inactive.
        bubble.gameObject.SetActive(false);
        return bubble;
    }

    /// <summary>A box collider of that size standing on the pivot. A prefab's root keeps scale 1, the size that the game
    /// takes for an object's own (the rays, bubbles and houses size it from there), so its size is in its parts.</summary>
    static BoxCollider StandingBox(Component obj, Vector3 size)
    {
        BoxCollider box = obj.gameObject.AddComponent<BoxCollider>();
        box.size = size;
        // Centring the box at half its height puts the bottom on the pivot. For example, the
        // person's 0.1-tall box is centred at 0.05.
        box.center = new Vector3(0f, size.y * 0.5f, 0f);
        return box;
    }

    /// <summary>A model of the object at its size: a child renderer (a blank material of its name) filling that box.</summary>
    static MeshRenderer Model(string name, Transform parent, Vector3 size, Vector3 center)
    {
        MeshRenderer model = Make.Renderer(name, parent);
        model.transform.localPosition = center;
        model.transform.localScale = size;
        return model;
    }

    static BasePerson BuildPerson()
    {
        BasePerson person = World<BasePerson>("Person");
        person.m_moveSpeed = 0.1f;
        person.gameObject.AddComponent<Animator>();
        StandingBox(person, new Vector3(0.05f, 0.1f, 0.05f));
        person.gameObject.AddComponent<Pinnable>();
        // The bubble sits at 0.2, above the 0.1-tall body. The head attach point at 0.12 sits just
        // over the body.
        person.m_textBubble = Bubble("PersonTextBubble", person.transform, new Vector3(0f, 0.2f, 0f), "...", 0.1f);
        person.m_scanningGearAnimator = Make.New<Animator>("ScanningGear", person.transform);
        person.m_fishingRodAnimator = Make.New<Animator>("FishingRod", person.transform);
        person.m_poopSpawnPos = Make.New<Transform>("PoopSpawnPos", person.transform);
        person.m_pinnedObjectAttachPos = Make.New<Transform>("Head", person.transform, new Vector3(0f, 0.12f, 0f));
        // The lists the person reads are filled with empty arrays rather than left null, and there
        // is a single random question.
        person.m_movementVFX = new ParticleSystem[0];
        person.m_poopPrefabs = new GameObject[0];
        person.m_textBubbleHiTexture = Make.Texture("Hi!");
        person.m_textBubbleWhatIsThisTexture = Make.Texture("What is this?");
        person.m_textBubbleRandomQuestions = new Texture[] { Make.Texture("What does it do?") };
        // This array has one term to match the one random-question texture. Both arrays need the
        // same length if more questions are added.
        person.m_randomQuestionsTranslationTerms = new string[] { "" };
        person.m_engineTakeOffTextBubbleDatas = new BasePerson.PersonScenarioTextBubbleData[0];
        person.m_engineCrashTextBubbleDatas = new BasePerson.PersonScenarioTextBubbleData[0];
        person.m_finalSequenceCountDownTextBubbleDatas = new BasePerson.PersonScenarioTextBubbleData[0];
        return person;
    }

    static FirstHouse BuildFirstHouse()
    {
        FirstHouse house = World<FirstHouse>("FirstHouse");
        house.gameObject.AddComponent<Animator>();
        Body(house, Vector3.one * 0.2f);
        // The person's path runs from the door point 0.12 in front of the house to the house's own
        // pivot.
        house.m_path = new Transform[]
        {
            Make.New<Transform>("PathDoor", house.transform, new Vector3(0f, 0f, 0.12f)),
            Make.New<Transform>("PathInside", house.transform, new Vector3(0f, 0f, 0f)),
        };
        house.m_personJoint = Make.New<Transform>("PersonJoint", house.transform, new Vector3(0f, 0.04f, 0f));
        house.m_personJoint.localScale = Vector3.one * 0.1f; // the house sizes its occupant 10 in here: he stays at size 1
        // The person's destination on leaving is 0.4 in front of the house.
        house.m_leaveDest = Make.New<Transform>("LeaveDest", house.transform, new Vector3(0f, 0f, 0.4f));
        house.m_objectSpawnPos = Make.New<Transform>("ObjectSpawnPos", house.transform, new Vector3(0f, 0.3f, 0f));
        // The house's bubble is scaled 0.2 and sits 0.3 up, level with the object spawn position.
        house.m_textBubble = Bubble("HouseTextBubble", house.transform, new Vector3(0f, 0.3f, 0f), "Come closer!", 0.2f);
        house.m_initialOccupyingObjectPrefab = s_person.gameObject;
        return house;
    }

    static ObjectBubble BuildObjectBubble()
    {
        ObjectBubble bubble = World<ObjectBubble>("ObjectBubble", false);
        bubble.m_canBeManipulated = false;
        bubble.gameObject.AddComponent<SphereCollider>().radius = 0.075f;
        bubble.m_spin = bubble.gameObject.AddComponent<Spin>();
        bubble.m_textMesh = Make.New<Text>("ObjectBubbleText", bubble.transform);
        bubble.m_textMesh.transform.localScale = Vector3.one * 0.15f;
        return bubble;
    }

    static DigPoint BuildDigPoint()
    {
        DigPoint digPoint = World<DigPoint>("DigPoint");
        // World adds every menu entry to s_worldEntries, so the dig point is taken out right away.
        // It keeps its menu entry data but stays out of the all-objects menu and out of the name
        // lookups.
        s_worldEntries.Remove(digPoint.m_objectMenuEntryData);
        digPoint.m_canBeManipulated = false;
        digPoint.m_shouldBeSaved = false; // its lifetime and dig stage are not saved, nor is it in the game's dig point list
        // A flat 0.2 by 0.2 pad, 0.02 thick, centred on the pivot.
        digPoint.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.02f, 0.2f);
        digPoint.m_category = ObjectBubbleSpawnOrderData.Category.DigPoint;
        digPoint.m_objectSpawnPos = Make.New<Transform>("ObjectSpawnPos", digPoint.transform, new Vector3(0f, 0.2f, 0f));
        digPoint.m_digVFXPrefab = Vfx("DigVFX");
        // Three dig frames of the same 0.2 size, all at the pivot.
        digPoint.m_digFrames = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            digPoint.m_digFrames[i] = Model("DigFrame" + i, digPoint.transform, Vector3.one * 0.2f, Vector3.zero).gameObject;
        }
        return digPoint;
    }

    static ObjectMenuData MenuData(string name, params ObjectMenuEntryData[] entries)
    {
        ObjectMenuData data = Make.Data<ObjectMenuData>(name);
        data.m_entries = entries;
        return data;
    }

    /// <summary>The registered world objects' menu entries of those names.</summary>
    static ObjectMenuEntryData[] Entries(params string[] names)
    {
        // Looks up each name by display name in s_worldEntries. A name with no match leaves a null
        // slot in its place, because List.Find returns null when nothing matches.
        return System.Array.ConvertAll(names, name => s_worldEntries.Find(entry => entry.m_displayName == name));
    }

    static ObjectBubbleSpawnOrderData SpawnOrder(ObjectBubbleSpawnOrderData.Category category, params ObjectMenuEntryData[] order)
    {
        // The asset takes its name from the category, so House gives "HouseSpawnOrder".
        ObjectBubbleSpawnOrderData data = Make.Data<ObjectBubbleSpawnOrderData>(category + "SpawnOrder");
        data.m_category = category;
        data.m_spawnOrder = order;
        return data;
    }

    static void BuildUITemplates()
    {
        s_objectMenuEntry = Make.UI<ObjectMenuEntry>("ObjectMenuEntry", s_holder, 0f, 0f, 120f, 120f);
        MenuEntryParts(s_objectMenuEntry);

        s_inventoryEntry = Make.UI<InventoryEntry>("InventoryEntry", s_holder, 0f, 0f, 120f, 120f);
        MenuEntryParts(s_inventoryEntry);
        // The grab icon and the amount container are 30-unit squares set at offsets of 40 inside
        // the 120-unit entry.
        s_inventoryEntry.m_grabIcon = Make.Group("GrabIcon", s_inventoryEntry.transform, 40f, 40f, 30f, 30f);
        s_inventoryEntry.m_amountContainer = Make.Group("Amount", s_inventoryEntry.transform, -40f, 40f, 30f, 30f);
        s_inventoryEntry.m_amountLabel = Make.Label("AmountLabel", s_inventoryEntry.m_amountContainer.transform, 0f, 0f, "1");

        s_contextMenuEntry = Make.Button<ContextMenuEntry>("ContextMenuEntry", s_holder, 0f, 0f);
        s_contextMenuEntry.m_icon = Make.UI<RawImage>("Icon", s_contextMenuEntry.transform, 0f, 0f, 80f, 80f);
        // Raycasts are off on the icon so it does not take the clicks meant for the entry's
        // button.
        s_contextMenuEntry.m_icon.raycastTarget = false;
        s_contextMenuEntry.m_label = Make.Label("Label", s_contextMenuEntry.transform, 0f, -50f, "");

        s_collectionEntry = Make.UI<CollectionEntry>("CollectionEntry", s_holder, 0f, 0f, 120f, 120f);
        s_collectionEntry.m_icon = Make.UI<Image>("Icon", s_collectionEntry.transform, 0f, 0f, 120f, 120f);
        s_collectionEntry.m_label = Make.Label("Label", s_collectionEntry.transform, 0f, -50f, "");
        s_collectionEntry.m_grabIcon = Make.Group("GrabIcon", s_collectionEntry.transform, 40f, 40f, 30f, 30f);

        s_deleteEntry = ContextEntry<DeleteContextMenuEntry>("DeleteEntry", "Delete");
        // The listener is added only after ContextEntry has created m_data and its UnityEvent.
        // Adding it before that would fail, because the event would not exist yet.
        s_deleteEntry.m_data.m_action.AddListener(s_deleteEntry.DeleteTarget);
        s_spinEntry = ContextEntry<SpinContextMenuEntry>("SpinEntry", "Spin");
        s_spinEntry.m_data.m_action.AddListener(s_spinEntry.SpinTarget);

        GameSaveCard card = Make.UI<GameSaveCard>("GameSaveCard", s_holder, 0f, 0f, 1200f, 160f);
        card.m_background = card.gameObject.AddComponent<Image>();
        card.m_background.raycastTarget = false;
        card.m_thumbnail = Make.UI<RawImage>("Thumbnail", card.transform, -500f, 0f, 200f, 150f);
        card.m_thumbnail.raycastTarget = false;
        card.m_nameLabel = Make.Label("WorldName", card.transform, -200f, 40f, "");
        card.m_playModeLabel = Make.Label("PlayMode", card.transform, -200f, 0f, "");
        card.m_timeStampLabel = Make.Label("TimeStamp", card.transform, -200f, -40f, "");
        // The buttons call methods on this card template, so each clone made from it is wired to
        // its own card.
        Make.Button("LoadSaveButton", card.transform, 250f, 0f, "Load", card.OnLoadPressed);
        Make.Button("DeleteSaveButton", card.transform, 500f, 0f, "Delete", card.OnDeletePressed);
        // The confirmation prompt covers the whole 1200 by 160 card. Its Yes button deletes the
        // save and its No button hides the prompt.
        card.m_deleteConfirmationPrompt = Make.Group("DeleteSavePrompt", card.transform, 0f, 0f, 1200f, 160f, false);
        Make.Button("DeleteSaveYesButton", card.m_deleteConfirmationPrompt.transform, 250f, 0f, "Yes", card.Delete);
        Make.Button("DeleteSaveNoButton", card.m_deleteConfirmationPrompt.transform, 500f, 0f, "No", card.HideComfirmationPrompt);
        s_gameSaveCard = card;
    }

    static T ContextEntry<T>(string name, string label) where T : ContextMenuEntry
    {
        // Shared by the delete and spin entries: an icon with raycasts off, a label, and fresh
        // data whose event starts empty.
        T entry = Make.Button<T>(name, s_holder, 0f, 0f);
        entry.m_icon = Make.UI<RawImage>("Icon", entry.transform, 0f, 0f, 80f, 80f);
        entry.m_icon.raycastTarget = false;
        entry.m_label = Make.Label("Label", entry.transform, 0f, -50f, label);
        entry.m_data = new ContextMenuEntryData();
        entry.m_data.m_label = label;
        entry.m_data.m_action = new UnityEngine.Events.UnityEvent();
        return entry;
    }

    static void MenuEntryParts(ObjectMenuEntry entry)
    {
        // The entry's own Image on its root serves as its icon, and the label sits 50 units below
        // it.
        entry.m_icon = entry.gameObject.AddComponent<Image>();
        entry.m_label = Make.Label("Label", entry.transform, 0f, -50f, "");
    }
}
