/*
 * Walks the host through the new-game flow with scripted input commands, then reads the singletons
 * (UI manager, game, save manager) to check each step. ToNewWorldOverlay takes every test from the
 * title to the world-name overlay, and ScanTheRoom plays the intro's room scan after a name has
 * been accepted. Together they form the shared opening that each fact extends with naming,
 * overwrite, restart and back-button cases. Run returns the host's output, and a "screen" command
 * gives text the assertions search.
 */
using UnityEngine;
using Xunit;

/// <summary>Issue 10: title, new world name, room scan with the first-time intro, then the story game with the HUD.</summary>
public class NewGameTest : HostTest
{
    void ToNewWorldOverlay()
    {
        // StartGame comes from the HostTest base. The two-second wait gives the overlay time to
        // appear before both checks, and the IsShown check catches an overlay that is current but
        // not yet visible.
        StartGame();
        Run("click NewGameButton", "wait 2");
        Assert.IsType<AreaDescriptionLearningOverlay>(UIManager.Instance.CurrentOverlay);
        Assert.True(UIManager.Instance.CurrentOverlay.IsShown);
    }

    /// <summary>The person talks, then waits for a tap; the player shows him the floor and a wall while the mesh grows.</summary>
    string ScanTheRoom()
    {
        // Each "look" command takes a position and then pitch and yaw. Pitch 60 faces the floor
        // and pitch 0 faces ahead, so both surfaces feed the mesh during the waits.
        Run("wait 22", "tap 960 540", "wait 2", "look 0 1.5 0 60 0", "wait 1", "look 0 1.5 0 0 0", "wait 10");
        // At least 25 mesh pieces is the bar this test sets for a grown room mesh before the scan
        // can be finished.
        Assert.True(TangoAccessor.Instance.TangoDynamicMesh.Meshes.Count >= 25);
        // The screen text is taken while the scan readout is still up and returned, so callers can
        // check its percentage.
        string scanned = Run("screen");
        // The scan ends facing the floor at pitch 60. The first fact's reticle-height check
        // depends on that final look.
        Run("tap 960 540", "wait 4", "look 0 1.5 0 60 0", "frames 2");
        return scanned;
    }

    [Fact]
    public void ANewStoryGameStartsWithTheHud()
    {
        ToNewWorldOverlay();
        Run("type WorldNameField Home", "click StartButton", "wait 2");
        Assert.IsType<FirstTimeIntroOverlay>(UIManager.Instance.CurrentOverlay);
        Assert.Equal("Home", TangoWoorldSaveManager.Instance.SaveData.m_worldName);
        // While the intro runs, the centre hand already holds the person.
        Assert.Contains("CenterHand holds Person", Run("screen"));

        Assert.Contains("scanning 100%", ScanTheRoom());

        Assert.True(Game.Instance.GameStarted);
        Assert.Equal(Game.GameMode.Story, Game.Instance.m_currentGameMode);
        Assert.Null(UIManager.Instance.CurrentOverlay);
        Assert.True(UIManager.Instance.m_hudGroup.IsShown);
        Assert.True(Game.Instance.m_worldBoundsGroup.activeSelf);
        TargetingIndicator reticle = Game.Instance.PlayerInputManager.m_targetingIndicator;
        Assert.False(reticle.TargetingIndicatorIsFloating);
        // The reticle rests on the floor within 5 cm, because ScanTheRoom's last look faced the
        // floor.
        Assert.InRange(reticle.transform.position.y, -0.05f, 0.05f);
        // A new story inventory starts with one FirstHouse.
        Assert.Contains("FirstHouse x1", Run("screen"));
        // The inventory keeps the menu's order: a collected person (first in it) goes before the first house.
        GameplayEventManager.Dispatch(GameplayEventId.WorldObjectCollected, Prefabs.s_person.m_objectMenuEntryData);
        // The wait gives the inventory time to add the dispatched entry before the sibling order
        // is read.
        Run("wait 3");
        System.Collections.Generic.Dictionary<int, InventoryEntry> entries = UIManager.Instance.m_inventory.InventoryEntries;
        // A lower sibling index means earlier in the scroll content. Entries are looked up by
        // prefab id.
        Assert.True(entries[Prefabs.s_person.m_objectMenuEntryData.m_prefabId].transform.GetSiblingIndex()
            < entries[Prefabs.s_firstHouse.m_objectMenuEntryData.m_prefabId].transform.GetSiblingIndex());

        // The scanned room is kept as the world's area description, so that its saves can localize.
        System.Threading.SpinWait.SpinUntil(() => !TangoWoorldSaveManager.Instance.IsSavingAreaDescription, 5000);
        Tango.AreaDescription area = TangoWoorldSaveManager.Instance.AreaDescription;
        Assert.Equal("Home", area.GetMetadata().m_name);
    }

