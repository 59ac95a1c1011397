/*
 * These are end-to-end tests of saving, autosaving, loading and deleting worlds, run against a
 * hosted game through scripted commands passed to Run: clicks, taps, waits, camera looks and
 * screen dumps. Helpers restart the host over the same data directory, build a story world and tap
 * UI elements at their positions. The Save helper writes save files directly through
 * SaveLoadUtility, so load-list tests need no play. Each test checks results in the game
 * singletons and the stored keys. Save keys are written before LoadGameButton is clicked, and a
 * wait follows before cards are read or tapped.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Issue 13: save, quit with autosave, restart, load cards, localize, delete; pause autosaves, resume reloads.</summary>
public class SaveLoadTest : HostTest
{
    /// <summary>
    /// Restarts the host over the current m_dataDir, so keys saved before the restart are read
    /// back. The returned start log replaces m_startLog. Both flags default to false, which gives a
    /// plain story start.
    /// </summary>
    void Restart(bool editor = false, bool sandbox = false)
    {
        HostOptions options = new HostOptions();
        options.DataDir = m_dataDir;
        options.Editor = editor;
        options.Sandbox = sandbox;
        m_startLog = GameHost.Start(options);
    }

    /// <summary>A new story world: name, room scan, intro; the game starts with a first house and a person to place.</summary>
    void NewWorld(string name)
    {
        StartGame();
        // The script names the world, starts it, and taps the screen centre to advance. It turns
        // the camera to pitch 60 and back (look takes x y z, then pitch and yaw), which lets the
        // room scan see the floor. The long waits cover the intro before GameStarted is checked.
        Run("click NewGameButton", "wait 2", "type WorldNameField " + name, "click StartButton", "wait 24", "tap 960 540", "wait 2",
            "look 0 1.5 0 60 0", "wait 1", "look 0 1.5 0 0 0", "wait 10", "tap 960 540", "wait 4", "look 0 1.5 0 60 0", "frames 2");
        Assert.True(Game.Instance.GameStarted);
        // A person collected from a bubble reaches the inventory.
        GameplayEventManager.Dispatch(GameplayEventId.WorldObjectCollected, Prefabs.s_person.m_objectMenuEntryData);
        Run("wait 3");
    }

    void Tap(Transform t)
    {
        // Taps the transform's x and y, rounded to whole numbers by the "0" format. The
        // half-second wait lets the tap take effect before the next command.
        Run(string.Format("tap {0:0} {1:0}", t.position.x, t.position.y), "wait 0.5");
    }

    void TapInventoryEntry(string name)
    {
        // Every entry with that display name is tapped, not just the first. With no match nothing
        // happens, and a later assertion fails instead.
        foreach (InventoryEntry entry in UIManager.Instance.m_inventory.InventoryEntries.Values)
        {
            if (entry.Data.m_displayName == name)
            {
                Tap(entry.transform);
            }
        }
    }

    /// <summary>Taps the named button of the (auto-save or named) save card in the load list, of that world if named.</summary>
    void TapCardButton(bool autoSave, string button, string worldName = null)
    {
        foreach (GameSaveCard card in Object.FindObjectsOfType<GameSaveCard>())
        {
            foreach (BaseButton b in card.GetComponentsInChildren<BaseButton>())
            {
                // A button is tapped only under a card whose auto-save flag matches and, if
                // worldName is given, whose world name matches. With worldName null, every card of
                // that kind matches, so two such cards each get a tap.
                if (card.Save.m_isAutoSave == autoSave && b.name == button && (worldName == null || card.Save.m_worldName == worldName))
                {
                    Tap(b.transform);
                }
            }
        }
    }

    /// <summary>
    /// Returns the amount of the first entry with that display name.
    /// </summary>
    int Amount(string name)
    {
        foreach (InventoryEntry entry in UIManager.Instance.m_inventory.InventoryEntries.Values)
        {
            if (entry.Data.m_displayName == name)
            {
                return entry.m_amount;
            }
        }
        // -1 means no such entry is listed. This differs from a listed entry at 0, which the load
        // test expects.
        return -1;
    }

    /// <summary>
    /// Returns the first object of type T in AllWorldObjects whose m_shouldBeSaved is true, or null
    /// if there is none.
    /// </summary>
    static T Find<T>() where T : BaseWorldObject
    {
        foreach (BaseWorldObject obj in BaseWorldObject.AllWorldObjects.Values)
        {
            // (the first house's occupant is the house's own and is not saved)
            if (obj is T && obj.m_shouldBeSaved)
            {
                return (T)obj;
            }
        }
        return null;
    }

    /// <summary>A save file of the given world, written as the save manager writes it, with its area description.</summary>
    static TangoWoorldSaveData Save(string key, string worldName, bool autoSave, params int[] prefabIds)
    {
        TangoWoorldSaveData save = new TangoWoorldSaveData();
        save.m_worldName = worldName;
        save.m_isAutoSave = autoSave;
        // SaveCurrent records an area description now, so each file refers to a UUID that loading,
        // localizing and deleting can look up.
        save.m_areaDescriptionUUID = Tango.AreaDescription.SaveCurrent().m_uuid;
        for (int i = 0; i < prefabIds.Length; i++)
        {
            TangoWoorldSaveData.WorldObjectSaveData data = new TangoWoorldSaveData.WorldObjectSaveData();
            data.m_data = new TangoWoorldSaveData.WorldObjectSaveData.RestorationData[] { new TangoWoorldSaveData.WorldObjectSaveData.RestorationData() };
            // Object ids count up from 1, and each object gets parent id -1.
            data.m_data[0].m_id = i + 1;
            data.m_data[0].m_prefabId = prefabIds[i];
            data.m_data[0].m_parentId = -1;
            // Every object stands at (0, 0, 1) at a fifth of full scale.
            data.m_data[0].m_pos = new TangoWoorldSaveData.Vector3Serial(new Vector3(0f, 0f, 1f));
            data.m_data[0].m_scale = new TangoWoorldSaveData.Vector3Serial(Vector3.one * 0.2f);
            save.m_worldObjectDatas.Add(data);
        }
        // The tracker is one past the last id. With two prefab ids, the objects get ids 1 and 2
        // and the tracker is 3.
        save.m_worldObjectIdTracker = prefabIds.Length + 1;
        // The file is written under the given key, which may differ from the world name, as the
        // auto-save keys do.
        SaveLoadUtility.SaveData(key, save);
        return save;
    }

    [Fact]
    public void ASavedWorldComesBackAfterARestart()
    {
        NewWorld("Home");
        Run("click FirstHouse", "wait 2", "look 0 1.5 0 60 30", "wait 1");
        TapInventoryEntry("Person");
        // The right hand takes the person and pins him onto the house.
        Run("wait 3", "click RightGrabButton", "wait 3", "look 0 1.5 0 60 0", "wait 1", "click RightGrabButton", "wait 3");
        FirstHouse house = Find<FirstHouse>();
        BasePerson person = Find<BasePerson>();
        Assert.Same(house.transform, person.transform.parent);
        // What other jobs bring about: a spin (context menu), a crashed engine's dialog and the grow ray, water from a cup.
        person.gameObject.AddComponent<Spin>();
        GameplayEventManager.Dispatch(GameplayEventId.UnlockGrowRay);
        Game.Instance.m_unlockIds.Add(GameplayEventId.UnlockSandyEngineCrashDialog);
        GameplayEventManager.Dispatch(GameplayEventId.WaterOn);
        Run("wait 2");
        GameplayEventManager.Dispatch(GameplayEventId.WaterOff);
        // The water is kept as its depth above the bottom. After loading it is compared to three
        // decimals and must be above zero.
        float water = WaterLevelManager.Instance.WaterLevel - WaterLevelManager.Instance.WaterBottom;
        Vector3 housePos = house.transform.position, personPos = person.transform.position;
        Quaternion houseRot = house.transform.rotation;
        int checkPoint = Game.Instance.ScenarioManager.CheckPointScenarioPrefabId;
        // A nonzero checkpoint makes the equality check after loading meaningful.
        Assert.NotEqual(0, checkPoint);

        Run("click MenuButton", "wait 2", "click SaveButton", "wait 2", "click SaveConfirmButton", "wait 2");
        Assert.True(SaveLoadUtility.KeyExists("Home"));
        // Quitting to the title also leaves an auto-save, which shows up as the second "Home" card
        // after the restart.
        Run("click MenuButton", "wait 2", "click PauseMenuQuitButton", "wait 1", "click PauseMenuQuitYesButton", "wait 5");
        Assert.IsType<BaseTitleOverlay>(UIManager.Instance.CurrentOverlay);

        Restart();
        // The screen dump lists each card as its quoted world name and mode, with " - AUTOSAVE"
        // added for auto-saves.
        string cards = Run("click LoadGameButton", "wait 2", "screen");
        Assert.Contains("\"Home\", \"Game Mode\"", cards);
        Assert.Contains("\"Home\", \"Game Mode - AUTOSAVE\"", cards);
        // Loading the named card first shows AreaDetectOverlay. The game only starts after the
        // following wait.
        TapCardButton(false, "LoadSaveButton");
        Assert.IsType<AreaDetectOverlay>(UIManager.Instance.CurrentOverlay);
        Run("wait 3");

        Assert.True(Game.Instance.GameStarted);
        Assert.Equal(Game.GameMode.Story, Game.Instance.m_currentGameMode);
        Assert.Equal(checkPoint, Game.Instance.ScenarioManager.CheckPointScenarioPrefabId);
        house = Find<FirstHouse>();
        person = Find<BasePerson>();
        Assert.True(Vector3.Distance(housePos, house.transform.position) < 0.001f);
        Assert.True(Quaternion.Angle(houseRot, house.transform.rotation) < 0.1f);
        Assert.Same(house.transform, person.transform.parent);
        Assert.True(Vector3.Distance(personPos, person.transform.position) < 0.001f);
        Assert.NotNull(person.GetComponent<Spin>());
        // Both counts are zero after loading, so the inventory amounts are restored with the world
        // rather than refilled.
        Assert.Equal(0, Amount("Person"));
        Assert.Equal(0, Amount("FirstHouse"));
        Assert.Contains(GameplayEventId.UnlockGrowRay, Game.Instance.m_unlockIds);
        Assert.Contains(GameplayEventId.UnlockSandyEngineCrashDialog, Game.Instance.m_unlockIds);
        Assert.Equal(water, WaterLevelManager.Instance.WaterLevel - WaterLevelManager.Instance.WaterBottom, 3);
        Assert.True(water > 0f);

        // The loaded world keeps its area description: its next (auto) save can localize again.
        Run("pause");
        TangoWoorldSaveData named, auto;
        // Pausing wrote the auto-save. Both files are read back to compare their area description
        // UUIDs.
        SaveLoadUtility.LoadData("Home", out named);
        SaveLoadUtility.LoadData(TangoWoorldSaveManager.kAutoSaveName, out auto);
        Assert.NotEmpty(named.m_areaDescriptionUUID);
        Assert.Equal(named.m_areaDescriptionUUID, auto.m_areaDescriptionUUID);
    }

    [Fact]
    public void PausingAutosavesAndResumingReloadsTheWorld()
    {
        NewWorld("Home");
        Run("click FirstHouse", "wait 2", "look 0 1.5 0 60 30", "wait 1");
        TapInventoryEntry("Person");
        Run("wait 3", "click RightGrabButton", "wait 3");
        Assert.Contains("RightHand holds Person", Run("screen"));

        // Pausing writes the auto-save key.
        Run("pause");
        Assert.True(SaveLoadUtility.KeyExists(TangoWoorldSaveManager.kAutoSaveName));
        // Resuming reloads the world through area detection, so GameStarted is false until the
        // wait that follows.
        Run("resume");
        Assert.IsType<AreaDetectOverlay>(UIManager.Instance.CurrentOverlay);
        Assert.False(Game.Instance.GameStarted);
        string screen = Run("wait 3", "screen");

        Assert.True(Game.Instance.GameStarted);
        Assert.Contains("RightHand holds Person", screen);
        Assert.NotNull(Find<FirstHouse>());
    }

    [Fact]
    public void DeletingACardAsksFirstAndDeleteAllEmptiesTheList()
    {
        StartGame();
        TangoWoorldSaveData named = Save("Home", "Home", false);
        Save(TangoWoorldSaveManager.kAutoSaveName, "Home", true);
        Run("click LoadGameButton", "wait 2");
        Assert.Equal(2, Object.FindObjectsOfType<GameSaveCard>().Length);

        // The first press only asks. Answering No closes the prompt without deleting, so the Yes
        // button no longer appears on screen.
        TapCardButton(true, "DeleteSaveButton");
        TapCardButton(true, "DeleteSaveNoButton");
        Assert.DoesNotContain("DeleteSaveYesButton", Run("screen"));
        TapCardButton(true, "DeleteSaveButton");
        TapCardButton(true, "DeleteSaveYesButton");

        // Only the auto-save is gone: the named save and its area description stay.
        Assert.False(SaveLoadUtility.KeyExists(TangoWoorldSaveManager.kAutoSaveName));
        Assert.True(SaveLoadUtility.KeyExists("Home"));
        // The named save still refers to its area description, so deleting the auto-save keeps it.
        Assert.NotNull(Tango.AreaDescription.ForUUID(named.m_areaDescriptionUUID));
        string list = Run("back", "wait 2", "click LoadGameButton", "wait 2", "screen");
        Assert.Contains("\"Home\", \"Game Mode\"", list);
        Assert.DoesNotContain("AUTOSAVE", list);

        Assert.Contains("No saved woorlds", Run("click DeleteAllSavesButton", "wait 0.5", "screen"));
        // GetAllKeys gives null, not an empty collection, once no save is left.
        Assert.Null(SaveLoadUtility.GetAllKeys());
        Assert.Empty(Tango.AreaDescription.GetList());
    }

    [Fact]
    public void DeletingOneSaveOfARoomLeavesTheOthersLoadable()
    {
        StartGame();
        TangoWoorldSaveData garden = Save("Garden", "Garden", false);
        TangoWoorldSaveData yard = new TangoWoorldSaveData();
        yard.m_worldName = "Yard";
        // Yard shares Garden's area description. Deleting Garden must keep the description for
        // Yard, which then still loads without errors.
        yard.m_areaDescriptionUUID = garden.m_areaDescriptionUUID;
        SaveLoadUtility.SaveData("Yard", yard);
        Run("click LoadGameButton", "wait 2");
        TapCardButton(false, "DeleteSaveButton", "Garden");
        TapCardButton(false, "DeleteSaveYesButton", "Garden");
        Assert.False(SaveLoadUtility.KeyExists("Garden"));
        Assert.NotNull(Tango.AreaDescription.ForUUID(yard.m_areaDescriptionUUID));

        TapCardButton(false, "LoadSaveButton", "Yard");
        Assert.DoesNotContain("Error", Run("wait 3"));
        Assert.True(Game.Instance.GameStarted);
    }

    [Fact]
    public void TheBackButtonStepsBackFromLocalizingToTheTitle()
    {
        StartGame();
        Save("Home", "Home", false);
        // A 30-second localize delay keeps the load in area detection long enough for the back
        // presses to be tested.
        Tango.TangoApplication.HostSetLocalizeDelay(30f);
        Run("click LoadGameButton", "wait 2", "click LoadSaveButton", "wait 2");
        Assert.IsType<AreaDetectOverlay>(UIManager.Instance.CurrentOverlay);
        // Each back press steps one overlay back: first to area-description loading, then to the
        // title, and the game never starts.
        Run("back", "wait 2");
        Assert.IsType<AreaDescriptionLoadingOverlay>(UIManager.Instance.CurrentOverlay);
        Run("back", "wait 2");
        Assert.IsType<BaseTitleOverlay>(UIManager.Instance.CurrentOverlay);
        Assert.False(Game.Instance.GameStarted);
    }

    [Fact]
    public void AnObjectWhosePrefabIsGoneIsLeftOut()
    {
        StartGame();
        // Of the two objects written, only the second has its id taken from a known prefab. The
        // first must be skipped without errors while the house still loads.
        Save("Home", "Home", false, 12345, Prefabs.s_firstHouse.m_objectMenuEntryData.m_prefabId);
        Run("click LoadGameButton", "wait 2", "click LoadSaveButton");
        string log = Run("wait 3");

        Assert.DoesNotContain("Error", log);
        Assert.True(Game.Instance.GameStarted);
        // A time scale of 1 shows the load finished without leaving the game paused.
        Assert.Equal(1f, Time.timeScale);
        Assert.NotNull(Find<FirstHouse>());
    }

    [Fact]
    public void AutosavesAreNamedByModeAndLoadInTheirMode()
    {
        // A fresh temporary data directory means no earlier saves exist for this test.
        m_dataDir = Path.Combine(Path.GetTempPath(), "tw-test-" + System.Guid.NewGuid().ToString("N"));
        // Editor and sandbox start the game straight in sandbox mode.
        Restart(true, true);
        Assert.Equal(Game.GameMode.Sandbox, Game.Instance.m_currentGameMode);
        Run("click MenuButton", "wait 2", "click PauseMenuQuitButton", "wait 1", "click PauseMenuQuitYesButton", "wait 5");
        // Quitting sandbox writes only the sandbox auto-save key, not the story one.
        Assert.True(SaveLoadUtility.KeyExists(TangoWoorldSaveManager.kAutoSaveSandboxName));
        Assert.False(SaveLoadUtility.KeyExists(TangoWoorldSaveManager.kAutoSaveName));

        // After a restart the last mode played is story: the sandbox save still loads as sandbox.
        Restart(true);
        Assert.Contains("\"Sandbox Mode - AUTOSAVE\"", Run("click LoadGameButton", "wait 2", "screen"));
        // The card loads in the mode stored with it, even though the host restarted without the
        // sandbox flag.
        Run("click LoadSaveButton", "wait 3");
        Assert.True(Game.Instance.GameStarted);
        Assert.Equal(Game.GameMode.Sandbox, Game.Instance.m_currentGameMode);
    }
}
