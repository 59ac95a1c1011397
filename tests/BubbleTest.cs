using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;
using TrackerState = Game.ObjectBubbleSpawnOrderTracker.TrackerState;

/// <summary>Issue 11: dig points and object bubbles: dig, collect into the inventory, the collection screen.</summary>
public class BubbleTest : HostTest
{
    /// <summary>A new story game through the intro (a look at the ceiling scans the rest of the room: a second intro in
    /// the run has seen its directions already); the first house placed, so the intro completes and dig points start.</summary>
    void StartStoryGame(string worldName = "Home")
    {
        // The steps at 960 540 tap the same point as the story's intro. The looks turn the player
        // while standing at the origin, at eye height 1.5.
        Run("click NewGameButton", "wait 2", "type WorldNameField " + worldName, "click StartButton", "wait 22", "tap 960 540", "wait 2",
            "look 0 1.5 0 60 0", "wait 1", "look 0 1.5 0 0 0", "wait 2", "look 0 1.5 0 -80 0", "wait 8", "tap 960 540", "wait 4",
            "tap 960 540", "wait 4", "look 0 1.5 0 60 0", "frames 2", "click FirstHouse");
        // The rest of the story's intro (StoryTest plays it) ends here, as its last state does: dig points start.
        GameplayEventManager.Dispatch(GameplayEventId.IntroCompleted);
        // This gives the dispatched IntroCompleted time to take effect before the game counts as
        // started.
        Run("wait 3");
        Assert.True(Game.Instance.GameStarted);
    }

    static string F(string format, params object[] args)
    {
        // Uses the invariant culture so floats print with a '.' in the host commands whatever the
        // machine's culture. "0,5" would not read as one number.
        return string.Format(CultureInfo.InvariantCulture, format, args);
    }

    /// <summary>The player turns the phone toward a world object and taps it where it shows.</summary>
    void TapOn(BaseWorldObject target)
    {
        Vector3 point = target.GetBounds().center;
        Vector3 eye = new Vector3(0f, 1.5f, 0f);
        Vector3 d = point - eye;
        // Yaw 0 looks along +z, and positive yaw turns toward +x. A target at d = (1, 0, 1) gives
        // yaw 45.
        float yaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
        // Pitch is negated because "look" takes a positive pitch as downward. With d = (0, -1, 1)
        // the pitch is 45, i.e. 45° down.
        float pitch = -Mathf.Atan2(d.y, new Vector2(d.x, d.z).magnitude) * Mathf.Rad2Deg;
        // The eye is always put back at (0, 1.5, 0). One frame lets the camera take the new pose
        // before it projects the point.
        Run(F("look {0} {1} {2} {3} {4}", eye.x, eye.y, eye.z, pitch, yaw), "frames 1");
        Vector3 screen = Camera.main.WorldToScreenPoint(point);
        Run(F("tap {0} {1}", screen.x, screen.y));
    }

    /// <summary>Digs a dig point down to its last frame; returns the bubble it gives.</summary>
    ObjectBubble Dig(DigPoint digPoint)
    {
        // Stops at the first bubble, or after as many taps as there are dig frames, in which case
        // null is returned.
        for (int i = 0; i < digPoint.m_digFrames.Length && digPoint.GetComponentInChildren<ObjectBubble>() == null; i++)
        {
            TapOn(digPoint);
        }
        return digPoint.GetComponentInChildren<ObjectBubble>();
    }

    static DigPoint[] DigPoints()
    {
        return Object.FindObjectsOfType<DigPoint>();
    }

    static Game.ObjectBubbleSpawnOrderTracker DigPointTracker()
    {
        return Game.Instance.ObjectBubbleSpawnOrderMapping[ObjectBubbleSpawnOrderData.Category.DigPoint];
    }

