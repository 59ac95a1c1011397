/*
 * xUnit tests that drive a whole game through GameHost's text commands and then check the game's
 * own objects for object handling: placing, holding, throwing, nudging, context menus, resizing,
 * deleting and recalling. Each test first starts either a sandbox game or a story game, and only
 * then calls the helpers, because they read Game.Instance, UIManager.Instance and Camera.main. The
 * helpers turn menu entries, world objects and the reticle into "x y" screen points that are
 * joined into tap, press and move commands. Assertions read object state, inventory counts and the
 * text that the "screen" command prints. HostTest's Dispose deletes the save folder after each
 * test.
 */
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Issue 12: placing and handling objects: object menu and inventory, magic hands, dragging and nudging,
/// context menu, grow and shrink rays, delete and clear.</summary>
public class HandlingTest : HostTest
{
    /// <summary>A sandbox game (the phone's test launch), looking down at the floor in front.</summary>
    void StartSandbox()
    {
        // Fills in the options itself instead of calling StartGame, so that it can set AutoStart.
        // Because m_dataDir is set here, Dispose still deletes this folder.
        m_dataDir = Path.Combine(Path.GetTempPath(), "tw-test-" + System.Guid.NewGuid().ToString("N"));
        HostOptions options = new HostOptions();
        options.DataDir = m_dataDir;
        options.AutoStart = 1;
        m_startLog = GameHost.Start(options);
        // The look command takes a position and then two angles. The first angle tilts the view:
        // 80 points down at the floor, and the later tests use -90 for the sky. The second angle
        // turns it, for example 40, 50 or 180.
        Run("look 0 1.5 0 80 0", "wait 1");
    }

    /// <summary>A new story game, past the intro (as NewGameTest plays it), looking at the scanned floor.</summary>
    void StartStory()
    {
        StartGame();
        // The timed waits, looks and taps replay the intro step by step. If the intro's timing
        // changes, this script and every story test built on it can stop short.
        Run("click NewGameButton", "wait 2", "type WorldNameField Home", "click StartButton", "wait 22", "tap 960 540", "wait 2",
            "look 0 1.5 0 60 0", "wait 1", "look 0 1.5 0 0 0", "wait 10", "tap 960 540", "wait 4", "look 0 1.5 0 60 0", "wait 1");
        // Confirms the script actually reached a story game before the inventory is stocked.
        Assert.Equal(Game.GameMode.Story, Game.Instance.m_currentGameMode);
        // A rock collected from a bubble reaches the inventory.
        GameplayEventManager.Dispatch(GameplayEventId.WorldObjectCollected, Prefabs.s_rock.m_objectMenuEntryData);
        // The pause gives the dispatched event time to reach the inventory. The inventory tests
        // then start with one rock: placing it leaves 0, and deleting it brings the count back to
        // 1.
        Run("wait 3");
    }

    static string At(Vector3 p)
    {
        // Rounds x and y to whole pixels with a dot as the decimal mark on any machine, and drops
        // z. For example, (1200.4, 599.6, 3) becomes "1200 600".
        return string.Format(CultureInfo.InvariantCulture, "{0:0} {1:0}", p.x, p.y);
    }

    /// <summary>The screen point of the shown menu entry with that label.</summary>
    static string Entry(string label)
    {
        // Scans every ObjectMenuEntry in the scene and takes the first one whose display name
        // matches. It returns null when no shown entry has that label.
        foreach (ObjectMenuEntry entry in Object.FindObjectsOfType<ObjectMenuEntry>())
        {
            if (entry.Data.m_displayName == label)
            {
                return At(entry.transform.position);
            }
        }
        return null;
    }

    /// <summary>The screen point of a world object, or of a UI element, by name.</summary>
    static string Spot(string name)
    {
        // Only x and y of the found position matter, because At formats just those two.
        return At(GameHost.Find(name).Value);
    }

    static BaseWorldObject Obj(string name)
    {
        foreach (BaseWorldObject obj in BaseWorldObject.AllWorldObjects.Values)
        {
            // Unity appends "(Clone)" to instantiated objects, so callers pass the bare prefab
            // name. Entries that compare equal to null, as destroyed Unity objects do, are
            // skipped. When two instances exist, the first one in the dictionary's order is
            // returned.
            if (obj != null && obj.name == name + "(Clone)")
            {
                return obj;
            }
        }
        return null;
    }