    [Fact]
    public void ASecondNewWorldOfTheSessionScansAgain()
    {
        ToNewWorldOverlay();
        Run("type WorldNameField Home", "click StartButton", "wait 2");
        ScanTheRoom();
        // This quits to the title through the pause menu's confirm step, then starts a second
        // world named "Away" in the same session.
        Run("click MenuButton", "wait 2", "click PauseMenuQuitButton", "wait 1", "click PauseMenuQuitYesButton", "wait 5");
        Run("click NewGameButton", "wait 2", "type WorldNameField Away", "click StartButton", "wait 2");

        // The second world must reach a full scan again rather than reuse the first room.
        Assert.Contains("scanning 100%", ScanTheRoom());
        Assert.True(Game.Instance.GameStarted);
        // The inventory's blank fillers are made once, not again for each new game.
        Assert.Equal(2 * UIManager.Instance.m_inventory.m_numFiller + 2, UIManager.Instance.m_inventory.m_scrollRect.content.childCount);
    }

    [Fact]
    public void AnEmptyNameIsRefused()
    {
        ToNewWorldOverlay();
        // The message is absent before the first attempt, so the later check proves the empty
        // Start click produced it.
        Assert.DoesNotContain("Please enter a valid name", Run("screen"));
        Run("click StartButton", "wait 1");
        Assert.Contains("Please enter a valid name", Run("screen"));
        // The refused name keeps the player on the naming overlay.
        Assert.IsType<AreaDescriptionLearningOverlay>(UIManager.Instance.CurrentOverlay);
    }

    [Fact]
    public void AnExistingNameAsksToOverwrite()
    {
        ToNewWorldOverlay();
        TangoWoorldSaveData old = new TangoWoorldSaveData();
        old.m_worldName = "Home";
        // A save named "Home" is written before typing, so the typed name collides with it.
        SaveLoadUtility.SaveData("Home", old);
        Run("type WorldNameField Home", "click StartButton", "wait 1");
        Assert.Contains("OverwriteYesButton", Run("screen"));
        Run("click OverwriteNoButton", "wait 1");
        // "No" closes the prompt and leaves the overlay ready for a second attempt.
        Assert.DoesNotContain("OverwriteYesButton", Run("screen"));
        Run("click StartButton", "wait 1", "click OverwriteYesButton", "wait 2");
        Assert.IsType<FirstTimeIntroOverlay>(UIManager.Instance.CurrentOverlay);
    }

    [Fact]
    public void TheBackButtonLeadsBackToTheTitle()
    {
        ToNewWorldOverlay();
        // From the naming overlay, back returns to the title. At the title, a second back asks the
        // host to quit.
        Run("back", "wait 2");
        Assert.IsType<BaseTitleOverlay>(UIManager.Instance.CurrentOverlay);
        Assert.True(UIManager.Instance.CurrentOverlay.IsShown);
        Run("back");
        Assert.True(Application.HostQuitRequested);
    }

    [Fact]
    public void TheBackButtonOnTheIntroQuitsTheApp()
    {
        ToNewWorldOverlay();
        // On the intro, back requests a quit directly rather than stepping back to the naming
        // overlay.
        Run("type WorldNameField Home", "click StartButton", "wait 2", "back");
        Assert.True(Application.HostQuitRequested);
    }
}
