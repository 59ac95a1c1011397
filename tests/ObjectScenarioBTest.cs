/*
 * Runs the world objects' own scenarios through the host in two setups. StartSandbox launches a
 * sandbox game at once and walks the phone about, and StartStory plays the new-game flow. Play
 * wraps Run and appends every output to m_log, so a test can end by checking that no "Error" text
 * appeared during its run. Place scrolls the sandbox menu or story inventory to an entry by
 * display name and taps it, Placed finds a placed object carrying a component, and Collect and
 * Amount feed and read the story inventory. Each fact then checks states, animator parameters,
 * particles, events and the screen text.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Issue 15 (part B): the world objects' own scenarios, placed from the object menu and used through their
/// context-menu entries and taps.</summary>
public class ObjectScenarioBTest : HostTest
{
    /// <summary>
    /// Only output that goes through Play is added. Direct Run calls, such as some screen dumps,
    /// are not logged.
    /// </summary>
    string m_log = "";

    /// <summary>The phone's test launch (a sandbox game at once); the player walks about so the world bounds make a room.</summary>
    void StartSandbox()
    {
        // A fresh GUID-named temp directory per test keeps one test's saves out of another's.
        m_dataDir = Path.Combine(Path.GetTempPath(), "tw-test-" + System.Guid.NewGuid().ToString("N"));
        HostOptions options = new HostOptions();
        options.DataDir = m_dataDir;
        options.AutoStart = 1;
        m_startLog = GameHost.Start(options);
        // The two positions, (1.5, 1.5, 1.5) and (−1.5, 1.5, −1.5), lie 3 m apart on both x and z,
        // each held for two frames.
        Play("look 1.5 1.5 1.5 0 0", "frames 2", "look -1.5 1.5 -1.5 0 0", "frames 2");
    }

    string Play(params string[] commands)
    {
        string output = Run(commands);
        m_log += output;
        return output;
    }

    /// <summary>Looks at a point and taps the object menu entry of that object: it is placed where the reticle is.</summary>
    void Place(string name, string look)
    {
        Play("look " + look, "frames 2");
        // A story game places from the inventory, and a sandbox game from its object menu.
        ObjectMenu menu = Game.Instance.IsSandboxMode ? UIManager.Instance.m_sandboxObjectMenu : UIManager.Instance.m_inventory;
        // Entries are matched by display name. A name with no entry leaves entry null.
        ObjectMenuEntry entry = menu.Entries.Find(e => e.Data.m_displayName == name);
        menu.ScrollToEntry(entry, true);
        // The entry's transform position is used directly as the screen point.
        Tap(entry.transform.position);
        Play("wait 1.5");
    }

    void Tap(Vector3 screenPos)
    {
        Play(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", screenPos.x, screenPos.y));
    }

    /// <summary>The component on a placed world object that has one.</summary>
    static T Placed<T>() where T : Component
    {
        // This returns the first match in the dictionary's enumeration, skipping destroyed or
        // unplaced objects. It returns null when nothing matches, which the removal checks rely
        // on.
        foreach (BaseWorldObject worldObject in BaseWorldObject.AllWorldObjects.Values)
        {
            if (worldObject != null && worldObject.HasBeenPlaced && worldObject.GetComponent<T>() != null)
            {
                return worldObject.GetComponent<T>();
            }
        }
        return null;
    }

    /// <summary>A new story game through the title, the room scan and the intro (as NewGameTest plays it).</summary>
    void StartStory()
    {
        StartGame();
        // The sequence is the one NewGameTest plays, with its 22-second wait and closing tap.
        Play("click NewGameButton", "wait 2", "type WorldNameField Home", "click StartButton", "wait 22", "tap 960 540", "wait 2",
            "look 0 1.5 0 60 0", "wait 1", "look 0 1.5 0 0 0", "wait 10", "tap 960 540", "wait 4");
        Assert.True(Game.Instance.GameStarted);
    }

    /// <summary>The player has collected an object bubble holding this object: it comes into the inventory.</summary>
    void Collect(BaseWorldObject template)
    {
        // The two-second wait gives the inventory time to add or increase the entry.
        GameplayEventManager.Dispatch(GameplayEventId.WorldObjectCollected, template.m_objectMenuEntryData);
        Play("wait 2");
    }

    /// <summary>How many of that object the story inventory holds.</summary>
    static int Amount(string name)
    {
        // Null entries and entries without data are skipped. The first entry with the display name
        // gives its amount, and no match gives 0.
        foreach (InventoryEntry entry in UIManager.Instance.m_inventory.InventoryEntries.Values)
        {
            if (entry != null && entry.Data != null && entry.Data.m_displayName == name)
            {
                return entry.m_amount;
            }
        }
        return 0;
    }

    [Fact]
    public void ColdOnARainCloudMakesSnowThatGrowsASnowMan()
    {
        StartSandbox();
        bool onCeiling = false;
        // The flag shows whether placing the cloud raised the ceiling event.
        GameplayEventManager.Register(GameplayEventId.CloudPlacedOnCeiling, delegate { onCeiling = true; });
        // Pitch −45 faces upward, so the cloud goes on the ceiling. The fridge at pitch 40 goes in
        // front, on the floor.
        Place("Cloud", "0 0.8 -1.5 -45 0");
        Place("Refrigerator", "0 1.2 -1 40 0");
        Cloud cloud = Placed<Cloud>();
        Assert.True(onCeiling);
        Assert.Equal(Cloud.CloudType.Rain, cloud.m_currentType);

        // Blowing cold on the rain cloud turns it to snow, and the snow makes a snowman. Five more
        // seconds grow it, and four after that it wanders off.
        Play("click Refrigerator(Clone)", "click Cold", "wait 5");
        Assert.Equal(Cloud.CloudType.Snow, cloud.m_currentType);
        SnowMan man = Placed<SnowMan>();
        Assert.NotNull(man);
        Play("wait 5");
        Assert.Equal(SnowMan.GrowthState.SnowMan, man.m_currentGrowthState);
        Vector3 at = man.transform.position;
        Play("wait 4");
        Assert.Equal(BaseActor.MovementMode.Wander, man.CurrentMovementMode);
        Assert.NotEqual(at, man.transform.position);
        string menu = Play("look 0 0.8 -1.5 -45 0", "click Cloud(Clone)", "screen");
        // Menu labels appear quoted in the screen text, so the quotes keep "Snow" from matching
        // other text.
        Assert.Contains("\"Snow\"", menu);
        Assert.DoesNotContain("\"Rain\"", menu);
    }

    [Fact]
    public void OnlyTheFirstSnowMakesASnowMound()
    {
        StartSandbox();
        bool onCeiling = false;
        GameplayEventManager.Register(GameplayEventId.CloudPlacedOnCeiling, delegate { onCeiling = true; });
        Place("SnowMan", "-1 1.5 -1 60 0");
        Place("Cloud", "0 1.5 -1 60 0");
        Place("Refrigerator", "1 1.5 -1 60 0");
        Play("click Refrigerator(Clone)", "click Cold", "wait 5");
        // A cloud placed at pitch 60 lands on the floor, so the ceiling event never fires.
        Assert.False(onCeiling);
        Assert.Equal(Cloud.CloudType.Snow, Placed<Cloud>().m_currentType);
        List<SnowMan> men = BaseWorldObject.FindWorldObjectsOfType<SnowMan>();
        // The snow grows the snowman already there instead of adding another, leaving a single one
        // in its SnowMan state.
        Assert.Single(men);
        Assert.Equal(SnowMan.GrowthState.SnowMan, men[0].m_currentGrowthState);
    }

    [Fact]
    public void ADeletedSnowMoundNoLongerDrawsTheSnow()
    {
        StartSandbox();
        Place("SnowMan", "0 1.5 -1 60 0");
        // The snowman is deleted before any snow falls. The later snow must make a new one without
        // logging errors.
        Play("click SnowMan(Clone)", "click DeleteEntry", "wait 2");
        Place("Cloud", "1 1.2 -1 -60 0");
        Place("Refrigerator", "1 1.2 -1 40 0");
        Play("click Refrigerator(Clone)", "click Cold", "wait 5");
        SnowMan man = Placed<SnowMan>();
        Assert.Equal(SnowMan.GrowthState.SnowMan, man.m_currentGrowthState);
        Assert.DoesNotContain("Error", m_log);
    }

    [Fact]
    public void TheCloudsRainEntryTurnsTheRainOnAndOff()
    {
        StartSandbox();
        Place("Cloud", "0 0.8 -1.5 -45 0");
        // Type data 0 holds the rain producer, whose particles the Rain entry starts and stops.
        ParticleSystem rain = Placed<Cloud>().m_cloudTypeDatas[0].m_resourceProducer.m_particleSystem;
        string menu = Play("click Cloud(Clone)", "screen");
        Assert.Contains("\"Rain\"", menu);
        Assert.DoesNotContain("\"Snow\"", menu);
        Play("click Rain", "wait 0.5");
        Assert.True(rain.emission.enabled);
        Assert.True(rain.particleCount > 0);
        Play("click Cloud(Clone)", "click Rain", "wait 0.5");
        Assert.False(rain.emission.enabled);
    }

    [Fact]
    public void TheFridgeDoorIsOpenWhileItBlowsCold()
    {
        StartSandbox();
        Place("Refrigerator", "0 1.5 -1 60 0");
        Refrigerator fridge = Placed<Refrigerator>();
        Play("click Refrigerator(Clone)", "click Cold", "wait 0.5");
        Assert.True(fridge.m_animator.GetBool("Open"));
        ParticleSystem cold = fridge.m_resourceProducer.m_particleSystem;
        Assert.True(cold.particleCount > 0);
        // A dot product of 1 (to 3 decimals) means the cold particles point the way the fridge
        // faces.
        Assert.Equal(1f, Vector3.Dot(cold.transform.forward, fridge.transform.forward), 3);
        Play("click Refrigerator(Clone)", "click Cold", "wait 0.2");
        Assert.False(fridge.m_animator.GetBool("Open"));
        // Using Cold again closes the door and stops the emission.
        Assert.False(cold.emission.enabled);
    }

    [Fact]
    public void AGrownMushroomOpensOnTapIntoAnObjectBubble()
    {
        StartStory();
        // In story, both objects must be in the inventory before Place can find their entries.
        Collect(Prefabs.s_cloud);
        Collect(Prefabs.s_mushroom);
        Place("Cloud", "0 1.5 0 -70 0");
        Place("Mushroom", "0 1.5 0 60 0");
        Mushroom mushroom = Placed<Mushroom>();
        // The cloud overhead waters the mushroom to Grown. A tap opens it, and collecting its
        // bubble adds one Refrigerator to the inventory.
        Play("click Mushroom(Clone)", "click Water", "wait 3");
        Assert.Equal(Mushroom.MushroomState.Grown, mushroom.m_currentState);
        Play("click Mushroom(Clone)", "wait 2");
        Assert.Equal(Mushroom.MushroomState.Opened, mushroom.m_currentState);
        int fridges = Amount("Refrigerator");
        Play("click ObjectBubble(Clone)", "wait 3");
        Assert.Equal(fridges + 1, Amount("Refrigerator"));
        Assert.Equal(Mushroom.MushroomState.Collected, mushroom.m_currentState);
    }

    [Fact]
    public void AMushroomWithoutARainCloudAsksForOne()
    {
        StartSandbox();
        Place("Mushroom", "0 1.5 -1 60 0");
        ObjectMenuEntryData needed = null;
        // The listener receives the missing object's menu data as the event payload.
        GameplayEventManager.Register(GameplayEventId.WorldObjectNeeded, delegate(object data) { needed = data as ObjectMenuEntryData; });
        Play("click Mushroom(Clone)", "click Water", "wait 0.5");
        Assert.Equal("Cloud", needed.m_displayName);
        // This screen dump goes through Run, so it is not added to m_log.
        Assert.Contains("HintBubble \"Needs rain!\"", Run("screen"));
        Assert.Equal(Mushroom.MushroomState.Bud, Placed<Mushroom>().m_currentState);
    }

    [Fact]
    public void InSandboxAMushroomGrowsStraightToCollected()
    {
        StartSandbox();
        Place("Cloud", "0 0.8 -1.5 -45 0");
        Place("Mushroom", "0 1.5 -1 60 0");
        Mushroom mushroom = Placed<Mushroom>();
        Play("click Mushroom(Clone)", "click Water");
        // This polls up to 60 frames until the required resource amount leaves 10, which is when
        // the rain starts counting toward growth.
        for (int i = 0; i < 60 && mushroom.m_growthData.m_requiredResourceAmount == 10; i++)
        {
            Play("frames 1");
        }
        Assert.Equal(Mushroom.MushroomState.Bud, mushroom.m_currentState);
        Play("wait 2");
        Assert.Equal(Mushroom.MushroomState.Collected, mushroom.m_currentState);
        // After growing in sandbox, the mushroom is marked for refund, and a tap yields no bubble.
        Assert.True(mushroom.m_objectMenuEntryData.m_useRefundData);
        Play("click Mushroom(Clone)", "wait 1");
        Assert.DoesNotContain("ObjectBubble", Run("screen"));
    }

    [Fact]
    public void UFOsComeToTheSaucerAndLeaveWhenItIsFlipped()
    {
        StartStory();
        Collect(Prefabs.s_saucer);
        Place("Saucer", "0 1.5 0 50 0");
        Saucer saucer = Placed<Saucer>();
        Play("wait 4");
        List<UFO> ufos = BaseWorldObject.FindWorldObjectsOfType<UFO>();
        Assert.Equal(3, ufos.Count);
        // Four seconds after placing, three UFOs circle the saucer.
        Assert.All(ufos, u => Assert.Equal(BaseActor.MovementMode.Circle, u.CurrentMovementMode));

        // The UFOs take turns with the tips, each under its own subtitle, until the saucer asks for a tap.
        for (int i = 0; i < 600 && !saucer.m_textBubble.gameObject.activeSelf; i++)
        {
            Play("frames 1");
        }
        foreach (UFO ufo in ufos.FindAll(u => u.m_textBubble.gameObject.activeSelf))
        {
            // For each UFO still speaking, the subtitle text must equal the name of its bubble's
            // texture.
            Assert.Equal(ufo.m_textBubble.m_renderer.material.mainTexture.name, ufo.m_textBubble.m_subtitle.text);
        }
        Play("wait 1.5");
        Assert.Contains("SaucerTextBubble \"Tap me!\"", Run("screen"));

        // The tap earns thanks. Collecting its bubble brings the goodbye, and eight more seconds
        // remove the saucer and all UFOs.
        Play("click Saucer(Clone)", "wait 1.5");
        Assert.Contains("SaucerTextBubble \"Thank you!\"", Run("screen"));
        Play("wait 4", "click ObjectBubble(Clone)", "wait 4");
        Assert.Contains("SaucerTextBubble \"Bye!\"", Run("screen"));
        Play("wait 8");
        Assert.Null(Placed<Saucer>());
        Assert.Empty(BaseWorldObject.FindWorldObjectsOfType<UFO>());
        Assert.DoesNotContain("Error", m_log);
    }

    [Fact]
    public void InSandboxATapFlipsTheSaucerWithoutUFOs()
    {
        StartSandbox();
        Place("Saucer", "0 1.5 -1 60 0");
        Saucer saucer = Placed<Saucer>();
        Play("click Saucer(Clone)", "wait 2");
        Assert.Empty(BaseWorldObject.FindWorldObjectsOfType<UFO>());
        // The tap turns the model upside down (z at 180 to 1 decimal) and lifts it to between 0.4
        // and 0.6 m.
        Assert.Equal(180f, saucer.m_model.localEulerAngles.z, 1);
        Assert.InRange(saucer.transform.position.y, 0.4f, 0.6f);
    }

    [Fact]
    public void TheTopOfAUFOOpensOnTapIntoAnObjectBubble()
    {
        StartStory();
        Collect(Prefabs.s_ufo);
        Place("UFO", "0 1.5 0 50 0");
        UFOTop top = Placed<UFO>().m_ufoTop;
        Play("click UFOTop", "wait 1");
        // A tap opens the top. Collecting its bubble adds one Saucer and leaves the top closed and
        // collected.
        Assert.Equal(UFOTop.UFOTopState.Opened, top.m_currentState);
        int saucers = Amount("Saucer");
        Play("click ObjectBubble(Clone)", "wait 3");
        Assert.Equal(saucers + 1, Amount("Saucer"));
        Assert.Equal(UFOTop.UFOTopState.CollectedClosed, top.m_currentState);
    }

    [Fact]
    public void TheFlowerSpringScattersItsFlowersAroundIt()
    {
        StartSandbox();
        Place("FlowerSpring", "0 1.5 -1 60 0");
        Play("wait 1");
        Vector3 spring = Placed<ObjectSpawningSpringBase>().transform.position;
        // Flowers are recognised by their FlowerLookAtPlayer component.
        List<BaseWorldObject> flowers = BaseWorldObject.FindWorldObjectsOfType<BaseWorldObject>().FindAll(o => o.GetComponent<FlowerLookAtPlayer>() != null);
        Assert.Equal(3, flowers.Count);
        foreach (BaseWorldObject flower in flowers)
        {
            Assert.True(flower.HasBeenPlaced);
            Assert.InRange(flower.transform.position.y, -0.01f, 0.01f);
            // Each flower is placed on the floor (within 1 cm) and 9 to 31 cm from the spring.
            Assert.InRange(Vector3.Distance(flower.transform.position, spring), 0.09f, 0.31f);
        }
    }

    [Fact]
    public void AFlowerTurnsItsHeadToThePlayer()
    {
        StartSandbox();
        Place("Flower", "0 1.5 -1 60 0");
        Animator flower = Placed<BaseWorldObject>().m_animator;
        // Watching from x = 1 and then from x = −1, with yaws of opposite sign, must flip the sign
        // of Look X. The product of the two readings is then negative.
        Play("look 1 1.2 -1 40 -45", "wait 3");
        float fromRight = flower.GetFloat("Look X");
        Play("look -1 1.2 -1 40 45", "wait 3");
        Assert.True(fromRight * flower.GetFloat("Look X") < 0f);
    }

    [Fact]
    public void AFlowerKeepsToTheScannedFloor()
    {
        StartSandbox();
        // The maximum depth rate and a look at the floor scan it before the flower is placed.
        TangoAccessor.Instance.SetDepthCameraRate(Tango.TangoEnums.TangoDepthCameraRate.MAXIMUM);
        Play("look 0 1.5 0 60 0", "wait 1");
        Place("Flower", "0 1.5 0 60 0");
        Transform flower = Placed<FlowerLookAtPlayer>().transform;
        // Pushed 10 cm down or up, the flower is back at floor height (within 1 mm) one frame
        // later.
        flower.position += Vector3.down * 0.1f;
        Play("frames 1");
        Assert.Equal(0f, flower.position.y, 3);
        flower.position += Vector3.up * 0.1f;
        Play("frames 1");
        Assert.Equal(0f, flower.position.y, 3);
    }

    [Fact]
    public void DeletingAnEndOfTheBridgeRemovesTheWholeBridge()
    {
        StartSandbox();
        Place("Bridge", "0 1.5 -1 60 0");
        Bridge bridge = Placed<Bridge>();
        LineRenderer line = bridge.GetComponent<LineRenderer>();
        // The line's first point and its last point, index m_numSegments − 1, must sit within 1 mm
        // of the two ends.
        Assert.True(Vector3.Distance(bridge.m_start.transform.position, line.GetPosition(0)) < 0.001f);
        Assert.True(Vector3.Distance(bridge.m_end.transform.position, line.GetPosition(bridge.m_numSegments - 1)) < 0.001f);
        // Deleting end B takes the bridge and both ends with it, without logging errors.
        Play("click BridgeEndB", "click DeleteEntry", "wait 2");
        Assert.Empty(BaseWorldObject.FindWorldObjectsOfType<Bridge>());
        Assert.Empty(BaseWorldObject.FindWorldObjectsOfType<BridgeEnd>());
        Assert.DoesNotContain("Error", m_log);
    }

    [Fact]
    public void ATapOnTheSeesawTipsItAboutItsPivot()
    {
        StartSandbox();
        Place("Seesaw", "0 1.5 -1 60 0");
        SeesawPivot plank = BaseWorldObject.FindWorldObjectsOfType<SeesawPivot>()[0];
        // The tap hits 0.3 m along the plank's local x, away from the pivot, so the plank tips.
        Tap(Camera.main.WorldToScreenPoint(plank.transform.TransformPoint(new Vector3(0.3f, 0f, 0f))));
        Play("wait 0.5");
        Vector3 angles = plank.transform.localEulerAngles;
        // Only the local z angle changes. The x and y angles and the local position stay at zero.
        Assert.NotEqual(0f, angles.z, 1);
        Assert.Equal(0f, angles.x, 3);
        Assert.Equal(0f, angles.y, 3);
        Assert.Equal(Vector3.zero, plank.transform.localPosition);
    }

    [Fact]
    public void AFaucetFloodsTheRoomAndTheRubberDuckFloats()
    {
        StartSandbox();
        Place("RubberDuck", "0 1.5 -1 60 0");
        Place("Faucet", "1 1.5 -1 60 0");
        Play("wait 4");
        WaterLevelManager water = WaterLevelManager.Instance;
        Assert.True(water.m_water.activeSelf);
        // Four seconds of the faucet raise the water to 0.2–0.3 m, and the duck floats no more
        // than 5 cm above the surface.
        Assert.InRange(water.WaterLevel, 0.2f, 0.3f);
        Assert.InRange(Placed<Buoyancy>().transform.position.y, 0.1f, water.WaterLevel + 0.05f);

        Play("click Faucet(Clone)", "click DeleteEntry", "wait 1");
        // The level is read a second after the faucet is deleted, and must not change over the
        // next two seconds.
        float level = water.WaterLevel;
        Play("wait 2");
        Assert.Equal(level, water.WaterLevel);
    }

    [Fact]
    public void TheRubberDuckSqueaksWhenTapped()
    {
        StartSandbox();
        Place("RubberDuck", "0 1.5 -1 60 0");
        Play("click RubberDuck(Clone)");
        // The squeak is checked right after the click, with no wait, while its AudioSource is
        // still playing.
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), a => a.clip != null && a.clip.name == "Squeak" && a.isPlaying);
    }

    [Fact]
    public void AWaterDropShrinksAwayAfterItsLifetime()
    {
        StartSandbox();
        Place("WaterDrop", "0 1.5 -1 60 0");
        WaterSphere drop = Placed<WaterSphere>();
        Play("wait 2");
        // After two seconds the drop has shrunk to between 0.2 and 0.7 of its scale. Three seconds
        // later it is gone.
        Assert.InRange(drop.transform.localScale.x, 0.2f, 0.7f);
        Play("wait 3");
        Assert.Null(Placed<WaterSphere>());
    }

    [Fact]
    public void TheWindCarriesABalloonUp()
    {
        StartSandbox();
        Place("Balloon", "0 1.5 -1 60 0");
        Transform balloon = Placed<AffectedByWind>().transform;
        // the wind rises and falls; within a turn of it the balloon is lifted off the floor
        for (int i = 0; i < 20 && balloon.position.y < 0.2f; i++)
        {
            Play("wait 0.5");
        }
        Assert.True(balloon.position.y >= 0.2f);
        Play("click Balloon(Clone)", "click DeleteEntry", "wait 2");
        Assert.Null(Placed<AffectedByWind>());
        Assert.DoesNotContain("Error", m_log);
    }

    [Fact]
    public void TappingTheNightLampTurnsTheRoomToNight()
    {
        StartSandbox();
        Place("NightLamp", "0 1.5 -1 60 0");
        Play("click NightLamp(Clone)");
        // Every renderer under the world-bounds group must show the night texture after the tap.
        foreach (Renderer wall in Game.Instance.m_worldBoundsGroup.GetComponentsInChildren<Renderer>())
        {
            Assert.Equal("WorldBoundsNight", wall.material.mainTexture.name);
        }
    }

    [Fact]
    public void DeletingOneTinCanDeletesItsPartner()
    {
        StartSandbox();
        Place("TinCanPhone", "0 1.5 -1 60 0");
        Play("click TinCanPhone(Clone)", "click DeleteEntry", "wait 2");
        // The tin-can phone places a linked pair. Deleting one must leave no object with a
        // LinkedObject component.
        Assert.Empty(BaseWorldObject.FindWorldObjectsOfType<BaseWorldObject>().FindAll(o => o.GetComponent<LinkedObject>() != null));
    }
}