    static bool Shown(string name)
    {
        // FindObjectsOfType returns only active objects, so true means an active object with
        // exactly this name exists.
        foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
        {
            if (go.name == name)
            {
                return true;
            }
        }
        return false;
    }

    static Vector3 Reticle
    {
        // The reticle's world position. The placing tests expect objects to land within 0.05 of
        // it.
        get { return Game.Instance.PlayerInputManager.m_targetingIndicator.transform.position; }
    }

    static Vector3 OnScreen(BaseWorldObject obj)
    {
        // Projects the centre of the bounds. WorldToScreenPoint puts pixels in x and y and the
        // depth in world units in z, so comparisons against points with z 0 include that depth
        // unless z is dropped first, as the menu-following test does.
        return Camera.main.WorldToScreenPoint(obj.GetBounds().center);
    }

    static int Count(string label)
    {
        // Returns -1 when the label has no inventory entry, so "absent" can be told apart from an
        // amount of 0.
        foreach (InventoryEntry entry in UIManager.Instance.m_inventory.InventoryEntries.Values)
        {
            if (entry.Data.m_displayName == label)
            {
                return entry.m_amount;
            }
        }
        return -1;
    }

    // ---- object menu and inventory ----

    [Fact]
    public void TappingAnEntryPutsTheObjectAtTheReticle()
    {
        StartSandbox();
        // Read before the tap, so the expected spot is where the reticle was when the entry was
        // chosen.
        Vector3 reticle = Reticle;
        Run("tap " + Entry("Rock"), "wait 1");

        BaseWorldObject rock = Obj("Rock");
        Assert.True(rock.HasBeenPlaced);
        Assert.InRange(Vector3.Distance(rock.transform.position, reticle), 0f, 0.05f);
        // A screen line lists the clone's name, its position to two decimals, its state and its
        // size.
        Assert.Contains("Rock(Clone) (0.00,0.00,0.26) placed size 1.00", Run("screen"));
    }

    [Fact]
    public void HoldingAnEntryTakesTheObjectInTheCentreHandAndDraggingPlacesItWhereReleased()
    {
        StartSandbox();
        // A press without a release, held for half a second, counts as a hold rather than a tap.
        Run("press " + Entry("Rock"), "wait 0.5");
        BaseWorldObject rock = Obj("Rock");
        Assert.Contains("CenterHand holds Rock(Clone)", Run("screen"));
        Assert.False(rock.HasBeenPlaced);

        Run("move 1000 500", "move 1200 600", "wait 0.5");
        // 80 px is the tolerance between the object's projected centre and the finger.
        Assert.InRange((OnScreen(rock) - new Vector3(1200f, 600f, 0f)).magnitude, 0f, 80f);
        Run("release", "wait 1");
        Assert.True(rock.HasBeenPlaced);
        // After release the object is no longer parented to the hand.
        Assert.Null(rock.transform.parent);
        Assert.InRange((OnScreen(rock) - new Vector3(1200f, 600f, 0f)).magnitude, 0f, 80f);
        Assert.Contains("CenterHand empty", Run("screen"));
    }

    [Fact]
    public void SectionTabsScrollTheMenuAndShowTheCentredSection()
    {
        StartSandbox();
        ObjectMenu menu = UIManager.Instance.m_sandboxObjectMenu;
        ScrollTab home = menu.m_tabs[0], things = menu.m_tabs[1];
        Run("click " + things.name, "wait 1");
        Assert.Contains(menu.GetCenterEntry().Data.GetGameplayPrefabID(), things.FilterSet);
        // The centred entry sits at x 960, y 100 after the tab's scroll.
        Assert.Equal("960 100", At(menu.GetCenterEntry().transform.position));
        Assert.Equal(things.m_selectedColor, things.GetComponent<Image>().color);
        Assert.Equal(home.m_deselectedColor, home.GetComponent<Image>().color);

        // The player drags the menu back by one entry: the centred entry is in the first section again.
        Run("press 960 100", "move 1030 100", "move 1100 100", "wait 0.5", "release", "wait 0.5");
        // The centre entry is read again after the drag settles, and then the tab colours are
        // checked.
        Assert.Equal("FirstHouse", menu.GetCenterEntry().Data.m_displayName);
        Assert.Equal(home.m_selectedColor, home.GetComponent<Image>().color);
        Assert.Equal(things.m_deselectedColor, things.GetComponent<Image>().color);
    }

