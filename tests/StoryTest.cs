using System;
using UnityEngine;
using Xunit;

/// <summary>Issue 14: the person (leaving the first house, interest, pick-ups, selection) and the story chain of states.</summary>
public class StoryTest : HostTest
{
    /// <summary>
    /// Looked up on every call, so after a reload it finds whichever person is in the scene then.
    /// </summary>
    BasePerson Person { get { return UnityEngine.Object.FindObjectOfType<BasePerson>(); } }

    string State()
    {
        BaseScenarioState state = Game.Instance.ScenarioManager.ActiveScenarioState;
        // Unity adds "(Clone)" to instantiated names; stripping it lets states compare by their
        // prefab name.
        return state == null ? "none" : state.name.Replace("(Clone)", "");
    }

    /// <summary>Runs the game on, a second at a time, until the condition holds (at most the given seconds).</summary>
    void WaitFor(Func<bool> condition, int seconds)
    {
        // Stops as soon as the condition holds, so a fast pass costs no extra seconds; with zero
        // seconds the condition is only checked.
        for (int i = 0; i < seconds && !condition(); i++)
        {
            Run("wait 1");
        }
        // Checked once more after the last wait, so a condition that never held fails the test.
        Assert.True(condition());
    }

    /// <summary>A new story game as issue 10 starts it.</summary>
    void StartStory()
    {
        StartGame();
        Run("click NewGameButton", "wait 2", "type WorldNameField Home", "click StartButton", "wait 22", "tap 960 540", "wait 2",
            "look 0 1.5 0 60 0", "wait 1", "look 0 1.5 0 0 0", "wait 10", "tap 960 540", "wait 4", "look 0 1.5 0 60 0", "frames 2");
        // A person and a pebble collected from bubbles reach the inventory.
        GameplayEventManager.Dispatch(GameplayEventId.WorldObjectCollected, Prefabs.s_person.m_objectMenuEntryData);
        // Dispatched directly, as if both came from bubbles, so the story starts with them in the
        // inventory.
        GameplayEventManager.Dispatch(GameplayEventId.WorldObjectCollected, Prefabs.s_pebble.m_objectMenuEntryData);
        Run("wait 3");
    }

    void PlaceFirstHouse()
    {
        StartStory();
        Run("click FirstHouse", "wait 2");
    }

    /// <summary>The person from the inventory placed on the floor, then a pebble placed beside him.</summary>
    void PlacePersonAndPebble()
    {
        StartStory();
        Run("look 0 0.8 0 60 0", "click Person", "wait 2", "look 0.2 0.8 0 60 0", "click Pebble", "wait 1");
    }

    [Fact]
    public void TheStoryRunsFromTheFirstHouseToTheIntroEnd()
    {
        PlaceFirstHouse();
        Assert.Equal("StoryWaitPersonLeft", State());
        // The menu button text is read two seconds after the house is placed.
        Assert.Contains("MenuButton \"Go near the house!\"", Run("wait 2", "screen"));
        Assert.Equal("StoryStart", CheckPoint());

        // The door opens as the camera comes near; he walks out along the path and thanks the player.
        Run("look 0 0.1 0.75 20 0");
        WaitFor(() => State() == "StoryPersonHello", 15);
        string screen = Run("screen");
        Assert.Contains("PersonTextBubble \"Thanks for my house!\"", screen);
        // Nothing is listed in PersonJoint any more, so he is out of the house.
        Assert.DoesNotContain("in PersonJoint", screen);

        // He walks a step, the first dig point comes up beside him; the player digs it, a bubble comes out.
        Run("look 0 1.2 -0.3 50 0");
        WaitFor(() => State() == "StoryWaitFirstBubble", 15);
        screen = Run("screen");
        Assert.Contains("#-1 DigPoint(Clone)", screen);
        Assert.Contains("TextBubble \"Tap to dig!\"", screen);
        Assert.Equal("DigPoint(Clone)", Person.InterestTarget.name);
        // Two taps, a second apart, dig the point out.
        Run("click DigPoint", "wait 1", "click DigPoint", "wait 1");
        screen = Run("screen");
        Assert.Contains("PersonTextBubble \"What is this?\"", screen);
        Assert.DoesNotContain("TextBubble \"Tap to dig!\"", screen);

        // He runs home; the intro is complete: he can be selected, wanders by himself, dig points come.
        Assert.False(Person.m_canBeSelected);
        Run("wait 5");
        // At the end the chain has no active state left.
        Assert.Equal("none", State());
        Assert.Equal("StoryIntroComplete", CheckPoint());
        Assert.True(Person.m_canBeSelected && Person.m_shouldAutoWander);
        Assert.Equal("FirstHouse(Clone)", Person.InterestTarget.name);
    }