    [Fact]
    public void ADugBubbleFliesIntoThePlayerAndFillsTheInventory()
    {
        StartGame();
        StartStoryGame();
        // Eight seconds is enough for exactly one dig point to appear.
        Run("wait 8");
        DigPoint digPoint = Assert.Single(DigPoints());
        TapOn(digPoint);
        Assert.True(digPoint.m_digFrames[1].activeSelf);
        Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), vfx => vfx.name == "DigVFX(Clone)");
        Assert.Contains(digPoint.GetComponentsInChildren<AudioSource>(), sound => sound.clip.name == "Dig" && sound.isPlaying);
        // A single tap only advances the dig frame; no bubble yet.
        Assert.Null(digPoint.GetComponentInChildren<ObjectBubble>());

        ObjectBubble bubble = Dig(digPoint);
        Assert.Equal(Prefabs.s_sprout.m_objectMenuEntryData, bubble.m_entryData);
        TapOn(bubble);
        Assert.True(bubble.Collected);
        Run("wait 4");

        // Uses == rather than Assert.Null so UnityEngine.Object's equality, which counts a
        // destroyed object as null, applies.
        Assert.True(bubble == null);
        Assert.True(digPoint == null);
        Assert.Contains("Sprout x1", Run("screen"));
        // States follow the DigPoint order, so index 0 is the Sprout.
        Assert.Equal(TrackerState.Collected, DigPointTracker().States[0]);
    }

    [Fact]
    public void TheCollectionScreenMarksTheCollectedAndRecallsAPlacedOne()
    {
        StartGame();
        StartStoryGame();
        Run("click MenuButton", "wait 1", "click CollectionButton", "wait 2");
        CollectionOverlay overlay = UIManager.Instance.m_collectionOverlay;
        Assert.True(overlay.IsShown);
        CollectionEntry[] entries = Object.FindObjectsOfType<CollectionEntry>();
        // Expects one entry for every entry of every collection data.
        Assert.Equal(Game.Instance.m_allObjectCollectionDatas.Sum(data => data.m_entries.Length), entries.Length);
        CollectionEntry house = entries.Single(entry => entry.Data == Prefabs.s_firstHouse.m_objectMenuEntryData);
        // The first house counts as collected because it was placed in the intro.
        Assert.True(house.m_hasBeenCollected);
        Assert.False(entries.Single(entry => entry.Data == Prefabs.s_sprout.m_objectMenuEntryData).m_hasBeenCollected);

        // The entry's position is taken as screen pixels for the tap. Tapping an entry that was
        // collected recalls the placed object into the magic hand.
        Run(F("tap {0} {1}", house.transform.position.x, house.transform.position.y), "wait 2");
        Assert.False(overlay.IsShown);
        MagicHand hand = UIManager.Instance.m_inventory.m_magicHand;
        Assert.Equal("FirstHouse(Clone)", hand.Target.name);
        Assert.Same(hand.m_targetParentPos, hand.Target.transform.parent);

        Run("click MenuButton", "wait 1", "click CollectionButton", "wait 2");
        Assert.True(overlay.IsShown);
        Run("back", "wait 1");
        Assert.False(overlay.IsShown);
        Assert.True(UIManager.Instance.m_hudGroup.IsShown);
    }

    /// <summary>The DigPoint order (Sprout, SunflowerSprout) one by one, an object once out stays out until collected
    /// (its dig point outlives its lifetime), then the random fallback.</summary>
    [Fact]
    public void DigPointsGiveTheirOrderThenTheFallback()
    {
        StartGame();
        StartStoryGame();
        Run("wait 8");
        ObjectBubble first = Dig(DigPoints()[0]);
        // Waits past the dig point's lifetime. The uncollected bubble must still exist.
        Run("wait 61");
        Assert.True(first != null);
        // Evaluated lazily, so Take(3) stops digging once three bubbles come out. The first dig
        // point, which already holds a bubble, is skipped. At least three more dig points must
        // stand by now.
        ObjectBubble[] next = DigPoints().Where(digPoint => digPoint.GetComponentInChildren<ObjectBubble>() == null)
            .Select(Dig).Where(bubble => bubble != null).Take(3).ToArray();
        // The third bubble dug gives engines[0], and the fourth comes from the random fallback.
        ObjectBubble second = next[0], engine = next[1], third = next[2];

        Assert.Equal(Prefabs.s_sprout.m_objectMenuEntryData, first.m_entryData);
        Assert.Equal(Prefabs.s_sunflowerSprout.m_objectMenuEntryData, second.m_entryData);
        Assert.Equal(Prefabs.s_engines[0].m_objectMenuEntryData, engine.m_entryData);
        Assert.Contains(third.m_entryData, Prefabs.s_randomSpawnOrderData.m_spawnOrder);
        Assert.True(Game.Instance.ObjectBubbleCategoryFullySpawned(ObjectBubbleSpawnOrderData.Category.DigPoint));
        // Collected as a tap on each does (several bubbles stand in view; the first test taps through the screen).
        first.OnTap(first.transform.position);
        third.OnTap(third.transform.position);
        Run("wait 6");
        // The tracker holds only the three ordered objects. Collecting the fallback bubble changes
        // no state there.
        Assert.Equal(new[] { TrackerState.Collected, TrackerState.Spawned, TrackerState.Spawned }, DigPointTracker().States);
        Assert.Contains(third.m_entryData.m_displayName + " x1", Run("screen"));
    }

    /// <summary>No more than m_maxDigPoints at once; a second game in the same run digs again and its inventory starts
    /// with the menu's own fillers only.</summary>
    [Fact]
    public void TheDigPointCapHoldsAndASecondGameStartsAfresh()
    {
        StartGame();
        // Set before the story starts, so the cap holds from the first dig point.
        Game.Instance.m_maxDigPoints = 2;
        StartStoryGame();
        // Forty seconds gives room for more than two dig points; exactly two shows the cap.
        Run("wait 40");
        Assert.Equal(2, DigPoints().Length);

        // Quits to the title screen within the same run.
        Run("click MenuButton", "wait 1", "click PauseMenuQuitButton", "wait 1", "click PauseMenuQuitYesButton", "wait 3");
        StartStoryGame("Home2");
        Run("wait 8");
        // The new game gives one dig point after eight seconds, as a first game does.
        Assert.Single(DigPoints());
        Inventory inventory = UIManager.Instance.m_inventory;
        // Counts only children named "Filler". Twice m_numFiller means nothing is left over from
        // the first game's inventory.
        Assert.Equal(inventory.m_numFiller * 2, inventory.m_scrollRect.content.Cast<Transform>().Count(child => child.name == "Filler"));
    }
}