    [Fact]
    public void PlacingFromTheInventoryCountsDownAndDeletingPutsItBack()
    {
        StartStory();
        Run("tap " + Entry("Rock"), "wait 1");
        Assert.Equal(0, Count("Rock"));
        // An entry left at 0 stays in the inventory and shows as "x0".
        Assert.Contains("Rock x0", Run("screen"));

        // Clicking the placed rock opens its context menu, and its Delete entry returns the rock
        // to the inventory.
        Run("click Rock(Clone)", "wait 1", "click DeleteEntry(Clone)", "wait 2");
        Assert.Null(Obj("Rock"));
        Assert.Equal(1, Count("Rock"));
    }

    [Fact]
    public void ADropOverTheMenuOrWithNoSurfaceTakesTheObjectBack()
    {
        StartStory();
        string entry = Entry("Rock");
        // The rock leaves the menu toward 960 500 and comes back over its own entry before
        // release, so the drop lands on the menu.
        Run("press " + entry, "wait 0.5", "move 960 500", "move " + entry, "wait 0.3", "release", "wait 1");
        Assert.Null(Obj("Rock"));
        Assert.Equal(1, Count("Rock"));

        // Looking at the sky, the reticle floats: the object goes back, with the "no" hint.
        Run("look 0 5 0 -90 0", "wait 1", "press " + entry, "wait 0.5", "move 960 500", "wait 0.3", "release", "frames 2");
        // Checked two frames after release, before the 1 s wait that lets the rock's return
        // finish.
        Assert.Contains("\"Can't place it here\"", Run("screen"));
        Run("wait 1");
        Assert.Null(Obj("Rock"));
        Assert.Equal(1, Count("Rock"));
        Assert.Contains("CenterHand empty", Run("screen"));
    }

    // ---- magic hands ----

    [Fact]
    public void TheGrabButtonTakesTheObjectUnderTheReticleAndPinsItWhereTheReticleIs()
    {
        StartSandbox();
        Run("tap " + Entry("Rock"), "wait 1", "click RightGrabButton", "wait 1");
        BaseWorldObject rock = Obj("Rock");
        Assert.Contains("RightHand holds Rock(Clone)", Run("screen"));
        // A held object is parented to the hand's target transform.
        Assert.Equal(UIManager.Instance.m_rightGrabButton.m_magicHand.m_targetParentPos, rock.transform.parent);

        // Turning 40 degrees moves the reticle, so the pin spot differs from the pick-up spot.
        Run("look 0 1.5 0 80 40", "wait 1");
        Vector3 reticle = Reticle;
        Run("click RightGrabButton", "wait 1");
        Assert.Contains("RightHand empty", Run("screen"));
        Assert.True(rock.HasBeenPlaced);
        Assert.InRange(Vector3.Distance(rock.transform.position, reticle), 0f, 0.05f);
    }

    [Fact]
    public void WithNoSurfaceTheGrabButtonKeepsTheObjectAndPinLeavesItInTheAir()
    {
        StartSandbox();
        // The second click is made while looking at the sky, pitch -90, where there is no surface,
        // so the drop fails.
        Run("tap " + Entry("Rock"), "wait 1", "click RightGrabButton", "wait 1", "look 0 1.5 0 -90 0", "wait 1", "click RightGrabButton", "frames 2");
        Assert.Contains("\"Can't place it here\"", Run("screen"));
        BaseWorldObject rock = Obj("Rock");
        // The failed drop leaves the rock in the right hand.
        Assert.Equal(rock, UIManager.Instance.m_rightGrabButton.Target);

        Vector3 inHand = rock.transform.position;
        Run("click PinButton", "wait 1");
        Assert.Null(UIManager.Instance.m_rightGrabButton.Target);
        Assert.True(rock.HasBeenPlaced);
        Assert.Null(rock.transform.parent);
        // Pinning keeps the position the rock had in the hand, within 0.01.
        Assert.InRange(Vector3.Distance(rock.transform.position, inHand), 0f, 0.01f);
    }

    [Fact]
    public void AGrabThatMissesReachesOutAndComesBack()
    {
        StartSandbox();
        MagicHand hand = UIManager.Instance.m_leftGrabButton.m_magicHand;
        Vector3 rest = hand.transform.localPosition;
        Run("click LeftGrabButton", "frames 5");
        // After five frames the hand has already reached more than 0.1 forward in local z.
        Assert.True(hand.transform.localPosition.z > rest.z + 0.1f);
        Run("wait 2");
        Assert.Null(hand.Target);
        Assert.False(hand.IsAnimating);
        // Two seconds later it is back at rest within 0.001, holding nothing.
        Assert.InRange(Vector3.Distance(hand.transform.localPosition, rest), 0f, 0.001f);
    }

