using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Issue 16: rocket engines, their dialogs and unlocks, the crash and the finale.</summary>
public class EngineTest : HostTest
{
    /// <summary>A new story game through the title, the room scan and the intro; the player stands back and looks at the floor.</summary>
    void StartStory()
    {
        StartGame();
        Run("click NewGameButton", "wait 2", "type WorldNameField Home", "click StartButton", "wait 22", "tap 960 540", "wait 2",
            "look 0 1.5 0 60 0", "wait 1", "look 0 1.5 0 0 0", "wait 10", "tap 960 540", "wait 4", "look 0 1.5 -0.8 40 0", "frames 2");
        Assert.True(Game.Instance.GameStarted);
    }

    /// <summary>Taps the object's entry in the object menu (the inventory, or the sandbox menu), scrolled into view; in the
    /// inventory one is added, as a collected bubble does, when none is left. The object is placed where the player looks.</summary>
    void Place(BaseWorldObject template)
    {
        UIManager ui = UIManager.Instance;
        // Sandbox mode places from the sandbox menu; the story places from the inventory.
        ObjectMenu menu = Game.Instance.IsSandboxMode ? ui.m_sandboxObjectMenu : ui.m_inventory;
        // Find gives null when the menu has no entry for the prefab. For the inventory, the branch
        // below then adds one.
        ObjectMenuEntry entry = menu.Entries.Find(e => e.Data.m_prefabId == template.m_objectMenuEntryData.m_prefabId);
        if (menu == ui.m_inventory && Amount(template) <= 0)
        {
            entry = ui.m_inventory.AddInventoryEntry(template.m_objectMenuEntryData);
        }
        Run("wait 1");
        // Passing true scrolls the menu so the entry is in view. The following "frames 1" lets the
        // scroll take effect before the entry's position is read.
        menu.ScrollToEntry(entry, true);
        Run("frames 1");
        GameHost.Tap(entry.transform.position);
        Run("wait 1");
    }

    static int Amount(BaseWorldObject template)
    {
        InventoryEntry entry;
        UIManager.Instance.m_inventory.InventoryEntries.TryGetValue(template.m_objectMenuEntryData.m_prefabId, out entry);
        // A missing entry counts as zero.
        return entry != null ? entry.m_amount : 0;
    }