    [Fact]
    public void ASaveMadeAtTapToDigReloadsIntoOneDigPointAndAnIntroThatEnds()
    {
        StartStory();
        // The first house pulses in the new game's inventory.
        Assert.True(LeanTween.isTweening(UIManager.Instance.m_inventory.InventoryEntries[Prefabs.s_firstHouse.m_objectMenuEntryData.m_prefabId].gameObject));
        Run("click FirstHouse", "wait 2", "look 0 0.1 0.75 20 0");
        WaitFor(() => State() == "StoryPersonHello", 15);
        Run("look 0 1.2 -0.3 50 0");
        WaitFor(() => State() == "StoryWaitFirstBubble", 15);
        // The checkpoint stays at StoryPersonHello, so a load replays the chain from there; this
        // is why the wait below allows 20 seconds.
        Assert.Equal("StoryPersonHello", CheckPoint());

        // The app goes to the background (an auto-save) and comes back (the save is loaded): the intro goes on to its end,
        // through one dig point, the one with the id -1.
        Run("pause", "resume", "wait 3");
        Assert.True(Game.Instance.GameStarted);
        WaitFor(() => State() == "StoryWaitFirstBubble", 20);
        // Exactly one dig point after the replay, and it is the one registered under -1.
        DigPoint digPoint = Assert.Single(UnityEngine.Object.FindObjectsOfType<DigPoint>());
        Assert.Same(digPoint, BaseWorldObject.AllWorldObjects[-1]);
        // Aimed at the dig point's actual position, since the camera pose from before the reload
        // is not reused.
        Run(LookAt(digPoint.transform.position), "click DigPoint", "wait 1", "click DigPoint", "wait 6");
        Assert.Equal("none", State());
        Assert.Equal("StoryIntroComplete", CheckPoint());
    }

    /// <summary>
    /// Found by name on every call, so it follows the pebble that a load recreates.
    /// </summary>
    BaseWorldObject Pebble { get { return BaseWorldObject.FindWorldObjectsOfType<BaseWorldObject>().Find(o => o.name == "Pebble(Clone)"); } }

    [Fact]
    public void ThePersonCarriesNewThingsAroundAndCanBeSent()
    {
        PlacePersonAndPebble();
        BaseWorldObject pebble = Pebble;
        // Its pose before the pick-up; he must put it back within 1 cm and 1 degree.
        Vector3 position = pebble.transform.position;
        Quaternion rotation = pebble.transform.rotation;
        Assert.Same(pebble, Person.InterestTarget);
        Assert.Contains("PersonTextBubble \"A pebble!\"", Run("wait 2", "screen"));

        // Once his interest is gone he wanders, takes the pebble onto his head, and later puts it back as it was.
        WaitFor(() => Person.ObjectOnHead == pebble, 60);
        // The pebble's name, then its id in brackets, then "placed in Head".
        Assert.Matches(@"Pebble\(Clone\) \([^)]*\) placed in Head", Run("screen"));
        WaitFor(() => Person.ObjectOnHead == null, 60);
        Assert.True(Vector3.Distance(position, pebble.transform.position) < 0.01f);
        Assert.True(Quaternion.Angle(rotation, pebble.transform.rotation) < 1f);

        // Tapped, he is selected; a tap on the floor sends him there.
        Run(LookAt(Person.transform.position), "click Person");
        Assert.Contains("Selected Actor:\nPerson(Clone)", Run("screen"));
        Vector3 at = Person.transform.position;
        // 25 cm to his side, away from the pebble, so the tap lands on the floor and not on the
        // pebble.
        Vector3 point = at + new Vector3(at.x > pebble.transform.position.x ? 0.25f : -0.25f, 0f, 0f);
        Vector3 screen = Camera.main.WorldToScreenPoint(point);
        // Screen coordinates are cut to whole pixels for the tap command.
        Run("tap " + (int)screen.x + " " + (int)screen.y);
        // Checked straight after the tap, before any wait.
        Assert.Equal(BaseActor.MovementMode.MoveToPoint, Person.CurrentMovementMode);
        Assert.Contains("(nothing selected)", Run("screen"));
        WaitFor(() => Vector3.Distance(Person.transform.position, point) < 0.06f, 10);
    }