    [Fact]
    public void HoldingTheGrabButtonMovesTheHeldObjectWithTheFinger()
    {
        StartSandbox();
        Run("tap " + Entry("Rock"), "wait 1", "click RightGrabButton", "wait 1");
        BaseWorldObject rock = Obj("Rock");
        Vector3 finger = new Vector3(1400f, 800f, 0f);
        Run("press " + Spot("RightGrabButton"), "wait 0.5", "move 1300 700", "move 1400 800");
        // Measured right after the moves. A second later the gap must be under 70% of this, so the
        // object follows the finger over time.
        float before = (OnScreen(rock) - finger).magnitude;
        Run("wait 1");
        Assert.True((OnScreen(rock) - finger).magnitude < before * 0.7f);
        Run("release", "wait 1");
        Assert.True(rock.HasBeenPlaced);
        Assert.Null(UIManager.Instance.m_rightGrabButton.Target);
        Assert.InRange((OnScreen(rock) - finger).magnitude, 0f, 80f);
    }

    [Fact]
    public void TheThrowButtonThrowsTheHeldObject()
    {
        StartSandbox();
        // The camera stands at z -0.4, picks the rock up while looking down, then tilts to pitch
        // 10, nearly level, so the throw heads along +z.
        Run("look 0 1.5 -0.4 80 0", "wait 1", "tap " + Entry("Rock"), "wait 1", "click RightGrabButton", "wait 1", "look 0 1.5 -0.4 10 0", "wait 1");
        Run("click ThrowButton");
        BaseWorldObject rock = Obj("Rock");
        // Steps up to 30 frames until the throw unparents the rock. The extra frame after the loop
        // lets the velocity read as about 1 along +z.
        for (int i = 0; i < 30 && rock.transform.parent != null; i++)
        {
            GameHost.Frame();
        }
        GameHost.Frame();
        Assert.InRange(rock.m_rigidbody.velocity.magnitude, 0.8f, 1.2f);
        Assert.True(rock.m_rigidbody.velocity.z > 0.7f);
        Run("wait 2");
        Assert.Contains("RightHand empty", Run("screen"));
        // After 2 s the rock rests on the floor, y between -0.01 and 0.1, beyond z 0.4.
        Assert.InRange(rock.transform.position.y, -0.01f, 0.1f);
        Assert.True(rock.transform.position.z > 0.4f);
    }

    [Fact]
    public void ABodyPressedDownOntoTheFloorStaysOnIt()
    {
        StartSandbox();
        Run("look 0 1.5 -0.4 80 0", "wait 1", "tap " + Entry("Rock"), "wait 1", "click RightGrabButton", "wait 1", "look 0 1.5 -0.4 10 0", "wait 1", "click ThrowButton", "wait 3");
        BaseWorldObject rock = Obj("Rock");
        Assert.False(rock.m_rigidbody.isKinematic);
        Vector3 p = rock.transform.position;
        // The player's body comes down on the rock from above: the shortest way out of it is down, through the thin floor.
        Run(string.Format(CultureInfo.InvariantCulture, "look {0} {1} {2} 80 0", p.x, p.y + 0.18f, p.z), "wait 1");
        // The rock's lowest point must stay within 0.01 of the floor's height 0.
        Assert.InRange(rock.GetBounds().min.y, -0.01f, 0.01f);
    }

    [Fact]
    public void TheDistanceButtonsMoveTheHeldObjectAwayAndBack()
    {
        StartSandbox();
        Run("tap " + Entry("Rock"), "wait 1", "click LeftGrabButton", "wait 1");
        Transform rock = Obj("Rock").transform;
        Transform cam = Camera.main.transform;
        float start = Vector3.Distance(rock.position, cam.position);
        Run("press " + Spot("GrabDistanceButton"), "wait 1", "release");
        float farther = Vector3.Distance(rock.position, cam.position);
        // Holding the button for 1 s moves the rock 0.08 to 0.12 farther. Holding Nearer for the
        // same time brings it back within 0.02.
        Assert.InRange(farther - start, 0.08f, 0.12f);
        Run("press " + Spot("GrabNearerButton"), "wait 1", "release");
        Assert.InRange(Vector3.Distance(rock.position, cam.position) - start, -0.02f, 0.02f);
    }