    /// <summary>The player turns toward a point (keeping his place).</summary>
    void LookAt(Vector3 point)
    {
        Vector3 eye = Camera.main.transform.position;
        // Normalized so that Asin(d.y) is the pitch angle. It is negated because "look" takes a
        // positive pitch downward. For a point 1 m ahead and 1 m below the eye, the pitch is 45.
        Vector3 d = (point - eye).normalized;
        Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "look {0} {1} {2} {3} {4}", eye.x, eye.y, eye.z,
            -Mathf.Asin(d.y) * Mathf.Rad2Deg, Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg));
    }

    static T Clone<T>(BaseWorldObject template) where T : BaseWorldObject
    {
        foreach (T obj in BaseWorldObject.FindWorldObjectsOfType<T>())
        {
            // Skips destroyed objects. Returns the first instantiated copy of the template, or
            // null if there is none.
            if (obj != null && obj.name == template.name + "(Clone)")
            {
                return obj;
            }
        }
        return null;
    }

    static string Shown(TextBubble bubble)
    {
        // Gives null when the bubble is hidden. Otherwise it gives the name of the texture shown,
        // which the assertions compare with the line spoken.
        return bubble.gameObject.activeSelf ? bubble.m_renderer.sharedMaterial.mainTexture.name : null;
    }

    /// <summary>The engines placed one on another where the player looks (the first on the floor), the person beside them.</summary>
    BaseEngine BuildRocket(int engines)
    {
        for (int i = 0; i < engines; i++)
        {
            Place(Prefabs.s_engines[i]);
        }
        // Turns 40° to place the person beside the stack, not on it, then turns back.
        Run("look 0 1.5 -0.8 40 40");
        Place(Prefabs.s_person);
        Run("look 0 1.5 -0.8 40 0");
        // engines[0] is the bottom of the stack, the one Launch clicks.
        return Clone<BaseEngine>(Prefabs.s_engines[0]);
    }

    void Launch(BaseEngine engine)
    {
        // Turns toward the engine so the click hits it.
        LookAt(engine.GetBounds().center);
        Run("click " + engine.name, "wait 1", "click Launch", "wait 1");
    }

    [Fact]
    public void AnEngineFromItsBubbleIntroducesItself()
    {
        StartStory();
        BaseEngine legendary = Prefabs.s_engines[3];
        int before = Amount(legendary);
        // A bubble of this category holds engines[3]. It appears 0.75 m up, just in front of the
        // origin.
        Game.Instance.SpawnObjectBubble(ObjectBubbleSpawnOrderData.Category.PoopyEngineCrater, new Vector3(0f, 0.75f, 0.1f), Quaternion.identity);
        Run("click ObjectBubble", "wait 6");

        // The engine flies before the player and talks; the input is blocked until a tap after the last line.
        DialogOverlay dialog = UIManager.Instance.m_dialogOverlay;
        Assert.True(dialog.IsShown);
        Assert.Equal("EngineDialogParent", Clone<BaseEngine>(legendary).transform.parent.name);
        string screen = Run("wait 5", "screen");
        Assert.Contains("[Hello! I'm the LegendaryEngine.], [I can fly, you know.], [Take me along!]", screen);
        Assert.Contains("DialogTapIndicator", screen);
        Assert.True(UIManager.Instance.m_inputBlockerOverlay.IsShown);

        Run("tap 960 540", "wait 4");
        Assert.False(dialog.IsShown);
        Assert.False(UIManager.Instance.m_inputBlockerOverlay.IsShown);
        Assert.Null(Clone<BaseEngine>(legendary));
        // After the dialog, the engine leaves the world for the inventory.
        Assert.Equal(before + 1, Amount(legendary));
    }

    [Fact]
    public void ALaunchedEngineTakesAPersonUpAndCrashes()
    {
        StartStory();
        Inventory inventory = UIManager.Instance.m_inventory;
        // The person's entry must exist for the lookup below, before any person is placed.
        if (Amount(Prefabs.s_person) <= 0)
        {
            inventory.AddInventoryEntry(Prefabs.s_person.m_objectMenuEntryData);
        }
        Run("look 0 1.5 0 40 45");
        Place(Prefabs.s_engines[0]);
        BaseEngine engine = Clone<BaseEngine>(Prefabs.s_engines[0]);

        // No person in the world: the engine asks for a rider and the inventory scrolls to the person; nothing flies.
        Transform personEntry = inventory.InventoryEntries[Prefabs.s_person.m_objectMenuEntryData.m_prefabId].transform;
        // The entry starts more than 50 px from x = 960. The launch must scroll it to within 10
        // px.
        Assert.True(Mathf.Abs(personEntry.position.x - 960f) > 50f);
        Launch(engine);
        Assert.Equal("I need a rider!", Shown(UIManager.Instance.m_hintBubble));
        Assert.InRange(personEntry.position.x, 950f, 970f);
        Run("wait 2");
        // The engine is still on the floor.
        Assert.InRange(engine.transform.position.y, -0.05f, 0.05f);

        // Turns further so the person stands apart from the engine.
        Run("look 0 1.5 0 40 65");
        Place(Prefabs.s_person);
        BasePerson person = Clone<BasePerson>(Prefabs.s_person);
        Launch(engine);
        Run("wait 2");
        Assert.Equal(engine.transform, person.transform.parent);
        Assert.Equal("Here we go!", Shown(person.m_textBubble));
        Run("wait 1");
        Assert.True(engine.transform.position.y > 0.5f);
        Assert.True(engine.m_thrustVFXs[0].emission.enabled);

        // After m_thrustTime the rocket explodes: the engine falls, leaves its crater and asks for help; the rider lands.
        Run("wait 8");
        Assert.False(engine.m_thrustVFXs[0].emission.enabled);
        Assert.NotNull(Clone<DigPoint>(Prefabs.s_craters[0]));
        Assert.Equal("Help me!", Shown(engine.m_textBubble));
        Assert.Null(person.transform.parent);
        Assert.False(person.IsBeingExternallyControlled);
        Assert.Equal("Ouch!", Shown(person.m_textBubble));

        // Both lie on the room's floor, the person tilted by the explosion (the room's mesh is hit and left only through
        // its surface: he is not set into it from behind, nor pushed out of its far side).
        Run("wait 4");
        // More than 30° from upright.
        Assert.True(Vector3.Angle(Vector3.up, person.transform.up) > 30f);
        Bounds room = TangoDynamicMesh.s_hostRoom;
        foreach (BaseWorldObject obj in new BaseWorldObject[] { engine, person })
        {
            Bounds bounds = obj.GetBounds();
            // Resting on the floor at y = 0, within a few centimetres.
            Assert.InRange(bounds.min.y, -0.05f, 0.02f);
            Assert.InRange(bounds.center.x, room.min.x, room.max.x);
            Assert.InRange(bounds.center.z, room.min.z, room.max.z);
        }
    }

    [Fact]
    public void TheCrashedEngineTellsItsStoryAndUnlocksItsDialog()
    {
        StartStory();
        BaseEngine engine = BuildRocket(1);
        Launch(engine);
        Run("wait 11");

        LookAt(engine.GetBounds().center);
        Run("click " + engine.name, "wait 8");
        Assert.Contains("[SandyEngine: Too heavy alone...], [Find me friends!]", Run("screen"));
        Run("wait 1", "tap 960 540", "wait 4");
        Assert.False(UIManager.Instance.m_dialogOverlay.IsShown);
        Assert.True(Game.Instance.HasUnlock(GameplayEventId.UnlockSandyEngineCrashDialog));
        Assert.Null(Clone<BaseEngine>(Prefabs.s_engines[0]));
        // After its story, the engine is back in the inventory as a single one.
        Assert.Equal(1, Amount(Prefabs.s_engines[0]));
    }

    [Fact]
    public void FourEnginesAndAPersonFlyTheFinale()
    {
        StartStory();
        // The player has met the engines and the person, not yet the first house.
        System.Collections.Generic.HashSet<int> collected = new System.Collections.Generic.HashSet<int>();
        // The first house is left out, so the finale has it to drop.
        collected.Add(Prefabs.s_person.m_objectMenuEntryData.m_prefabId);
        foreach (BaseEngine template in Prefabs.s_engines)
        {
            collected.Add(template.m_objectMenuEntryData.m_prefabId);
        }
        Game.Instance.m_collectedObjects = collected;

        BaseEngine engine = BuildRocket(4);
        Launch(engine);
        // Four engines unlock the sandbox at launch, and the unlock is written to PlayerPrefs.txt
        // at once.
        Assert.True(TangoWoorldSaveManager.Instance.HasSandboxUnlock());
        Assert.Contains(TangoWoorldSaveManager.kSandboxUnlockedKey, File.ReadAllText(Path.Combine(m_dataDir, "PlayerPrefs.txt")));
        BasePerson person = Clone<BasePerson>(Prefabs.s_person);
        // Unlike an ordinary launch, in the finale the engine hangs under the person.
        Assert.Equal(person.transform, engine.transform.parent);
        Run("wait 1");
        // The countdown before lift-off.
        Assert.Equal("3", Shown(person.m_textBubble));

        // The rocket rises to the middle of the room, waits to be seen, flies the path and circles under the sky hole.
        Run("wait 8", "look 0 1.5 -0.8 20 0", "wait 12");
        SkyHole hole = Clone<SkyHole>(Prefabs.s_skyHole);
        Assert.NotNull(hole);
        Assert.Equal(hole.m_pinnedObjectAttachPos, person.transform.parent);

        // Every object not yet collected drops from the hole; the collection is complete and the menu person says the end.
        Run("wait 7");
        Assert.NotNull(Clone<FirstHouse>(Prefabs.s_firstHouse));
        Assert.True(Game.Instance.ObjectHasBeenCollectedBefore(Prefabs.s_firstHouse.m_objectMenuEntryData.m_prefabId));
        Assert.Equal(hole.m_endOfGameText, UIManager.Instance.m_menuButton.m_text.text);
    }

    [Fact]
    public void RayBubblesUnlockTheRaysAndTheHandsTakeThem()
    {
        StartStory();
        UIManager ui = UIManager.Instance;
        Assert.False(ui.m_rightGrabButton.m_magicHand.m_equipmentModel.activeSelf);
        Game.Instance.SpawnObjectBubble(ObjectBubbleSpawnOrderData.Category.SandyEngineCrater, new Vector3(0f, 0.75f, 0.1f), Quaternion.identity);
        Run("click ObjectBubble", "wait 5");
        Assert.True(Game.Instance.HasUnlock(GameplayEventId.UnlockGrowRay));
        Assert.True(ui.m_rightGrabButton.m_magicHand.m_equipmentModel.activeSelf);
        // The grow ray goes to the right hand only; the left hand waits for the shrink ray.
        Assert.False(ui.m_leftGrabButton.m_magicHand.m_equipmentModel.activeSelf);
        // A ray goes to the hand, not into the inventory.
        Assert.False(ui.m_inventory.InventoryEntries.ContainsKey(Prefabs.s_growRayData.m_prefabId));

        Game.Instance.SpawnObjectBubble(ObjectBubbleSpawnOrderData.Category.IcyEngineCrater, new Vector3(0f, 0.75f, 0.1f), Quaternion.identity);
        Run("click ObjectBubble", "wait 5");
        Assert.True(Game.Instance.HasUnlock(GameplayEventId.UnlockShrinkRay));
        Assert.True(ui.m_leftGrabButton.m_magicHand.m_equipmentModel.activeSelf);
    }

    [Fact]
    public void TheHelpGoesToTheFirstEngineOfTheCrashOrderNotYetUnlocked()
    {
        Assert.Equal(0, BaseEngine.GetCrashUnlockPriority(GameplayEventId.UnlockSandyEngineCrashDialog));
        Assert.Equal(3, BaseEngine.GetCrashUnlockPriority(GameplayEventId.UnlockLegendaryEngineCrashDialog));
        // An event outside the crash order sorts last.
        Assert.Equal(int.MaxValue, BaseEngine.GetCrashUnlockPriority(GameplayEventId.UnlockGrowRay));

        StartStory();
        BaseEngine sandy = BuildRocket(2);
        BaseEngine icy = Clone<BaseEngine>(Prefabs.s_engines[1]);
        // Sandy's dialog is already unlocked, so the help passes to the next engine of the order.
        GameplayEventManager.Dispatch(GameplayEventId.UnlockSandyEngineCrashDialog, sandy);
        Launch(sandy);
        Run("wait 3");
        Assert.False(sandy.m_bShowHelpTextBubble);
        Assert.True(icy.m_bShowHelpTextBubble);
        // The icy engine counts both engines of the stack.
        Assert.Equal(2, icy.m_numAttachedRockets);

        // Both engines crash and leave craters; only the one that answers a tap asks for help (gaps.md E22).
        Run("wait 9");
        Assert.NotNull(Clone<DigPoint>(Prefabs.s_craters[0]));
        Assert.NotNull(Clone<DigPoint>(Prefabs.s_craters[1]));
        Assert.Null(Shown(sandy.m_textBubble));
        Assert.Equal("Help me!", Shown(icy.m_textBubble));
    }

    [Fact]
    public void ThreeEnginesOnlyBlastOff()
    {
        StartStory();
        BaseEngine engine = BuildRocket(3);
        Launch(engine);
        Run("wait 3");
        // Three engines fly but do not unlock the sandbox.
        Assert.False(TangoWoorldSaveManager.Instance.HasSandboxUnlock());
        BasePerson person = Clone<BasePerson>(Prefabs.s_person);
        Assert.Equal(engine.transform, person.transform.parent);
        Assert.Equal("Here we go!", Shown(person.m_textBubble));
    }

    [Fact]
    public void InSandboxTheRocketSettlesBackWithoutACrash()
    {
        HostOptions options = new HostOptions();
        // Starts the host directly, with a data directory of its own under the temp folder, not
        // through StartGame.
        m_dataDir = Path.Combine(Path.GetTempPath(), "tw-test-" + System.Guid.NewGuid().ToString("N"));
        options.DataDir = m_dataDir;
        options.AutoStart = 1;
        GameHost.Start(options);
        Run("look 0 1.5 -0.8 40 0");
        // In sandbox mode, Place takes the engine from the sandbox menu.
        Place(Prefabs.s_engines[0]);
        BaseEngine engine = Clone<BaseEngine>(Prefabs.s_engines[0]);
        Launch(engine);
        Run("wait 2");
        Assert.True(engine.transform.position.y > 0.5f);
        Run("wait 6");
        // Back on the floor. There is no crater, no call for help, and the engine can still be
        // moved.
        Assert.InRange(engine.transform.position.y, -0.05f, 0.1f);
        Assert.Null(Clone<DigPoint>(Prefabs.s_craters[0]));
        Assert.Null(Shown(engine.m_textBubble));
        Assert.True(engine.m_canBeManipulated);
    }
}
