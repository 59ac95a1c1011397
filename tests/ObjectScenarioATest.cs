/*
 * Plays the first set of object scenarios in two setups. StartSandbox launches a fresh host
 * straight into a sandbox game; StartStory plays the new-game flow into story mode. Place, Use and
 * Aim turn placing from the menu, context-menu use and aiming the phone into host commands. Place
 * also adds story inventory entries first, and returns the last object of the type found so the
 * checks act on the one just placed. Each fact waits fixed seconds for animations and scenario
 * steps, then checks animator parameters, metadata flags, context-menu entry states, hints and
 * object bubbles.
 */
using System.Globalization;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 15 (first set): the House and Key, Pyramid, Cup, Toilet and Poop, and Donut scenarios, placed from the object
/// menu (sandbox) or the inventory (story) and run through their context-menu entries, then the rules they rest on.
/// The grow ray is not part of this set: where a scenario needs size 5, the test calls the object's ModifySize as a
/// grow-ray hit does.
/// </summary>
public class ObjectScenarioATest : HostTest
{
    void StartSandbox()
    {
        HostOptions options = new HostOptions();
        // A new GUID-named temp directory per test keeps saves from one test out of the next. The
        // "N" format gives 32 hex digits without dashes.
        options.DataDir = m_dataDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tw-test-" + System.Guid.NewGuid().ToString("N"));
        // AutoStart set to 1 starts a sandbox game at once, without the title.
        options.AutoStart = 1;
        m_startLog = GameHost.Start(options);
    }

    /// <summary>A new story game: name the world, the intro with the room scan, then the HUD.</summary>
    void StartStory()
    {
        StartGame();
        // This is the same scan sequence NewGameTest plays, ending with the tap that closes the
        // intro.
        Run("click NewGameButton", "wait 2", "type WorldNameField Home", "click StartButton", "wait 24", "tap 960 540", "wait 2",
            "look 0 1.5 0 60 0", "wait 1", "look 0 1.5 0 0 0", "wait 10", "tap 960 540", "wait 4");
        Assert.Equal(Game.GameMode.Story, Game.Instance.m_currentGameMode);
    }

    static string Look(float pitch, float yaw)
    {
        // The invariant culture keeps a point as the decimal separator whatever the machine's
        // culture is.
        return string.Format(CultureInfo.InvariantCulture, "look 0 1.5 0 {0} {1}", pitch, yaw);
    }

    /// <summary>Looks at the floor (pitch, yaw), drags the object menu until the object's entry is near the middle
    /// and taps it (in story, the player got one first).</summary>
    T Place<T>(string name, float pitch, float yaw) where T : BaseWorldObject
    {
        if (!Game.Instance.IsSandboxMode)
        {
            // In story mode the menu shown is the inventory, so the object's entry is added from
            // the prefab list by name first.
            UIManager.Instance.m_inventory.AddInventoryEntry(Prefabs.s_worldEntries.Find(e => e.name == name));
        }
        Run(Look(pitch, yaw), "wait 1");
        // The entry is matched by its data's object name among all menu entries in the scene.
        ObjectMenuEntry entry = System.Array.Find(Object.FindObjectsOfType<ObjectMenuEntry>(), e => e.Data.name == name);
        // This drags at most four times, and stops once the entry is within 300 px of x = 960.
        for (int i = 0; i < 4 && Mathf.Abs(entry.transform.position.x - 960f) > 300f; i++)
        {
            // d is the distance to 960, clamped to ±600, and the drag runs from 960 − d/2 to 960 +
            // d/2. For an entry at x = 1800, d = −840 clamps to −600, so the press is at 1260 and
            // the release at 660. The entry lands near 1200, 240 px off, and the loop stops.
            float d = Mathf.Clamp(960f - entry.transform.position.x, -600f, 600f);
            Run(Drag("press", 960f - d * 0.5f), "move 960 100", Drag("move", 960f + d * 0.5f), "frames 30", "release");
        }
        // The entry's transform position is used directly as the screen point to tap.
        GameHost.Tap(entry.transform.position);
        Run("wait 1");
        System.Collections.Generic.List<T> placed = BaseWorldObject.FindWorldObjectsOfType<T>();
        Assert.NotEmpty(placed);
        // The last object found is taken as the newly placed one.
        return placed[placed.Count - 1];
    }