    // ---- dragging and nudging placed objects ----

    [Fact]
    public void DraggingAPlacedObjectPutsItOnTheSurfaceUnderTheFinger()
    {
        StartSandbox();
        // The house is placed at a turn of 0 and the rock at 50. The view then turns to 25 so both
        // appear on screen.
        Run("tap " + Entry("FirstHouse"), "wait 1", "look 0 1.5 0 80 50", "wait 1", "tap " + Entry("Rock"), "wait 1", "look 0 1.5 0 80 25", "wait 1");
        BaseWorldObject house = Obj("FirstHouse"), rock = Obj("Rock");
        Run("press " + Spot("Rock(Clone)"), "wait 0.5");
        // Pressing a placed object lifts it, so it no longer counts as placed.
        Assert.False(rock.HasBeenPlaced);
        Run("move " + Spot("FirstHouse(Clone)"), "wait 0.3", "release", "wait 1");

        Assert.True(rock.HasBeenPlaced);
        Assert.Equal(house.transform, rock.transform.parent);
        // The rock becomes a child of the house and rests near the house's top: at most 0.05 below
        // it and 0.01 above it.
        Assert.InRange(rock.transform.position.y, house.GetBounds().max.y - 0.05f, house.GetBounds().max.y + 0.01f);
    }

    [Fact]
    public void AnObjectDroppedOnTheBoundsFallsAndSettles()
    {
        StartSandbox();
        Run("tap " + Entry("FirstHouse"), "wait 1", "press 960 540", "wait 0.5", "move 960 700", "wait 0.3", "release", "frames 1");
        BaseWorldObject house = Obj("FirstHouse");
        Assert.False(house.HasBeenPlaced);
        // One frame after release the house is falling as a rigidbody and is not yet placed.
        Assert.NotNull(house.m_rigidbody);

        Run("wait 2");
        Assert.True(house.HasBeenPlaced);
        // Once it settles, the rigidbody is removed and the bottom of the house is near y 0.
        Assert.Null(house.m_rigidbody);
        Assert.InRange(house.GetBounds().min.y, -0.05f, 0.01f);
        Vector3 settled = house.transform.position;
        Run("wait 1");
        // Exact equality: nothing moves during the extra second.
        Assert.Equal(settled, house.transform.position);
    }

    [Fact]
    public void TappingANudgeableObjectPushesItAlongTheTap()
    {
        StartSandbox();
        Run("tap " + Entry("Rock"), "wait 1");
        BaseWorldObject rock = Obj("Rock");
        Vector3 before = rock.transform.position;
        Run("click Rock(Clone)", "wait 1");
        // With the view turned to 0, the tap pushes the rock away along +z and leaves it under
        // physics.
        Assert.True(rock.transform.position.z > before.z + 0.01f);
        Assert.False(rock.m_rigidbody.isKinematic);
    }

    // ---- context menu ----

    [Fact]
    public void TappingAnObjectOpensItsMenuWhoseEntriesActOnIt()
    {
        StartSandbox();
        Run("tap " + Entry("Rock"), "wait 1", "click Rock(Clone)", "wait 1");
        BaseWorldObject rock = Obj("Rock");
        string screen = Run("screen");
        Assert.Contains("DeleteEntry(Clone) \"Delete\"", screen);
        Assert.Contains("SpinEntry(Clone) \"Spin\"", screen);
        // The Shine entry appears under the generic ContextMenuEntry name.
        Assert.Contains("ContextMenuEntry(Clone) \"Shine\"", screen);
        Assert.Equal(rock, UIManager.Instance.m_contextMenu.Target);

        Run("click SpinEntry(Clone)", "wait 1");
        // Choosing Spin closes the menu. Because 0.5 s turns the rock 40 to 50 degrees, it spins
        // at roughly 90 degrees a second.
        Assert.Contains("placed size 1.00 spinning", Run("screen"));
        Assert.Null(UIManager.Instance.m_contextMenu.Target);
        Quaternion turned = rock.transform.rotation;
        Run("wait 0.5");
        Assert.InRange(Quaternion.Angle(turned, rock.transform.rotation), 40f, 50f);

        Run("click Rock(Clone)", "wait 1", "click ContextMenuEntry(Clone)", "wait 1");
        // Shine turns the sparkles on and also closes the menu.
        Assert.True(rock.m_sparkles.activeSelf);
        Assert.Null(UIManager.Instance.m_contextMenu.Target);
    }