    [Fact]
    public void AThingCarriedThroughASaveAndLoadIsPutBackWhereItWasTaken()
    {
        // The intro played to its end: he wanders by himself; a pebble is placed beside him.
        PlaceFirstHouse();
        Run("look 0 0.1 0.75 20 0");
        WaitFor(() => State() == "StoryPersonHello", 15);
        Run("look 0 1.2 -0.3 50 0");
        WaitFor(() => State() == "StoryWaitFirstBubble", 15);
        Run("click DigPoint", "wait 1", "click DigPoint", "wait 6");
        // The pebble goes 20 cm to his right.
        Run(LookAt(Person.transform.position + Vector3.right * 0.2f), "click Pebble", "wait 1");
        // Taken right after placing, before he picks it up.
        Vector3 position = Pebble.transform.position;
        WaitFor(() => Person.ObjectOnHead == Pebble, 60);

        // The app goes to the background (an auto-save) and comes back (the save is loaded): he still carries it,
        // and puts it down where he took it, not at the world's origin.
        Run("pause", "resume", "wait 3");
        Assert.Same(Pebble, Person.ObjectOnHead);
        WaitFor(() => Person.ObjectOnHead == null, 60);
        Assert.True(Vector3.Distance(position, Pebble.transform.position) < 0.01f);
    }

    [Fact]
    public void InterestEndsAfterItsTime()
    {
        PlacePersonAndPebble();
        // After 8 seconds the interest still holds; it must end within 10 more.
        Run("wait 8");
        Assert.Same(Pebble, Person.InterestTarget);
        WaitFor(() => Person.InterestTarget == null, 10);
        Assert.True(Person.m_movementDelayTimer > 0f);
        Assert.True(Person.m_proximityTextBubbleEnabled);
        Assert.Equal(BaseActor.MovementMode.Wander, Person.CurrentMovementMode);
        Assert.DoesNotContain("PersonTextBubble", Run("screen"));
    }

    [Fact]
    public void TakingTheHouseBackBranchesToWaitingForItAgain()
    {
        PlaceFirstHouse();
        // The first grab takes the house back; the second puts it down again, and the chain
        // returns to waiting for him to leave.
        Run("click RightGrabButton", "wait 2");
        Assert.Equal("StoryWaitFirstHousePlaced", State());
        Run("click RightGrabButton", "wait 2");
        Assert.Equal("StoryWaitPersonLeft", State());

        // Another object taken up is not the alternative event's object; the person coming out is the event.
        Run("look 0 0.8 0 60 0", "click Pebble", "wait 2", "click RightGrabButton", "wait 2");
        Assert.Equal("StoryWaitPersonLeft", State());
        Run("look 0 0.1 0.75 20 0");
        WaitFor(() => State() == "StoryPersonHello", 15);
    }

    [Fact]
    public void AnEventOverlayMovesOnAtItsEventEachTimeItIsShown()
    {
        StartStory();
        Run("click MenuButton", "wait 1", "click HelpButton", "wait 2");
        Assert.Contains("overlay: HelpOverlay (shown)", Run("screen"));
        Run("look 0 0.8 0 60 0", "click Pebble", "wait 1");
        // Placing the pebble is the help overlay's event, so the overlay closes.
        Assert.Null(UIManager.Instance.CurrentOverlay);

        // Shown again it listens once more, and without the event it goes after its display time.
        string log = Run("click MenuButton", "wait 1", "click HelpButton", "wait 2");
        Assert.DoesNotContain("Error", log);
        Assert.IsType<GameplayEventOverlay>(UIManager.Instance.CurrentOverlay);
        Run("wait 10");
        Assert.Null(UIManager.Instance.CurrentOverlay);
    }

    /// <summary>The phone held 40 cm above and behind a point, looking down at it.</summary>
    static string LookAt(Vector3 p)
    {
        // The invariant culture keeps a dot as the decimal sign; the origin gives "look 0 0.4 -0.4
        // 45 0".
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "look {0} {1} {2} 45 0", p.x, p.y + 0.4f, p.z - 0.4f);
    }

    string CheckPoint()
    {
        GameObject prefab;
        // Without a checkpoint prefab the result is "none".
        return PrefabManager.Instance.TryGetPrefab(Game.Instance.ScenarioManager.CheckPointScenarioPrefabId, out prefab) ? prefab.name : "none";
    }
}
