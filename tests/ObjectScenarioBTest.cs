using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Issue 15 (part B): the world objects' own scenarios, placed from the object menu and used through their
/// context-menu entries and taps.</summary>
public class ObjectScenarioBTest : HostTest
{
    string m_log = "";

    /// <summary>The phone's test launch (a sandbox game at once); the player walks about so the world bounds make a room.</summary>
    void StartSandbox()
    {
        m_dataDir = Path.Combine(Path.GetTempPath(), "tw-test-" + System.Guid.NewGuid().ToString("N"));
        HostOptions options = new HostOptions();
        options.DataDir = m_dataDir;
        options.AutoStart = 1;
        m_startLog = GameHost.Start(options);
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
        ObjectMenu menu = Game.Instance.IsSandboxMode ? UIManager.Instance.m_sandboxObjectMenu : UIManager.Instance.m_inventory;
        ObjectMenuEntry entry = menu.Entries.Find(e => e.Data.m_displayName == name);
        menu.ScrollToEntry(entry, true);
        Tap(entry.transform.position);
        Play("wait 1.5");
    }

    void Tap(Vector3 screenPos)
    {
        Play(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", screenPos.x, screenPos.y));
    }

    static T Placed<T>() where T : BaseWorldObject
    {
        return BaseWorldObject.FindWorldObjectsOfType<T>().Find(o => o.HasBeenPlaced);
    }

    /// <summary>A new story game through the title, the room scan and the intro (as NewGameTest plays it).</summary>
    void StartStory()
    {
        StartGame();
        Play("click NewGameButton", "wait 2", "type WorldNameField Home", "click StartButton", "wait 22", "tap 960 540", "wait 2",
            "look 0 1.5 0 60 0", "wait 1", "look 0 1.5 0 0 0", "wait 10", "tap 960 540", "wait 4");
        Assert.True(Game.Instance.GameStarted);
    }

    /// <summary>The player has collected an object bubble holding this object: it comes into the inventory.</summary>
    void Collect(BaseWorldObject template)
    {
        GameplayEventManager.Dispatch(GameplayEventId.WorldObjectCollected, template.m_objectMenuEntryData);
        Play("wait 2");
    }

    [Fact]
    public void ColdOnARainCloudMakesSnowThatGrowsASnowMan()
    {
        StartSandbox();
        bool onCeiling = false;
        GameplayEventManager.Register(GameplayEventId.CloudPlacedOnCeiling, delegate { onCeiling = true; });
        Place("Cloud", "0 1.2 -1 -60 0");
        Place("Refrigerator", "0 1.2 -1 40 0");
        Cloud cloud = Placed<Cloud>();
        Assert.True(onCeiling);
        Assert.Equal(Cloud.CloudType.Rain, cloud.m_currentType);

        System.Console.WriteLine(Play("click Refrigerator(Clone)", "screen"));
        Play("click Cold", "wait 5");
        Assert.Equal(Cloud.CloudType.Snow, cloud.m_currentType);
        SnowMan man = Placed<SnowMan>();
        Assert.NotNull(man);
        Play("wait 5");
        Assert.Equal(SnowMan.GrowthState.SnowMan, man.m_currentGrowthState);
        Vector3 at = man.transform.position;
        Play("wait 4");
        Assert.Equal(BaseActor.MovementMode.Wander, man.CurrentMovementMode);
        Assert.NotEqual(at, man.transform.position);
    }

    [Fact]
    public void AGrownMushroomOpensOnTapIntoAnObjectBubble()
    {
        StartStory();
        Collect(Prefabs.s_cloud);
        Collect(Prefabs.s_mushroom);
        Place("Cloud", "0 1.5 0 -70 0");
        Place("Mushroom", "0 1.5 0 60 0");
        Mushroom mushroom = Placed<Mushroom>();
        Play("click Mushroom(Clone)", "click Water", "wait 3");
        Assert.Equal(Mushroom.MushroomState.Grown, mushroom.m_currentState);
        Play("click Mushroom(Clone)", "wait 2");
        Assert.Equal(Mushroom.MushroomState.Opened, mushroom.m_currentState);
        Assert.Contains("ObjectBubble", Run("screen"));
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
        Assert.All(ufos, u => Assert.Equal(BaseActor.MovementMode.Circle, u.CurrentMovementMode));

        // The UFOs take turns with the tips, each under its own subtitle, until the saucer asks for a tap.
        for (int i = 0; i < 600 && !saucer.m_textBubble.gameObject.activeSelf; i++)
        {
            Play("frames 1");
        }
        foreach (UFO ufo in ufos.FindAll(u => u.m_textBubble.gameObject.activeSelf))
        {
            Assert.Equal(ufo.m_textBubble.m_renderer.material.mainTexture.name, ufo.m_textBubble.m_subtitle.text);
        }
        Play("wait 1.5");
        Assert.Contains("SaucerTextBubble \"Tap me!\"", Run("screen"));

        Play("click Saucer(Clone)", "wait 1.5");
        Assert.Contains("SaucerTextBubble \"Thank you!\"", Run("screen"));
        Play("wait 4", "click ObjectBubble(Clone)", "wait 4");
        Assert.Contains("SaucerTextBubble \"Bye!\"", Run("screen"));
        Play("wait 8");
        Assert.Null(Placed<Saucer>());
        Assert.Empty(BaseWorldObject.FindWorldObjectsOfType<UFO>());
        Assert.DoesNotContain("Error", m_log);
    }
}
