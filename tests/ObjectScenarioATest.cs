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
        options.DataDir = m_dataDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tw-test-" + System.Guid.NewGuid().ToString("N"));
        options.AutoStart = 1;
        m_startLog = GameHost.Start(options);
    }

    /// <summary>A new story game: name the world, the intro with the room scan, then the HUD.</summary>
    void StartStory()
    {
        StartGame();
        Run("click NewGameButton", "wait 2", "type WorldNameField Home", "click StartButton", "wait 24", "tap 960 540", "wait 2",
            "look 0 1.5 0 60 0", "wait 1", "look 0 1.5 0 0 0", "wait 10", "tap 960 540", "wait 4");
        Assert.Equal(Game.GameMode.Story, Game.Instance.m_currentGameMode);
    }

    static string Look(float pitch, float yaw)
    {
        return string.Format(CultureInfo.InvariantCulture, "look 0 1.5 0 {0} {1}", pitch, yaw);
    }

    /// <summary>Looks at the floor (pitch, yaw), drags the object menu until the object's entry is near the middle
    /// and taps it (in story, the player got one first).</summary>
    T Place<T>(string name, float pitch, float yaw) where T : BaseWorldObject
    {
        if (!Game.Instance.IsSandboxMode)
        {
            UIManager.Instance.m_inventory.AddInventoryEntry(Prefabs.s_worldEntries.Find(e => e.name == name));
        }
        Run(Look(pitch, yaw), "wait 1");
        ObjectMenuEntry entry = System.Array.Find(Object.FindObjectsOfType<ObjectMenuEntry>(), e => e.Data.name == name);
        for (int i = 0; i < 4 && Mathf.Abs(entry.transform.position.x - 960f) > 300f; i++)
        {
            float d = Mathf.Clamp(960f - entry.transform.position.x, -600f, 600f);
            Run(Drag("press", 960f - d * 0.5f), "move 960 100", Drag("move", 960f + d * 0.5f), "frames 30", "release");
        }
        GameHost.Tap(entry.transform.position);
        Run("wait 1");
        System.Collections.Generic.List<T> placed = BaseWorldObject.FindWorldObjectsOfType<T>();
        Assert.NotEmpty(placed);
        return placed[placed.Count - 1];
    }

    static string Drag(string command, float x)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0} {1} 100", command, x);
    }

    /// <summary>Taps the object, then its context-menu entry with that label.</summary>
    void Use(string name, string entry, float wait = 1f)
    {
        Run("click " + name, "wait 1", "click " + entry, "wait " + wait.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>Turns the phone so that the reticle sits on the object.</summary>
    void Aim(BaseWorldObject obj)
    {
        Vector3 to = obj.GetBounds().center - Camera.main.transform.position;
        float pitch = Mathf.Atan2(-to.y, new Vector2(to.x, to.z).magnitude) * Mathf.Rad2Deg;
        Run(Look(pitch, Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg), "wait 1");
    }

    static string Hint()
    {
        TextBubble hint = UIManager.Instance.m_hintBubble;
        return hint.gameObject.activeSelf ? hint.m_renderer.sharedMaterial.mainTexture.name : null;
    }

    // ---- House and Key ----

    [Fact]
    public void TheKeyOnTheHouseSendsThePersonOnADungeonAdventureThatEndsInABubble()
    {
        StartStory();
        House house = Place<House>("House", 80f, 0f);
        Place<Key>("Key", 80f, 30f);
        Assert.True(house.m_contextMenuEntries[0].m_enabled);
        Assert.True(house.m_animator.GetBool("Dungeon"));
        BasePerson person = Place<BasePerson>("Person", 80f, -30f);

        Run(Look(80f, 0f));
        Use("House", "Adventure", 5f);
        Assert.True(person.IsBeingExternallyControlled);
        Assert.True(person.m_animator.GetBool("RPG"));
        Run("wait 3");
        Assert.True(person.m_animator.GetBool("Searching"));
        Assert.Equal(house.m_personJoint, person.transform.parent);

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
        Assert.Equal("Need a person!", Hint());
        Assert.False(house.CanBeUnlocked());
        Assert.True(house.m_contextMenuEntries[0].m_enabled);
    }

    [Fact]
    public void AKeyFarFromTheHouseCallsForItAndPickingTheKeyUpLocksTheHouse()
    {
        StartSandbox();
        House house = Place<House>("House", 80f, 0f);
        Key key = Place<Key>("Key", 75f, 180f);
        Assert.Null(key.m_unlockedHouse);
        Assert.Equal("Use the key!", Hint());
        Assert.True(house.m_keyHoleSparkles.activeSelf);

        Aim(key);
        Run("click RightGrabButton", "wait 1");
        Aim(house);
        Run("click RightGrabButton", "wait 1");
        Assert.Equal(house, key.m_unlockedHouse);
        Assert.True(house.m_contextMenuEntries[0].m_enabled);
        Assert.False(house.m_keyHoleSparkles.activeSelf);

        Aim(key);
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
        Run("click Person", "frames 2", "click House", "wait 12");
        Assert.Equal(person.gameObject, house.OccupyingObject);
        Assert.Equal(BaseActor.MovementMode.PathCompleted, person.CurrentMovementMode);
        Assert.True(house.m_animator.GetBool("Wiggle"));
    }
}