    [Fact]
    public void DraggingTheSpinEntryAroundTheRingTurnsTheObjectAndTheMenuHidesAfterRelease()
    {
        StartSandbox();
        Run("tap " + Entry("Rock"), "wait 1", "click Rock(Clone)", "wait 1");
        BaseWorldObject rock = Obj("Rock");
        Quaternion start = rock.transform.rotation;
        // Spin is laid out at the top of the ring, where its hold measures from: touching it turns nothing yet.
        Run("press " + Spot("SpinEntry(Clone)"), "wait 0.3");
        Assert.InRange(Quaternion.Angle(start, rock.transform.rotation), 0f, 1f);
        Run("move 700 300", "wait 0.3", "release");
        // Dragging the held entry to 700 300 turns the rock by 30 to 180 degrees.
        Assert.InRange(Quaternion.Angle(start, rock.transform.rotation), 30f, 180f);

        // A second turn before the ring hides: it hides m_rotationReleaseAutoHideTime (2 s) after the second release.
        Run("wait 1.5", "press " + Spot("SpinEntry(Clone)"), "wait 1", "release", "wait 1.5");
        // Timing: the second release comes 2.5 s after the first. At 1.5 s after it the ring is
        // still shown, since 1.5 < 2. After another second, 2.5 s have passed and it is hidden.
        Assert.Equal(rock, UIManager.Instance.m_contextMenu.Target);
        Run("wait 1");
        Assert.Null(UIManager.Instance.m_contextMenu.Target);
        Assert.DoesNotContain("SpinEntry", Run("screen"));
    }

    [Fact]
    public void TheMenuFollowsItsObjectAndClosesOnATapElsewhere()
    {
        StartSandbox();
        Run("tap " + Entry("Rock"), "wait 1", "click Rock(Clone)", "wait 1", "look 0 1.5 0 70 10", "wait 1");
        Transform menu = UIManager.Instance.m_contextMenu.transform;
        Vector3 onScreen = OnScreen(Obj("Rock"));
        // z is dropped so that only pixel distance counts. The menu centre must stay within 2 px
        // of the rock.
        Assert.InRange(Vector3.Distance(new Vector3(menu.position.x, menu.position.y, 0f), new Vector3(onScreen.x, onScreen.y, 0f)), 0f, 2f);

        Run("tap 1500 300", "wait 1");
        Assert.Null(UIManager.Instance.m_contextMenu.Target);
        // The tap away from the menu clears its target and removes its entries from the screen.
        Assert.DoesNotContain("DeleteEntry", Run("screen"));
    }

    // ---- grow and shrink rays ----

    [Fact]
    public void TheRaysGrowAndShrinkTheObjectUnderTheReticleWithSound()
    {
        StartSandbox();
        Run("tap " + Entry("Rock"), "wait 1", "press " + Spot("GrowButton"), "wait 1", "release");
        BaseWorldObject rock = Obj("Rock");
        // The Grow clip is playing at the moment of release.
        Assert.Contains(rock.GetComponentsInChildren<AudioSource>(), source => source.clip.name == "Grow" && source.isPlaying);
        Run("wait 1");
        // Scale is read one further second after release.
        Assert.InRange(rock.transform.localScale.x, 1.2f, 1.6f);

        float grown = rock.transform.localScale.x;
        Run("press " + Spot("ShrinkButton"), "wait 1", "release");
        Assert.Contains(rock.GetComponentsInChildren<AudioSource>(), source => source.clip.name == "Shrink" && source.isPlaying);
        Run("wait 1");
        // Shrinking for the same time must take at least 0.2 off the grown size but stay above
        // 0.8.
        Assert.InRange(rock.transform.localScale.x, 0.8f, grown - 0.2f);
    }

    [Fact]
    public void TheRaysGrowAnObjectBuiltSmallFromItsOwnSizeOne()
    {
        StartSandbox();
        Run("tap " + Entry("FirstHouse"), "wait 1");
        // The house starts at a local scale of exactly 1, and growth is measured from there.
        Assert.Equal(1f, Obj("FirstHouse").transform.localScale.x);
        Run("press " + Spot("GrowButton"), "wait 1", "release", "wait 1");
        Assert.InRange(Obj("FirstHouse").transform.localScale.x, 1.2f, 1.6f);
    }

