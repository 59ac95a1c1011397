/*
 * Drives the game through Run command scripts (click, type, wait, look, tap, back, rotate, screen)
 * and checks the tools against the live UIManager, Game and TangoAccessor singletons. Most tests
 * begin with StartSandbox, so they start from a running sandbox world. The text screen dump that
 * Run returns is matched for buttons, labels and overlay states. Steps within a test depend on
 * their order, and the waits let overlays and scene changes finish before the next click or
 * assertion.
 */
using System.IO;
using I2.Loc;
using UnityEngine;
using Xunit;

/// <summary>Issue 18: sandbox, pause menu and quit, back button, screenshot, recording, orientation, debug tools.</summary>
public class ToolsTest : HostTest
{
    /// <summary>
    /// A host option of AutoStart = 1 starts straight into a game, which the sandbox test confirms
    /// through IsSandboxMode; the one-second wait lets it settle before the first command.
    /// </summary>
    void StartSandbox()
    {
        HostOptions options = new HostOptions();
        options.AutoStart = 1;
        StartGame(options);
        Run("wait 1");
    }

    [Fact]
    public void SandboxShowsEveryObjectAndTheToggleSwitchesTheUI()
    {
        StartSandbox();
        Assert.True(Game.Instance.IsSandboxMode);
        Assert.True(UIManager.Instance.m_sandboxObjectMenu.gameObject.activeInHierarchy);
        // The entry data is compared as a list, so the order and the count must match
        // Prefabs.s_worldEntries as well as the contents.
        Assert.Equal(Prefabs.s_worldEntries, UIManager.Instance.m_sandboxObjectMenu.Entries.ConvertAll(delegate (ObjectMenuEntry e) { return e.Data; }));

        // Each click flips the mode: the first swaps the sandbox menu for the inventory and shows
        // "Enabled: False", and the second restores the menu and "Enabled: True".
        Run("click SandboxModeButton", "wait 1");
        Assert.False(UIManager.Instance.m_sandboxObjectMenu.gameObject.activeInHierarchy);
        Assert.True(UIManager.Instance.m_inventory.gameObject.activeInHierarchy);
        Assert.Equal("Enabled: False", Object.FindObjectOfType<ToggleSandBoxModeButton>().m_sandBoxStatusText.text);
        Run("click SandboxModeButton", "wait 1");
        Assert.True(UIManager.Instance.m_sandboxObjectMenu.gameObject.activeInHierarchy);
        Assert.Equal("Enabled: True", Object.FindObjectOfType<ToggleSandBoxModeButton>().m_sandBoxStatusText.text);
    }

    [Fact]
    public void QuitFromThePauseMenuAutosavesAndShowsTheTitle()
    {
        StartSandbox();
        Run("click MenuButton", "wait 2");
        Assert.True(UIManager.Instance.m_pauseMenuOverlay.IsShown);
        // Choosing No must dismiss the confirmation, so the Yes button is gone from the dump
        // before Quit is tried again.
        Run("click PauseMenuQuitButton", "wait 1", "click PauseMenuQuitNoButton", "wait 1");
        Assert.DoesNotContain("PauseMenuQuitYesButton", Run("screen"));
        Run("click PauseMenuQuitButton", "wait 1", "click PauseMenuQuitYesButton", "wait 4");
        Assert.False(Game.Instance.GameStarted);
        Assert.IsType<BaseTitleOverlay>(UIManager.Instance.CurrentOverlay);
        // The quit back to the title must leave the sandbox autosave key behind.
        Assert.True(SaveLoadUtility.KeyExists(TangoWoorldSaveManager.kAutoSaveSandboxName));
    }

    [Fact]
    public void TheBackButtonClosesAnOverlayOrOpensThePauseMenu()
    {
        StartSandbox();
        Run("click MenuButton", "wait 2", "click CollectionButton", "wait 2");
        Assert.True(UIManager.Instance.m_collectionOverlay.IsShown);
        // While the collection overlay is open, the pause menu can't open, so the first back
        // closes only the overlay; the second back, with nothing open, opens the pause menu.
        Assert.False(UIManager.Instance.CanOpenPauseMenu());
        Run("back", "wait 2");
        Assert.False(UIManager.Instance.m_collectionOverlay.IsShown);
        Assert.False(UIManager.Instance.m_pauseMenuOverlay.IsShown);
        Assert.True(UIManager.Instance.CanOpenPauseMenu());
        Run("back", "wait 2");
        Assert.True(UIManager.Instance.m_pauseMenuOverlay.IsShown);
    }

    [Fact]
    public void TheCameraButtonWritesAScreenshot()
    {
        StartSandbox();
        Run("click ScreenshotCameraButton", "wait 1");
        // Assert.Single demands exactly one matching png in the data directory, so any screenshot
        // left there beforehand fails the test.
        Assert.Single(Directory.GetFiles(m_dataDir, "TangoWoorld-*.png"));
        Assert.True(UIManager.Instance.m_hudGroup.IsShown);
        // The "Another photo" button stays shown, away from the centre where the player taps the world.
        Assert.DoesNotContain("screen shot taken", Run("wait 1", "tap 960 540", "wait 1"));
    }