    static string Drag(string command, float x)
    {
        // Every drag point sits at y = 100, the height of Place's middle move.
        return string.Format(CultureInfo.InvariantCulture, "{0} {1} 100", command, x);
    }

    /// <summary>Taps the object, then its context-menu entry with that label.</summary>
    void Use(string name, string entry, float wait = 1f)
    {
        // The wait is formatted with the invariant culture, so a fractional wait keeps its decimal
        // point.
        Run("click " + name, "wait 1", "click " + entry, "wait " + wait.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>Turns the phone so that the reticle sits on the object.</summary>
    void Aim(BaseWorldObject obj)
    {
        // Pitch is atan2 of the drop against the horizontal distance, so a target below the camera
        // gives a positive, downward pitch. Yaw is 0 along +z. For a target 1 m ahead and 1 m
        // below, pitch is 45 and yaw is 0.
        Vector3 to = obj.GetBounds().center - Camera.main.transform.position;
        float pitch = Mathf.Atan2(-to.y, new Vector2(to.x, to.z).magnitude) * Mathf.Rad2Deg;
        Run(Look(pitch, Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg), "wait 1");
    }

    static string Hint()
    {
        TextBubble hint = UIManager.Instance.m_hintBubble;
        // Hints are compared by the bubble texture's name. When the bubble is hidden the result is
        // null, so equality checks fail rather than throw.
        return hint.gameObject.activeSelf ? hint.m_renderer.sharedMaterial.mainTexture.name : null;
    }

    // ---- House and Key ----

    [Fact]
    public void TheKeyOnTheHouseSendsThePersonOnADungeonAdventureThatEndsInABubble()
    {
        StartStory();
        House house = Place<House>("House", 80f, 0f);
        // A key placed beside the house unlocks it. Entry 0 is enabled and the Dungeon flag is
        // raised.
        Place<Key>("Key", 80f, 30f);
        Assert.True(house.m_contextMenuEntries[0].m_enabled);
        Assert.True(house.m_animator.GetBool("Dungeon"));
        BasePerson person = Place<BasePerson>("Person", 80f, -30f);

        Run(Look(80f, 0f));
        // The Adventure entry takes the person over, and after three more seconds he searches,
        // parented to the house's person joint.
        Use("House", "Adventure", 5f);
        Assert.True(person.IsBeingExternallyControlled);
        Assert.True(person.m_animator.GetBool("RPG"));
        Run("wait 3");
        Assert.True(person.m_animator.GetBool("Searching"));
        Assert.Equal(house.m_personJoint, person.transform.parent);

        // After 22 seconds the adventure is over. A bubble waits at the spawn point, the person is
        // free again, and the house's Adventure entry is spent.
        Run("wait 22");
        ObjectBubble bubble = Object.FindObjectOfType<ObjectBubble>();
        Assert.NotNull(bubble);
        Assert.Equal(house.m_objectSpawnPos, bubble.transform.parent);
        Assert.False(person.IsBeingExternallyControlled);
        Assert.True(house.CanBeUnlocked());
        Assert.False(house.m_contextMenuEntries[0].m_enabled);
    }

    [Fact]
    public void WithoutAPersonTheAdventureShowsAHint()
    {
        StartSandbox();
        House house = Place<House>("House", 80f, 0f);
        Place<Key>("Key", 80f, 30f);
        Run(Look(80f, 0f));
        Use("House", "Adventure");
        // With no person, the hint appears and the unlock is not used up: the entry stays enabled.
        Assert.Equal("Need a person!", Hint());
        Assert.False(house.CanBeUnlocked());
        Assert.True(house.m_contextMenuEntries[0].m_enabled);
    }

    [Fact]
    public void AKeyFarFromTheHouseCallsForItAndPickingTheKeyUpLocksTheHouse()
    {
        StartSandbox();
        House house = Place<House>("House", 80f, 0f);
        // A key placed behind the camera (yaw 180) is too far to unlock the house. The house calls
        // for it with a hint and key-hole sparkles.
        Key key = Place<Key>("Key", 75f, 180f);
        Assert.Null(key.m_unlockedHouse);
        Assert.Equal("Use the key!", Hint());
        Assert.True(house.m_keyHoleSparkles.activeSelf);

        Aim(key);
        // The first grab picks the key up, and the second, aimed at the house, puts it there,
        // which unlocks the house and stops the sparkles.
        Run("click RightGrabButton", "wait 1");
        Aim(house);
        Run("click RightGrabButton", "wait 1");
        Assert.Equal(house, key.m_unlockedHouse);
        Assert.True(house.m_contextMenuEntries[0].m_enabled);
        Assert.False(house.m_keyHoleSparkles.activeSelf);

        Aim(key);
        // Picking the key up again locks the house. Dungeon clears, the entry disables, and
        // CanBeUnlocked reports true again.
        Run("click RightGrabButton", "wait 1");
        Assert.Equal(key, UIManager.Instance.m_rightGrabButton.m_magicHand.Target);
        Assert.True(house.CanBeUnlocked());
        Assert.False(house.m_contextMenuEntries[0].m_enabled);
        Assert.False(house.m_animator.GetBool("Dungeon"));
    }

    [Fact]
    public void TheHouseDoorOpensAsThePhoneComesNear()
    {
        StartSandbox();
        House house = Place<House>("House", 80f, 0f);
        Run("wait 2");
        Assert.True(house.m_animator.GetFloat("Open") < 0.05f);
        // This moves the phone to 5 cm above the floor, 15 cm along z, facing ahead. Being that
        // close opens the door past half, and looking away from above closes it again.
        Run("look 0 0.05 0.15 0 0", "wait 3");
        Assert.True(house.m_animator.GetFloat("Open") > 0.5f);
        Run(Look(80f, 0f), "wait 3");
        Assert.True(house.m_animator.GetFloat("Open") < 0.05f);
    }

    [Fact]
    public void APersonWalksIntoTheHouseAndTheHouseWigglesWhileHeIsInside()
    {
        StartSandbox();
        House house = Place<House>("House", 80f, 0f);
        BasePerson person = Place<BasePerson>("Person", 86f, 0f);
        Assert.False(house.m_animator.GetBool("Wiggle"));
        // The two frames let the person's selection register before the house tap sends him there.
        // Twelve seconds cover the walk.
        Run("click Person", "frames 2", "click House", "wait 12");
        Assert.Equal(person.gameObject, house.OccupyingObject);
        Assert.Equal(BaseActor.MovementMode.PathCompleted, person.CurrentMovementMode);
        Assert.True(house.m_animator.GetBool("Wiggle"));
    }

    // ---- Pyramid ----

    /// <summary>The three producers around, the pyramid ahead, then its water, sunlight and moonlight entries.</summary>
    Pyramid GrowPyramid()
    {
        // The three producers (sun, moon, watering can) stand to the sides and behind, and the
        // pyramid stands ahead.
        Place<BaseWorldObject>("Sun", 75f, 90f);
        Place<BaseWorldObject>("Moon", 75f, -90f);
        Place<BaseWorldObject>("WateringCan", 75f, 180f);
        Pyramid pyramid = Place<Pyramid>("Pyramid", 80f, 0f);
        // The loop relies on the growth states following Sandbox in the order Water, Sunlight,
        // Moonlight. Each use must advance the state by exactly one.
        Pyramid.PyramidGrowthState stage = Pyramid.PyramidGrowthState.Sandbox;
        foreach (string resource in new string[] { "Water", "Sunlight", "Moonlight" })
        {
            Use("Pyramid", resource, 3f);
            Assert.Equal(++stage, pyramid.m_currentGrowthState);
        }
        return pyramid;
    }

    [Fact]
    public void ThePyramidGrowsOnItsResourcesAndItsTreasureHuntEndsInABubble()
    {
        StartStory();
        Pyramid pyramid = GrowPyramid();
        Assert.Equal("Pyramid_Idle", pyramid.m_animator.HostStateName);
        // Full growth summons the UFOs at night and the pyramid floats until a UFO's bubble is collected.
        UFO[] ufos = Object.FindObjectsOfType<UFO>();
        Assert.Equal(3, ufos.Length);
        Assert.True(pyramid.m_animator.GetBool("Float"));
        Assert.False(pyramid.m_canBeDeleted);
        // The UFO top and the bubble are tapped through their OnTap handlers rather than by screen
        // taps.
        ufos[0].m_ufoTop.OnTap(Vector3.zero);
        Run("wait 3");
        Object.FindObjectOfType<ObjectBubble>().OnTap(Vector3.zero);
        Run("wait 12");
        // Collecting the UFO's bubble ends the float and lets the pyramid be deleted, refunded and
        // sent on a treasure hunt (entry 3).
        Assert.False(pyramid.m_animator.GetBool("Float"));
        Assert.True(pyramid.m_canBeDeleted);
        Assert.True(pyramid.m_contextMenuEntries[3].m_enabled);
        Assert.True(pyramid.m_objectMenuEntryData.m_useRefundData);
        pyramid.ModifySize(1f);
        BasePerson person = Place<BasePerson>("Person", 75f, -135f);

        Run(Look(70f, 0f));
        // Eight seconds in, the person is mining and the pyramid rummages. 22 seconds later the
        // hunt has ended with a bubble.
        Use("Pyramid", "Treasure", 8f);
        Assert.True(person.m_animator.GetBool("Adventure"));
        Assert.True(person.m_animator.GetBool("Mining"));
        Assert.True(pyramid.m_animator.GetBool("Rummage"));
        Run("wait 22");
        Assert.False(person.IsBeingExternallyControlled);
        ObjectBubble bubble = pyramid.m_objectSpawnPos.GetComponentInChildren<ObjectBubble>();
        Assert.NotNull(bubble);
        // The pyramid keeps its grown scale of 5 until the bubble is collected. Collecting shrinks
        // it back to 1, and the Treasure entry stays enabled for another hunt.
        Assert.Equal(5f, pyramid.transform.lossyScale.x, 2);

        Run("click ObjectBubble", "wait 3");
        Assert.Equal(1f, pyramid.transform.lossyScale.x, 2);
        Assert.True(pyramid.m_contextMenuEntries[3].m_enabled);
    }

    [Fact]
    public void AResourceWithoutItsProducerShowsAHint()
    {
        StartSandbox();
        Pyramid pyramid = Place<Pyramid>("Pyramid", 80f, 0f);
        Use("Pyramid", "Water");
        Assert.Equal("Need water!", Hint());
        // A refused resource leaves the growth state and the Water entry as they were.
        Assert.Equal(Pyramid.PyramidGrowthState.Sandbox, pyramid.m_currentGrowthState);
        Assert.True(pyramid.m_contextMenuEntries[0].m_enabled);
    }

    [Fact]
    public void TheTreasureHuntNeedsSizeFiveAndAFreePersonAndInSandboxJustShrinks()
    {
        StartSandbox();
        Pyramid pyramid = GrowPyramid();
        Use("Pyramid", "Treasure");
        Assert.Equal("Make me bigger!", Hint());
        pyramid.ModifySize(1f);
        Run(Look(70f, 0f), "wait 3");
        Use("Pyramid", "Treasure");
        Assert.Equal("Need a person!", Hint());

        BasePerson person = Place<BasePerson>("Person", 75f, -135f);
        Aim(person);
        // The person is held by the grab, so he counts as not placed and the pyramid still asks
        // for a person.
        Run("click RightGrabButton", "wait 1", Look(70f, 0f), "wait 3");
        Assert.False(person.HasBeenPlaced);
        Use("Pyramid", "Treasure");
        Assert.Equal("Need a person!", Hint());
        Assert.False(person.IsBeingExternallyControlled);

        // The second grab click, aimed back where the person stood, puts him down. Now the hunt
        // can start.
        Run(Look(75f, -135f), "click RightGrabButton", "wait 1", Look(70f, 0f), "wait 3");
        Use("Pyramid", "Treasure", 30f);
        // In sandbox the hunt returns the pyramid to scale 1 without a bubble and frees the
        // person.
        Assert.Equal(1f, pyramid.transform.lossyScale.x, 2);
        Assert.Null(Object.FindObjectOfType<ObjectBubble>());
        Assert.False(person.IsBeingExternallyControlled);
    }

    // ---- Cup ----

    Cup FillCup()
    {
        Place<BaseWorldObject>("WateringCan", 75f, 90f);
        Cup cup = Place<Cup>("Cup", 80f, 0f);
        // Entry 1 (Fish) stays disabled until the cup holds water. Once the cup is full, entry 0
        // (Water) disables instead.
        Assert.False(cup.m_contextMenuEntries[1].m_enabled);
        Use("Cup", "Water", 3f);
        Assert.Equal(Cup.CupState.Full, cup.m_currentState);
        Assert.False(cup.m_contextMenuEntries[0].m_enabled);
        Assert.True(cup.m_contextMenuEntries[1].m_enabled);
        return cup;
    }

    [Fact]
    public void TheCupFillsWithWaterAndAPersonFishesABubbleOutOfIt()
    {
        StartStory();
        Cup cup = FillCup();
        cup.ModifySize(1f);
        BasePerson person = Place<BasePerson>("Person", 75f, -90f);
        Run(Look(70f, 0f));
        Use("Cup", "Fish", 3f);
        // While fishing, the person is parented to the cup itself and the ripple effect runs.
        Assert.Equal(cup.transform, person.transform.parent);
        Assert.True(person.m_animator.GetBool("Fishing"));
        Assert.True(cup.m_waterRippleVFX.activeSelf);

        Run("wait 10");
        Assert.False(person.IsBeingExternallyControlled);
        Assert.NotNull(cup.m_objectSpawnPos.GetComponentInChildren<ObjectBubble>());
        // The cup stays at scale 5 until its bubble is collected, then shrinks to 1 with Fish
        // still enabled.
        Assert.Equal(5f, cup.transform.lossyScale.x, 2);
        Run("click ObjectBubble", "wait 3");
        Assert.Equal(1f, cup.transform.lossyScale.x, 2);
        Assert.True(cup.m_contextMenuEntries[1].m_enabled);
    }

    [Fact]
    public void FishingNeedsSizeFiveAndAPerson()
    {
        StartSandbox();
        Cup cup = FillCup();
        Use("Cup", "Fish");
        Assert.Equal("Make me bigger!", Hint());
        cup.ModifySize(1f);
        Run(Look(70f, 0f), "wait 3");
        Use("Cup", "Fish");
        Assert.Equal("Need a person!", Hint());
        // Neither refusal starts the fishing flag.
        Assert.False(cup.m_metaData.m_isFishing);
    }

    // ---- Toilet and Poop ----

    [Fact]
    public void SevenPoopsAreFlushedOneByOneThenTheToiletGivesABubble()
    {
        StartStory();
        Toilet toilet = Place<Toilet>("Toilet", 75f, 90f);
        // Poops go in a fan from yaw −150 to 30 in 30° steps. The seventh starts the flush on its
        // own and disables the Flush entry.
        for (int i = 0; i < 7; i++)
        {
            Place<Poop>("Poop", 80f, -150f + 30f * i);
        }
        Assert.True(toilet.m_metaData.m_isDoingScenario);
        Assert.False(toilet.m_contextMenuEntries[0].m_enabled);
        Poop[] poops = Object.FindObjectsOfType<Poop>();
        Assert.Equal(7, poops.Length);

        Run("wait 6");
        // After six seconds at least one poop has been flushed, but not all seven. The first
        // flushed one in scene order hangs from the poop anchor.
        Poop[] flushed = System.Array.FindAll(poops, p => !p.gameObject.activeSelf);
        Assert.InRange(flushed.Length, 1, 6);
        Assert.Equal(toilet.m_poopAnchor, flushed[0].transform.parent);
        Run("wait 20");
        Assert.DoesNotContain(poops, p => p.gameObject.activeSelf);
        Assert.True(toilet.m_animator.GetBool("Open"));
        Assert.NotNull(toilet.m_objectSpawnPos.GetComponentInChildren<ObjectBubble>());

        // Collecting the bubble removes every poop and resets the toilet, so Flush is offered
        // again.
        Run("click ObjectBubble", "wait 4");
        Assert.Empty(BaseWorldObject.FindWorldObjectsOfType<Poop>());
        Assert.False(toilet.m_metaData.m_isDoingScenario);
        Assert.True(toilet.m_contextMenuEntries[0].m_enabled);
    }

    [Fact]
    public void AFlushRunningAtASaveGoesOnAfterTheLoad()
    {
        StartStory();
        Place<Toilet>("Toilet", 75f, 90f);
        for (int i = 0; i < 7; i++)
        {
            Place<Poop>("Poop", 80f, -150f + 30f * i);
        }

        // The app goes to the background (an auto-save) and comes back (the save is loaded).
        Run("pause", "resume", "wait 3");
        Toilet toilet = Object.FindObjectOfType<Toilet>();
        Assert.True(toilet.m_metaData.m_isDoingScenario);
        // 26 seconds is the six plus twenty the uninterrupted flush takes to reach its bubble.
        Run("wait 26");
        Assert.NotNull(toilet.m_objectSpawnPos.GetComponentInChildren<ObjectBubble>());
        Run("click ObjectBubble", "wait 4");
        Assert.Empty(BaseWorldObject.FindWorldObjectsOfType<Poop>());
        Assert.False(toilet.m_metaData.m_isDoingScenario);
    }

    [Fact]
    public void InStoryTheFlushAsksForSevenPoops()
    {
        StartStory();
        Place<Toilet>("Toilet", 75f, 90f);
        Place<Poop>("Poop", 80f, 0f);
        Run(Look(75f, 90f));
        Use("Toilet", "Flush");
        Assert.Equal("Need more poop!", Hint());
        Run("wait 5");
        // A refused flush leaves the single poop in the scene, still active.
        Assert.True(Object.FindObjectOfType<Poop>().gameObject.activeSelf);
    }

    [Fact]
    public void InSandboxTheFlushTakesAnyPoops()
    {
        StartSandbox();
        Toilet toilet = Place<Toilet>("Toilet", 75f, 90f);
        Place<Poop>("Poop", 80f, 0f);
        Place<Poop>("Poop", 80f, -30f);
        Run(Look(75f, 90f));
        // In sandbox, two poops are enough, and after 15 seconds the whole flush, bubble step
        // included, is over.
        Use("Toilet", "Flush", 15f);
        Assert.Empty(BaseWorldObject.FindWorldObjectsOfType<Poop>());
        Assert.False(toilet.m_metaData.m_isDoingScenario);
    }

    // ---- Donut ----

    [Fact]
    public void APersonEatsTheDonutGrowsFatAndPoops()
    {
        StartSandbox();
        BasePerson person = Place<BasePerson>("Person", 75f, -90f);
        Donut donut = Place<Donut>("Donut", 80f, 0f);
        Use("Donut", "Eat", 2f);
        // The person is pinned to the donut's attach point and taken over while eating.
        Assert.Equal(donut.m_pinnedObjectAttachPos, person.transform.parent);
        Assert.True(person.IsBeingExternallyControlled);
        Run("wait 4");
        Assert.True(person.m_animator.GetBool("Fat"));
        Assert.True(person.m_animator.GetFloat("Fatness") >= 1f);

        Run("wait 12");
        // Unity's == treats a destroyed object as null, which Assert.Null on the reference would
        // not.
        Assert.True(donut == null);
        Assert.Null(person.transform.parent);
        int poops = BaseWorldObject.FindWorldObjectsOfType<Poop>().Count;
        Assert.InRange(poops, 1, 6);
        // Each poop takes one off the fatness, counted from 7: three poops leave it at 4.
        Assert.Equal(7f - poops, person.m_animator.GetFloat("Fatness"));
    }

    [Fact]
    public void WithoutAPersonTheDonutShowsAHint()
    {
        StartSandbox();
        Donut donut = Place<Donut>("Donut", 80f, 0f);
        Use("Donut", "Eat");
        Assert.Equal("Need a person!", Hint());
        // The refusal does not start the eating flag.
        Assert.False(donut.m_metaData.m_isEating);
    }
}