    [Fact]
    public void SizesStayWithinTheLimits()
    {
        StartSandbox();
        Run("tap " + Entry("Rock"), "wait 1", "press " + Spot("ShrinkButton"), "wait 8", "release", "wait 1");
        BaseWorldObject rock = Obj("Rock");
        // Eight seconds of shrinking stops within 0.1 above kMinSize and shows the size-fail
        // effect.
        Assert.InRange(rock.transform.localScale.x, Utils.kMinSize, Utils.kMinSize + 0.1f);
        Assert.True(Shown("SizeFailVFX(Clone)"));

        // Starts 0.15 below kMaxSize, so 3 s of growing must stop at the limit.
        rock.transform.localScale = Vector3.one * (Utils.kMaxSize - 0.15f);
        Run("press " + Spot("GrowButton"), "wait 3", "release", "wait 1");
        Assert.InRange(rock.transform.localScale.x, Utils.kMaxSize - 0.15f, Utils.kMaxSize);
    }

    // ---- delete and clear ----

    [Fact]
    public void DeleteRemovesTheObjectUnderTheReticleAndClearRemovesAll()
    {
        StartSandbox();
        Run("tap " + Entry("Rock"), "wait 1", "look 0 1.5 0 80 60", "wait 1", "tap " + Entry("FirstHouse"), "wait 1", "look 0 1.5 0 80 0", "wait 1");
        Run("click DeleteButton");
        // With the view back at 0, only the rock under the reticle is deleted. The house, placed
        // at 60, stays.
        Assert.True(Shown("SpawnVFX(Clone)"));
        Assert.Null(Obj("Rock"));
        Assert.NotNull(Obj("FirstHouse"));
        // The menu's "Clear" covers none of its entries.
        Run("tap " + Entry("WateringCan"), "wait 1");
        // The house is still there after the WateringCan entry is tapped.
        Assert.NotNull(Obj("FirstHouse"));

        Run("click RemoveAllObjectsButton", "wait 1");
        // An empty list after the "world objects:" heading means nothing is left.
        Assert.Contains("world objects: \n", Run("screen"));
    }

    // ---- recall ----

    [Fact]
    public void RecallFromTheCollectionTakesTheNearestInstance()
    {
        StartSandbox();
        // Two rocks are placed: the first with the view turned to 180, the second ahead at pitch
        // 45, where the view stays.
        Run("look 0 1.5 0 80 180", "wait 1", "tap " + Entry("Rock"), "wait 1", "look 0 1.5 0 45 0", "wait 1", "tap " + Entry("Rock"), "wait 1");
        Run("click MenuButton", "wait 1", "click CollectionButton", "wait 2");
        foreach (CollectionEntry entry in Object.FindObjectsOfType<CollectionEntry>())
        {
            if (entry.m_label.text == "Rock")
            {
                // Every collection entry labelled Rock is tapped.
                Run("tap " + At(entry.transform.position), "wait 2");
            }
        }

        BaseWorldObject held = UIManager.Instance.m_inventory.m_magicHand.Target;
        Assert.Equal("Rock(Clone)", held.name);
        // The recalled instance is the one with Id 2, the rock placed second.
        Assert.Equal(2, held.Id);
        Assert.Equal(UIManager.Instance.m_inventory.m_magicHand.m_targetParentPos, held.transform.parent);
    }

    [Fact]
    public void ARecallWhileTheCentreHandHoldsAnObjectPutsThatObjectDown()
    {
        StartSandbox();
        Run("tap " + Entry("Rock"), "wait 1");
        Vector3 spot = Obj("Rock").transform.position;
        MagicHand hand = UIManager.Instance.m_inventory.m_magicHand;
        // The first recall takes the rock into the centre hand. The second puts it back down
        // within 0.05 of where it was.
        for (int i = 0; i < 2; i++)
        {
            Run("click MenuButton", "wait 1", "click CollectionButton", "wait 2");
            foreach (CollectionEntry entry in Object.FindObjectsOfType<CollectionEntry>())
            {
                if (entry.m_label.text == "Rock")
                {
                    Run("tap " + At(entry.transform.position), "wait 2");
                }
            }
        }

        BaseWorldObject rock = Obj("Rock");
        Assert.Null(hand.Target);
        Assert.Null(rock.transform.parent);
        Assert.True(rock.HasBeenPlaced);
        Assert.InRange(Vector3.Distance(rock.transform.position, spot), 0f, 0.05f);
    }
}