    [Fact]
    public void RecordingIsNotOffered()
    {
        StartSandbox();
        // With default host options, the record button is inactive in the hierarchy.
        Assert.False(UIManager.Instance.m_gameplayRecorder.m_recordButton.gameObject.activeInHierarchy);
    }

    [Fact]
    public void InTheEditorTheRecordingCountsDownAndEveryplayClosesAgain()
    {
        // The recorder shows once the title has been seen.
        StartGame(true);
        // The second start adds Editor = true, which RecordingIsNotOffered leaves out; this is the
        // case in which the recorder is used.
        HostOptions options = new HostOptions();
        options.AutoStart = 1;
        options.Editor = true;
        StartGame(options);
        // The first tap shows the tip, the second starts the countdown, the third stops it and offers Everyplay.
        Run("wait 1", "click RecordButton", "wait 0.5", "click RecordButton", "wait 0.5", "click RecordButton", "wait 1");
        // Everyplay is opened and closed again, after which the blackout overlay must be hidden.
        Run("click EveryplayButton", "wait 1", "click EveryplayButton", "wait 1");
        Assert.False(UIManager.Instance.m_blackoutOverlay.IsShown);
        // A second record cycle must log no error, and the pause menu must still open afterwards.
        Assert.DoesNotContain("Error", Run("click RecordButton", "wait 0.5", "click RecordButton", "wait 2"));
        Run("click MenuButton", "wait 2");
        Assert.True(UIManager.Instance.m_pauseMenuOverlay.IsShown);
    }

    [Fact]
    public void TappingTheSelectedActorLabelDeselects()
    {
        StartSandbox();
        // The first click on Person places one from the menu, and the click on Person(Clone)
        // selects the placed actor.
        Run("look 0 1.5 0 80 0", "wait 1", "click Person", "wait 3", "click Person(Clone)", "wait 1");
        BaseActor person = Object.FindObjectOfType<BaseActor>();
        Assert.Same(person, Game.Instance.PlayerInputManager.SelectedActor);
        Vector3 at = person.transform.position;
        Run("click SelectedActorLabel", "wait 1");
        Assert.Null(Game.Instance.PlayerInputManager.SelectedActor);
        // Deselecting must not send him anywhere: he may drift at most 0.05 from where he stood
        // before the label tap.
        Assert.InRange(Vector3.Distance(at, person.transform.position), 0f, 0.05f);
    }

    [Fact]
    public void RotatingThePhoneSwapsTheUIAndTheHands()
    {
        StartSandbox();
        // In portrait, both the UI and the first magic hand leave landscape mode, the grab button
        // sits at (640,1780), and collection entries are not on screen.
        Run("rotate portrait", "wait 1");
        Assert.False(UIManager.Instance.m_isLandscapeMode);
        Assert.False(UIManager.Instance.m_cameraSpaceOrientationSwapper.m_magicHands[0].m_isLandscapeMode);
        string screen = Run("screen");
        Assert.Contains("RightGrabButton \"Grab\" (640,1780)", screen);
        Assert.DoesNotContain("CollectionEntry", screen);
        Run("rotate landscape", "wait 1");
        Assert.True(UIManager.Instance.m_isLandscapeMode);
    }

    [Fact]
    public void DebugToolsChangeWhatTheyName()
    {
        StartSandbox();
        // The first click sets the depth rate to MINIMUM, and two seconds later dynamic meshes
        // exist; the second click plus ClearDynamicMeshButton must leave none.
        Run("click DepthCameraButton", "wait 1");
        Assert.Equal(Tango.TangoEnums.TangoDepthCameraRate.MINIMUM, TangoAccessor.Instance.m_depthCameraRate);
        Run("wait 2");
        Assert.True(TangoAccessor.Instance.TangoDynamicMesh.Meshes.Count > 0);
        Run("click DepthCameraButton", "click ClearDynamicMeshButton", "wait 1");
        Assert.Empty(TangoAccessor.Instance.TangoDynamicMesh.Meshes);
        Run("type LanguageDropdown English");
        Assert.Equal("English", LocalizationManager.CurrentLanguage);
        Run("type MeshOptions GameplayMesh");
        Assert.Contains("mesh material GameplayMesh", Run("screen"));
    }

    [Fact]
    public void PickingGermanTranslatesTheSaveCardsAndTheIntroFollowsTheLanguage()
    {
        StartSandbox();
        // German is picked before quitting, so the sandbox autosave card on the load screen shows
        // its German title.
        Run("type LanguageDropdown German", "click MenuButton", "wait 2", "click PauseMenuQuitButton", "wait 1", "click PauseMenuQuitYesButton", "wait 4");
        Assert.Contains("\"Sandkastenmodus - AUTOSPEICHERUNG\"", Run("click LoadGameButton", "wait 2", "screen"));
        Run("back", "wait 2", "click NewGameButton", "wait 2", "type WorldNameField Home", "click StartButton", "wait 22");
        Assert.Contains("IntroTapIndicator \"Tap to continue\" \"Tippen zum Fortfahren\" (", Run("screen"));
        // While it is shown, the intro hears I2's localize event.
        LocalizationManager.CurrentLanguage = "English";
        // Switching the language while the indicator is shown drops the second, translated string
        // from the dump.
        Assert.Contains("IntroTapIndicator \"Tap to continue\" (", Run("screen"));
    }
}
