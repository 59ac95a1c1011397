/*
 * Builds the UI scene in code: a screen-sized canvas carrying UIManager, the camera-space rig with
 * three magic hands, the HUD with its object menus, hand buttons, shooter controls, recorder and
 * debug panel, the title and world-selection overlay chain, the pause menus, the remaining
 * overlays and two world-space text bubbles. Build creates UIManager first and keeps it and the
 * canvas in static fields. It then calls the Build helpers in a fixed order: the hands come before
 * the HUD, whose buttons and menus read the hand fields, and the HUD comes before the other
 * overlays, whose damage tinter looks up the HUD's health bar. Wiring is done by assigning
 * component fields or by passing callbacks to Make.Button.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scene "MainUI" as the Unity scene held it: the screen canvas with UIManager and every overlay, menu and button it
/// uses (buttons wired as the inspector had them), the camera-space rig with the three magic hands, the text and hint
/// bubbles. UI positions are pixels from the canvas centre; the canvas sits at the screen centre.
/// </summary>
public static class MainUIScene
{
    /// <summary>Debug toggles of the scene's UIManager (the Unity editor's inspector): start in shooter / sandbox mode.</summary>
    public static bool s_startInShooterMode;
    public static bool s_startInSandboxMode;

    /// <summary>
    /// The UIManager and its transform, set at the top of Build and read by the Build helpers;
    /// calling a helper before Build leaves them null.
    /// </summary>
    static UIManager s_ui;
    static Transform s_canvas;

    public static void Build()
    {
        Make.New<UIRoot>("UIRoot", null);
        Make.New<EventSystem>("EventSystem", null);

        // The canvas sits at half the screen width and height and is sized to the screen. On a
        // 1920×1080 screen its half extents are 960 and 540, so a child at 860, 440 sits 100
        // pixels in from the right and top edges.
        s_ui = Make.UI<UIManager>("Canvas", null, Screen.width * 0.5f, Screen.height * 0.5f, Screen.width, Screen.height);
        s_canvas = s_ui.transform;
        s_canvas.gameObject.AddComponent<GraphicRaycaster>();
        // The flags are copied once here; setting them after Build does not reach this UIManager.
        s_ui.m_startInShooterMode = s_startInShooterMode;
        s_ui.m_startInSandBoxMode = s_startInSandboxMode;

        // Hands first: BuildHUD, Menu and BuildIntro read s_rightHand, s_leftHand and
        // s_centerHand, which stay null until this runs.
        BuildHands();
        s_ui.m_backgroundOverlay = Make.Overlay<BaseUIOverlay>("BackgroundOverlay", s_canvas);
        s_ui.m_backgroundOverlay.m_showTransitionDirection = BaseUIOverlay.TransitionDirection.Center;
        // BuildOtherOverlays looks up the health bar under s_ui.m_hudGroup, so the HUD has to
        // exist before it runs.
        BuildHUD();
        BuildTitle();
        BuildPauseMenus();
        BuildOtherOverlays();
        BuildBubbles();
    }

    /// <summary>
    /// An empty marker transform at a rig-local position; the hands keep these in their pose
    /// fields.
    /// </summary>
    static Transform Pose(string name, Transform rig, float x, float y, float z)
    {
        return Make.New<Transform>(name, rig, new Vector3(x, y, z));
    }

    /// <summary>
    /// Makes a hand at its landscape off-screen spot in rig space: x metres to the side (right
    /// +0.15, left -0.15, centre 0), 0.45 m down and 0.3 m ahead. It also makes four pose markers
    /// as siblings under the rig rather than as children of the hand, so the markers do not move
    /// when the hand does. Landscape poses keep x, while portrait poses scale it by 0.6, so the
    /// right hand's portrait x is 0.09. Portrait poses also sit lower: hold at -0.15 instead of
    /// -0.1, off-screen at -0.5 instead of -0.45.
    /// </summary>
    static MagicHand Hand(string name, Transform rig, float x)
    {
        MagicHand hand = Make.New<MagicHand>(name, rig, new Vector3(x, -0.45f, 0.3f));
        hand.gameObject.layer = LayerMask.NameToLayer("MagicHand");
        // The target parent is a child of the hand, 5 cm up and 5 cm ahead, so it moves with the
        // hand.
        hand.m_targetParentPos = Make.New<Transform>(name + "TargetParent", hand.transform, new Vector3(0f, 0.05f, 0.05f));
        hand.m_landscapeHoldPose = Pose(name + "HoldPose", rig, x, -0.1f, 0.3f);
        hand.m_landscapeOffScreenPose = Pose(name + "OffScreenPose", rig, x, -0.45f, 0.3f);
        hand.m_portraitHoldPose = Pose(name + "PortraitHoldPose", rig, x * 0.6f, -0.15f, 0.3f);
        hand.m_portraitOffScreenPose = Pose(name + "PortraitOffScreenPose", rig, x * 0.6f, -0.5f, 0.3f);
        // Each hand carries two equipment renderers as children, the ray gun and the cannon model.
        hand.m_equipmentModel = Make.Renderer(name + "RayGun", hand.transform).gameObject;
        hand.m_shooterEquipmentModel = Make.Renderer(name + "Cannon", hand.transform).gameObject;
        return hand;
    }

    /// <summary>
    /// Filled by BuildHands. The right and left hands are tied to the grab, grow, shrink, cannon
    /// and shield controls; the centre hand is tied to the object menus and the intro.
    /// </summary>
    static MagicHand s_rightHand;
    static MagicHand s_leftHand;
    static MagicHand s_centerHand;

    static void BuildHands()
    {
        CameraSpaceOrientationSwapper rig = Make.New<CameraSpaceOrientationSwapper>("CameraSpaceRig", null);
        rig.m_engineDialogParent = Make.New<Transform>("EngineDialogParent", rig.transform);
        s_rightHand = Hand("RightHand", rig.transform, 0.15f);
        s_leftHand = Hand("LeftHand", rig.transform, -0.15f);
        s_centerHand = Hand("CenterHand", rig.transform, 0f);
        // The rig's array holds the hands in right, left, centre order, the same instances kept in
        // the static fields.
        rig.m_magicHands = new MagicHand[] { s_rightHand, s_leftHand, s_centerHand };
        s_ui.m_cameraSpaceOrientationSwapper = rig;
    }

    static void BuildHUD()
    {
        HUDOverlay hud = Make.Overlay<HUDOverlay>("HUD", s_canvas);
        hud.m_showTransitionDirection = BaseUIOverlay.TransitionDirection.Bottom;
        hud.m_hideTransitionDirection = BaseUIOverlay.TransitionDirection.Bottom;
        s_ui.m_hudGroup = hud;
        hud.m_mainGameHUD = Make.Group("MainGameHUD", hud.transform);
        hud.m_shooterHUD = Make.Group("ShooterHUD", hud.transform, 0f, 0f, 0f, 0f, false);
        Transform main = hud.m_mainGameHUD.transform;
        // Only the main HUD gets a UIOrientationSwapper here; the shooter HUD group gets none.
        hud.m_mainGameHUD.AddComponent<UIOrientationSwapper>();

        // The object menu: the story inventory and the sandbox menu, with the two mode tabs.
        s_ui.m_objectMenuGroup = Make.UI<BaseUIOverlay>("ObjectMenuGroup", main, 0f, 0f, Screen.width, Screen.height);
        Transform menus = s_ui.m_objectMenuGroup.transform;
        Inventory inventory = Menu<Inventory>("Inventory", menus);
        // The event is created here so that listeners can be added to it; AddListener on a null
        // event field would throw.
        inventory.m_onInventoryChange = new Inventory.InventoryEvent();
        inventory.m_datas = new ObjectMenuData[] { Prefabs.s_storyInventoryData };
        // m_datas takes the story inventory data, while m_entrySortingOrder takes the all-objects
        // data, the same data the sandbox menu lists.
        inventory.m_entrySortingOrder = new ObjectMenuData[] { Prefabs.s_allObjectsData };
        inventory.m_objectMenuEntryPrefab = Prefabs.s_inventoryEntry.gameObject;
        // An empty array rather than null, so a loop over it finds no groups.
        inventory.m_nonPulsingGroups = new ScrollTab[0];
        inventory.m_dragIndicator = Make.Group("DragIndicator", inventory.transform, 0f, 100f, 100f, 100f, false);
        inventory.m_dragTranslationText = Make.Label("DragTranslation", inventory.m_dragIndicator.transform, 0f, 0f, "Ziehen");
        // This handler runs only when the language changes while the inventory is active in the
        // hierarchy.
        OnLocalize(inventory, inventory.OnLocalizationChanged);
        s_ui.m_inventory = inventory;

        ObjectMenu sandbox = Menu<ObjectMenu>("SandboxObjectMenu", menus);
        sandbox.m_datas = new ObjectMenuData[] { Prefabs.s_allObjectsData };
        sandbox.m_objectMenuEntryPrefab = Prefabs.s_objectMenuEntry.gameObject;
        // This Clear button is a child of the sandbox menu, so it is hidden along with it; the
        // debug panel makes its own RemoveAllObjectsButton.
        Make.Button<RemoveAllObjectsButton>("RemoveAllObjectsButton", sandbox.transform, 690f, 220f, "Clear");
        sandbox.gameObject.SetActive(false);
        s_ui.m_sandboxObjectMenu = sandbox;
        // Each mode's list holds one object, the inventory for exploration and the sandbox menu
        // for sandbox, matching the two tabs below.
        s_ui.m_explorationModeUIElements = new GameObject[] { inventory.gameObject };
        s_ui.m_sandboxModeUIElements = new GameObject[] { sandbox.gameObject };

        // The tab group sits near the lower left at -860, -360, and the two tabs are 100 pixels
        // apart inside it, at +50 and -50.
        GameObject tabs = Make.Group("ModeTabs", menus, -860f, -360f, 200f, 200f);
        s_ui.m_explorationModeTab = Make.Button<Tab>("StoryTab", tabs.transform, 0f, 50f, "Story");
        s_ui.m_sandboxModeTab = Make.Button<Tab>("SandboxTab", tabs.transform, 0f, -50f, "Sandbox");

        // The hands' buttons.
        s_ui.m_rightGrabButton = Make.Button<ObjectGrabButton>("RightGrabButton", main, 820f, -100f, "Grab");
        s_ui.m_rightGrabButton.m_magicHand = s_rightHand;
        // The left-side controls mirror the right-side ones: x -820 against 820.
        s_ui.m_leftGrabButton = Make.Button<ObjectGrabButton>("LeftGrabButton", main, -820f, -100f, "Grab");
        s_ui.m_leftGrabButton.m_magicHand = s_leftHand;
        // Throw and Pin act through the right grab button; Distance and Nearer act through the
        // left one.
        Make.Button<ThrowButton>("ThrowButton", main, 820f, 20f, "Throw").m_grabButton = s_ui.m_rightGrabButton;
        Make.Button<PinButton>("PinButton", main, 820f, 140f, "Pin").m_grabButton = s_ui.m_rightGrabButton;
        Make.Button<ObjectGrabDistanceButton>("GrabDistanceButton", main, -820f, 20f, "Distance").m_grabButton = s_ui.m_leftGrabButton;
        ObjectGrabDistanceButton nearer = Make.Button<ObjectGrabDistanceButton>("GrabNearerButton", main, -570f, 20f, "Nearer");
        nearer.m_grabButton = s_ui.m_leftGrabButton;
        // Both distance buttons drive the left grab button; this one sets mMoveSpeed to -0.1, and
        // the other keeps its component default.
        nearer.mMoveSpeed = -0.1f;
        Make.Button<DeleteButton>("DeleteButton", main, -820f, 140f, "Delete").m_deleteVFXPrefab = Prefabs.s_spawnVFX;
        // Grow goes on the right hand with 0.1 and Shrink on the left with -0.1; the two values
        // differ only in sign.
        Prefabs.SizeRay("GrowButton", main, 820f, 260f, "Grow", s_rightHand, 0.1f);
        Prefabs.SizeRay("ShrinkButton", main, -820f, 260f, "Shrink", s_leftHand, -0.1f);
        NoDisplay noDisplay = Make.UI<NoDisplay>("NoDisplay", main, 0f, 0f, 200f, 200f);
        noDisplay.m_image = noDisplay.gameObject.AddComponent<RawImage>();
        // The image ignores raycasts, so it does not catch taps.
        noDisplay.m_image.raycastTarget = false;
        Make.Label("NoDisplayLabel", noDisplay.transform, 0f, 0f, "Can't place it here");

        // Shooter mode: the cannon (right hand) and the shield (left hand).
        Transform shooter = hud.m_shooterHUD.transform;
        ShooterButton cannon = Make.Button<ShooterButton>("CannonButton", shooter, 820f, -300f, "Fire");
        cannon.m_magicHand = s_rightHand;
        // The muzzle's up points at the line of sight 2 m ahead, where the shots cross the screen centre.
        cannon.m_projectileSpawnPos = Make.New<Transform>("CannonMuzzle", s_rightHand.transform, new Vector3(0f, 0.05f, 0.1f));
        // Worked with the hand at its landscape hold pose: hand (0.15, -0.1, 0.3) plus the muzzle
        // offset (0, 0.05, 0.1) gives (0.15, -0.05, 0.4). From there the point 2 m ahead, (0, 0,
        // 2), lies at (-0.15, 0.05, 1.6), which is the vector turned to from Vector3.up.
        cannon.m_projectileSpawnPos.localRotation = Quaternion.FromToRotation(Vector3.up, new Vector3(-0.15f, 0.05f, 1.6f));
        cannon.m_projectilPrefabs = new GameObject[] { Prefabs.s_playerProjectile };
        // A plain Animator as a child of the right hand, with no controller assigned here.
        cannon.m_laserAnimator = Make.New<Animator>("CannonLaser", s_rightHand.transform);
        // Each hand's m_shooterEquipment points back at its shooter button, so the hand and the
        // button reference each other.
        s_rightHand.m_shooterEquipment = cannon;
        ShieldButton shield = Make.Button<ShieldButton>("ShieldButton", shooter, -820f, -300f, "Shield");
        shield.m_magicHand = s_leftHand;
        // The shield grows from a speck at the hand to cover the view; its collider (on the hand's layer) grows with it.
        shield.m_shieldModel = Make.Renderer("ShieldModel", s_leftHand.transform).gameObject;
        shield.m_shieldModel.transform.localPosition = new Vector3(0f, 0f, 0.1f);
        shield.m_shieldModel.transform.localScale = Vector3.one * 0.01f;
        BoxCollider shieldCollider = Make.New<BoxCollider>("ShieldCollider", shield.m_shieldModel.transform, new Vector3(0.15f, 0.1f, 0f));
        // The collider is a child of the model, so its world size follows the model's scale. At
        // the starting scale of 0.01, the 0.6 by 0.6 box spans 0.006 m; it reaches the full 0.6 m
        // only at scale 1.
        shieldCollider.size = new Vector3(0.6f, 0.6f, 0.02f);
        shieldCollider.gameObject.layer = LayerMask.NameToLayer("MagicHand");
        shield.m_shieldCollider = shieldCollider.gameObject;
        s_leftHand.m_shooterEquipment = shield;
        // The fill image is a sibling of the bar with the same rect, not its child; the bar keeps
        // only the fill's transform.
        Make.UI<HealthBar>("HealthBar", shooter, 0f, 480f, 600f, 40f).m_fill = Make.UI<Image>("HealthFill", shooter, 0f, 480f, 600f, 40f).transform;
        // The shooter HUD has its own menu button in the same corner as the main one, -860, 440,
        // because it is a separate group.
        Make.Button("ShooterMenuButton", shooter, -860f, 440f, "Menu", s_ui.TogglePauseMenu);

        s_ui.m_contextMenuGroup = Make.Overlay<BaseUIOverlay>("ContextMenuGroup", s_canvas);
        ContextMenu context = Make.UI<ContextMenu>("ContextMenu", s_ui.m_contextMenuGroup.transform, 0f, 0f, 300f, 300f);
        context.m_contextMenuEntryPrefab = Prefabs.s_contextMenuEntry.gameObject;
        context.m_ringDisplay = Make.UI<Image>("Ring", context.transform, 0f, 0f, 300f, 300f);
        context.m_ringDisplay2 = Make.UI<Image>("Ring2", context.transform, 0f, 0f, 300f, 300f);
        // Both ring images ignore raycasts, so taps are not caught by the rings.
        context.m_ringDisplay.raycastTarget = context.m_ringDisplay2.raycastTarget = false;
        context.m_inventory = inventory;
        // The default entries are the spin and delete prefabs, in that order.
        context.m_defaultMenuEntries = new GameObject[] { Prefabs.s_spinEntry.gameObject, Prefabs.s_deleteEntry.gameObject };
        s_ui.m_contextMenu = context;

        s_ui.m_menuButtonGroup = Make.Overlay<BaseUIOverlay>("MenuButtonGroup", s_canvas);
        s_ui.m_menuButtonGroup.m_showTransitionDirection = BaseUIOverlay.TransitionDirection.Top;
        s_ui.m_menuButtonGroup.m_hideTransitionDirection = BaseUIOverlay.TransitionDirection.Top;
        s_ui.m_menuButtonGroup.gameObject.AddComponent<UIOrientationSwapper>();
        MenuButton menu = Make.Button<MenuButton>("MenuButton", s_ui.m_menuButtonGroup.transform, -860f, 440f);
        // The event is created before a listener is added; AddListener on a null event would
        // throw.
        menu.m_onTapAction = new UnityEngine.Events.UnityEvent();
        menu.m_onTapAction.AddListener(s_ui.TogglePauseMenu);
        // The Image on the button object is the raycast target, while the face image on top of it
        // ignores raycasts.
        menu.m_raycastTarget = menu.GetComponent<Image>();
        menu.m_buttonImage = Make.UI<Image>("MenuButtonFace", menu.transform, 0f, 0f, 120f, 120f);
        menu.m_buttonImage.raycastTarget = false;
        menu.m_defaultFace = new Sprite();
        menu.m_talkFrames = new Sprite[] { new Sprite(), new Sprite() };
        menu.m_textGroup = Make.Group("MenuTextGroup", menu.transform, 300f, 0f, 400f, 120f);
        menu.m_text = Make.Label("MenuText", menu.m_textGroup.transform, 0f, 0f, "");
        OnLocalize(menu, menu.OnLocalizationChange);
        s_ui.m_menuButton = menu;

        // The recorder's button in the top right corner; its other controls and preview in the top row's free places. It
        // turns with the HUD.
        Transform recorderGroup = Make.Group("GameplayRecorderGroup", s_canvas, 0f, 0f, Screen.width, Screen.height).transform;
        recorderGroup.gameObject.AddComponent<UIOrientationSwapper>();
        // The recorder sits at 860, 440, and its children are offsets from it. The stop button at
        // -550 lands at 310, 440, the preview at -1100, -210 lands at -240, 230, and the buttons
        // at -1180 and -1450 land at -320 and -590.
        GameplayRecorder recorder = Make.UI<GameplayRecorder>("GameplayRecorder", recorderGroup, 860f, 440f, 200f, 120f);
        Transform r = recorder.transform;
        recorder.m_recordButton = Make.UI<Image>("RecordButton", r, 0f, 0f, 100f, 100f);
        recorder.m_recordTimeLabel = Make.Label("RecordTime", r, 0f, -70f, "");
        recorder.m_previewMask = Make.Group("PreviewMask", r, -1100f, -210f, 400f, 300f, false);
        recorder.m_previewImage = Make.UI<RawImage>("PreviewImage", recorder.m_previewMask.transform, 0f, 0f, 400f, 300f);
        recorder.m_stopButton = Make.Button("RecordStopButton", r, -550f, 0f, "Stop", recorder.ToggleRecording).gameObject;
        recorder.m_closeButton = Make.Button("RecordCloseButton", r, -1450f, 0f, "Close", recorder.ClosePreview).gameObject;
        recorder.m_showEveryplayButton = Make.Button("EveryplayButton", r, -1180f, 0f, "Everyplay", recorder.ShowEveryplay).gameObject;
        // The stop, close and share buttons start inactive; the record button is not deactivated.
        foreach (GameObject button in new GameObject[] { recorder.m_stopButton, recorder.m_closeButton, recorder.m_showEveryplayButton })
        {
            button.SetActive(false);
        }
        // Chained assignment: one sprite is shared by the ready and paused states, and one
        // single-sprite array by the countdown, recording and appending states.
        recorder.m_readyToRecordSprite = recorder.m_pausedSprite = new Sprite();
        recorder.m_countDownSprites = recorder.m_recordingSprites = recorder.m_appendingSprites = new Sprite[] { new Sprite() };
        recorder.m_countDownAudioEvents = new AudioEventData[] { Make.Sound("RecordCountDown") };
        recorder.m_recordStartAudioEvent = Make.Sound("RecordStart");
        // All six tips share one spot, 150 pixels below the recorder, so they overlap if more than
        // one is shown.
        recorder.m_recordTip = Make.Group("RecordTip", r, 0f, -150f, 200f, 60f, false);
        recorder.m_everyplayTip = Make.Group("EveryplayTip", r, 0f, -150f, 200f, 60f, false);
        recorder.m_resumeTip = Make.Group("ResumeTip", r, 0f, -150f, 200f, 60f, false);
        recorder.m_stopTip = Make.Group("StopTip", r, 0f, -150f, 200f, 60f, false);
        recorder.m_shareTip = Make.Group("ShareTip", r, 0f, -150f, 200f, 60f, false);
        recorder.m_closeTip = Make.Group("CloseTip", r, 0f, -150f, 200f, 60f, false);
        s_ui.m_gameplayRecorder = recorder;
        // Tapping the record image calls ToggleRecording, the same method as the stop button.
        UnityEventButton record = recorder.m_recordButton.gameObject.AddComponent<UnityEventButton>();
        record.m_onTapAction = new UnityEngine.Events.UnityEvent();
        record.m_onTapAction.AddListener(recorder.ToggleRecording);

        BuildDebugTools(main);
    }

    /// <summary>The debug panel of the HUD: screenshot, mode and clearing tools, depth camera, spin forever, language and
    /// mesh options, debug text, the selected actor.</summary>
    static void BuildDebugTools(Transform main)
    {
        // The panel spans the screen, and most tool buttons stand in a column at x 560, 100 pixels
        // apart, from 400 down to -100.
        Transform d = Make.Group("DebugPanel", main, 0f, 0f, Screen.width, Screen.height).transform;
        Make.Button<OnTapGameplayEvent>("ScreenshotCameraButton", d, 560f, 400f, "Photo").m_eventId = GameplayEventId.TakeScreenshot;
        // Unlike the other tools, this button and its preview are parented to the canvas rather
        // than the debug panel.
        ScreenshotButton shot = Make.Button<ScreenshotButton>("ScreenshotButton", s_canvas, 200f, -200f, "Another photo");
        shot.m_previewImage = Make.UI<RawImage>("ScreenshotPreview", shot.transform, 0f, 150f, 320f, 180f);
        shot.m_debugText = Make.Label("ScreenshotPath", shot.transform, 0f, -60f, "");
        ToggleSandBoxModeButton mode = Make.Button<ToggleSandBoxModeButton>("SandboxModeButton", d, 560f, 300f, "Sandbox mode");
        mode.m_sandBoxStatusText = Make.Label("SandboxModeStatus", mode.transform, 0f, -35f, "");
        Make.Button<RemoveAllObjectsButton>("RemoveAllObjectsButton", d, 560f, 200f, "Remove all");
        Make.Button<ClearDynamicMeshButton>("ClearDynamicMeshButton", d, 560f, 100f, "Clear mesh");
        ToggleDepthCameraButton depth = Make.Button<ToggleDepthCameraButton>("DepthCameraButton", d, 560f, 0f, "Depth camera");
        depth.m_statusText = Make.Label("DepthCameraStatus", depth.transform, 0f, -35f, "");
        Make.Button<SpinForeverButton>("SpinForeverButton", d, 560f, -100f, "Spin forever");
        DebugLanguageOptions language = Make.UI<DebugLanguageOptions>("LanguageOptions", d, 300f, 400f, 240f, 90f);
        language.m_dropdown = Make.UI<Dropdown>("LanguageDropdown", language.transform, 0f, 0f, 240f, 90f);
        language.m_dropdown.onValueChanged.AddListener(language.OnValueChange);
        DynamicMeshOptions mesh = Make.UI<DynamicMeshOptions>("MeshOptions", d, 300f, 300f, 240f, 90f);
        mesh.m_materials = new Material[] { new Material("RoomScanMesh"), new Material("GameplayMesh") };
        Dropdown meshDropdown = mesh.gameObject.AddComponent<Dropdown>();
        // Options are added in array order, so dropdown index i matches m_materials[i]: 0 for the
        // first material, 1 for the second.
        foreach (Material material in mesh.m_materials)
        {
            meshDropdown.options.Add(new Dropdown.OptionData(material.name));
        }
        meshDropdown.onValueChanged.AddListener(mesh.OnValueChanged);
        // The text label is made under the panel at the same spot as the display, as a sibling
        // rather than a child.
        Make.UI<DebugTextDisplay>("DebugTextDisplay", d, 0f, 300f, 600f, 60f).m_text = Make.Label("DebugText", d, 0f, 300f, "");
        Make.UI<Text>("SelectedActorLabel", d, 0f, 440f, 340f, 90f).gameObject.AddComponent<SelectedActor>();
    }

    /// <summary>A handler on I2's localize callback, as a Localize component of the scene calls it: on a language change
    /// while its object is active. The translation texts hold the other language's words (the stand-in localizes no text).</summary>
    static void OnLocalize(MonoBehaviour target, LocalizationManager.OnLocalizeCallback handler)
    {
        // Each call adds one more delegate to the static event, and nothing here removes it, so
        // calling it twice for the same target runs the handler twice per change.
        LocalizationManager.OnLocalizeEvent += delegate
        {
            // A change made while the object or a parent is inactive is not passed on, and this
            // delegate does not rerun the handler when the object later becomes active.
            if (target.gameObject.activeInHierarchy)
            {
                handler();
            }
        };
    }

    static T Menu<T>(string name, Transform parent) where T : ObjectMenu
    {
        // Shared layout of both object menus: a 1400 by 160 strip at y -440, a scroll view that
        // does not scroll vertically, and a one-row grid of 140-pixel cells as its content, so ten
        // cells span the strip (1400 / 140). On a 1080-high screen the strip's bottom edge is at
        // -520, 20 pixels above the screen's.
        T menu = Make.UI<T>(name, parent, 0f, -440f, 1400f, 160f);
        menu.m_scrollRect = Make.UI<ScrollRect>(name + "Scroll", menu.transform, 0f, 0f, 1400f, 160f);
        menu.m_scrollRect.vertical = false;
        menu.m_grid = Make.UI<GridLayoutGroup>(name + "Content", menu.m_scrollRect.transform, 0f, 0f, 1400f, 160f);
        menu.m_grid.cellSize = new Vector2(140f, 140f);
        menu.m_grid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
        menu.m_grid.constraintCount = 1;
        // The cast gives null if the grid's transform is not a RectTransform.
        menu.m_scrollRect.content = menu.m_grid.transform as RectTransform;
        menu.m_entryContainer = menu.m_grid.transform;
        // Both menus use the centre hand.
        menu.m_magicHand = s_centerHand;
        menu.m_isCentered = true;
        Prefabs.MenuTabs(menu);
        menu.m_questionSprite = new Sprite();
        return menu;
    }

    static void BuildTitle()
    {
        BaseTitleOverlay title = Make.Overlay<BaseTitleOverlay>("TitleOverlay", s_canvas);
        title.m_usesBackground = true;
        title.m_animator = title.gameObject.AddComponent<Animator>();
        BaseUIOverlay titleMenu = Make.UI<BaseUIOverlay>("TitleMenu", title.transform, 0f, 0f, Screen.width, Screen.height);
        title.m_titleMenuOverlay = titleMenu;
        title.m_subOverlays = new BaseUIOverlay[] { titleMenu };
        // The back button group starts inactive; the button inside it calls the title's
        // OnBackPressed.
        title.m_backButtonOverlay = Make.UI<BaseUIOverlay>("TitleBackButtonGroup", title.transform, 0f, 0f, Screen.width, Screen.height);
        Make.Button("TitleBackButton", title.m_backButtonOverlay.transform, -860f, 440f, "Back", title.OnBackPressed);
        title.m_backButtonOverlay.gameObject.SetActive(false);
        Make.Label("TitleLogo", titleMenu.transform, 0f, 300f, "Tango Woorld");
        s_ui.m_titleOverlay = title;

        BaseUIOverlay shooterTitle = Make.Overlay<BaseUIOverlay>("ShooterTitleOverlay", s_canvas);
        shooterTitle.m_usesBackground = true;
        Make.Label("ShooterTitleLogo", shooterTitle.transform, 0f, 300f, "Tango Woorld");
        s_ui.m_shooterTitleOverlay = shooterTitle;

        // New world: name it (empty refused, existing name asks to overwrite), then the first-time intro.
        AreaDescriptionLearningOverlay learning = Make.Overlay<AreaDescriptionLearningOverlay>("NewWorldOverlay", s_canvas);
        learning.m_usesBackground = true;
        // The overlays are chained through m_previousOverlay and m_nextOverlay: title to new world
        // to intro, with the room scan pointing back to new world, and title to load world to area
        // detect.
        learning.m_previousOverlay = title;
        learning.m_inputField = Make.Button<InputField>("WorldNameField", learning.transform, 0f, 100f);
        learning.m_inputFieldIsEmptyLabel = Make.Label("WorldNameEmptyLabel", learning.transform, 0f, 30f, "Please enter a valid name").gameObject;
        Make.Button("StartButton", learning.transform, 0f, -100f, "Start", learning.OnStartPressed);
        // The overwrite prompt: Yes calls StartGame, and No calls HideConfirmationPanel.
        learning.m_saveOverConfirmation = Make.Group("OverwritePrompt", learning.transform, 0f, -250f, 800f, 200f, false);
        Make.Label("OverwriteQuestion", learning.m_saveOverConfirmation.transform, 0f, 50f, "A woorld with this name exists. Overwrite it?");
        Make.Button("OverwriteYesButton", learning.m_saveOverConfirmation.transform, -150f, -50f, "Yes", learning.StartGame);
        Make.Button("OverwriteNoButton", learning.m_saveOverConfirmation.transform, 150f, -50f, "No", learning.HideConfirmationPanel);
        learning.m_roomScanOverlay = Make.Overlay<RoomScanOverlay>("RoomScanOverlay", s_canvas);
        learning.m_roomScanOverlay.m_previousOverlay = learning;
        // BuildIntro runs here, so the intro is reachable only as the new-world overlay's next
        // step.
        learning.m_nextOverlay = BuildIntro();

        // Load world: the save cards, then localizing against the save's area description.
        AreaDescriptionLoadingOverlay loading = Make.Overlay<AreaDescriptionLoadingOverlay>("LoadWorldOverlay", s_canvas);
        loading.m_usesBackground = true;
        loading.m_previousOverlay = title;
        loading.m_saveSelectionGroup = Make.Group("SaveSelection", loading.transform, 0f, 0f, 1400f, 800f);
        loading.m_scrollRect = Make.UI<ScrollRect>("SaveScroll", loading.m_saveSelectionGroup.transform, 0f, 0f, 1400f, 800f);
        // Scrolling is vertical only: one column of 1200 by 160 cards in an 800-high area, so five
        // cards fill the view (800 / 160).
        loading.m_scrollRect.horizontal = false;
        GridLayoutGroup cards = Make.UI<GridLayoutGroup>("SaveCards", loading.m_scrollRect.transform, 0f, 0f, 1400f, 800f);
        cards.cellSize = new Vector2(1200f, 160f);
        cards.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        cards.constraintCount = 1;
        loading.m_scrollRect.content = cards.transform as RectTransform;
        loading.m_NoSavesDisplay = Make.Label("NoSavesLabel", loading.transform, 0f, 0f, "No saved woorlds").gameObject;
        loading.m_gameSaveCardPrefab = Prefabs.s_gameSaveCard.gameObject;
        Make.Button("DeleteAllSavesButton", loading.transform, 700f, -440f, "Delete all", loading.DeleteAllSaves);
        s_ui.m_loadGameOverlay = loading;

        AreaDetectOverlay detect = Make.Overlay<AreaDetectOverlay>("AreaDetectOverlay", s_canvas);
        detect.m_usesBackground = true;
        detect.m_previousOverlay = loading;
        detect.m_debugText = Make.Label("AreaDetectText", detect.transform, 0f, 0f, "");
        loading.m_nextOverlay = detect;

        Transform menuPanel = titleMenu.transform;
        // The delegates capture the overlay locals, so each tap shows the instance made above.
        Make.Button("NewGameButton", menuPanel, 0f, 50f, "New Woorld", delegate { learning.ShowSelf(); });
        Make.Button("LoadGameButton", menuPanel, 0f, -100f, "Load Woorld", delegate { loading.ShowSelf(); });
        // The first overlay of the chain (a private serialized field, set as the inspector did).
        typeof(UIManager).GetField("m_currentOverlay", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(s_ui, title);
    }

    static FirstTimeIntroOverlay BuildIntro()
    {
        FirstTimeIntroOverlay intro = Make.Overlay<FirstTimeIntroOverlay>("FirstTimeIntroOverlay", s_canvas);
        intro.m_magicHand = s_centerHand;
        intro.m_personData = Prefabs.s_person.m_objectMenuEntryData;
        // Three dialog sets: the first has two lines, and the other two have one each.
        intro.m_introSet1 = Prefabs.Dialog("Hi! I'm a Woorld person.", "This is your room? It's huge!");
        intro.m_introSet2 = Prefabs.Dialog("Let's see what's around us. Show me the room!");
        intro.m_introSet3 = Prefabs.Dialog("What a place! Let's make it a Woorld.");
        // Three hints with directions up, (0, 0, -1) and right; only the third passes true for
        // optional.
        intro.m_directionHintDatas = new FirstTimeIntroOverlay.DirectionalHintData[]
        {
            Direction(Vector3.up, "Look at the floor!", "That's the floor.", false),
            Direction(new Vector3(0f, 0f, -1f), "Look at a wall!", "That's a wall.", false),
            Direction(Vector3.right, "Look at the wall on the left!", "Another wall.", true),
        };
        // The scan-more entry uses Vector3.zero as its direction and is kept outside the hint
        // array.
        intro.m_scanMoreData = Direction(Vector3.zero, "Look around some more!", "Keep going!", false);
        intro.m_tapIndicator = Make.Button("IntroTapIndicator", intro.transform, 0f, -400f, "Tap to continue");
        intro.m_tapTranslationText = Make.Label("IntroTapTranslation", intro.m_tapIndicator.transform, 0f, -60f, "Tippen zum Fortfahren");
        OnLocalize(intro, intro.OnLocalizationChanged);
        intro.m_skipButton = Make.Button("IntroSkipButton", intro.transform, 860f, 440f, "Skip", intro.SkipIntro).gameObject;
        return intro;
    }

    static FirstTimeIntroOverlay.DirectionalHintData Direction(Vector3 direction, string hint, string acknowledge, bool optional)
    {
        // Packs one directional hint: the wanted direction, two one-line dialog entries and the
        // optional flag.
        FirstTimeIntroOverlay.DirectionalHintData data = new FirstTimeIntroOverlay.DirectionalHintData();
        data.m_desiredDirection = direction;
        data.m_hintData = Prefabs.Line(hint);
        data.m_acknowledgeData = Prefabs.Line(acknowledge);
        data.m_isOptional = optional;
        return data;
    }

    static PauseMenuOverlay PauseMenu(string name, bool withSaveLoad)
    {
        // Builds a pause overlay that slides from the top. withSaveLoad adds Collection, Save,
        // Load and How to play between Resume at y 300 and Quit at -300. Resume, Quit and the quit
        // prompt carry the menu name as a prefix because both pause menus have them; the other
        // buttons are made only for the base menu.
        PauseMenuOverlay pause = Make.Overlay<PauseMenuOverlay>(name, s_canvas);
        pause.m_showTransitionDirection = BaseUIOverlay.TransitionDirection.Top;
        pause.m_hideTransitionDirection = BaseUIOverlay.TransitionDirection.Top;
        Transform p = pause.transform;
        Make.Button(name + "ResumeButton", p, 0f, 300f, "Resume", delegate { s_ui.HidePauseMenu(); });
        if (withSaveLoad)
        {
            Make.Button("CollectionButton", p, 0f, 180f, "Collection", s_ui.ToggleCollectionOverlay);
            // s_helpOverlay is read when the button is tapped, but s_saveScreen on the next line
            // is read now, so it must already be set.
            Make.Button("HelpButton", p, 0f, -180f, "How to play", delegate { s_helpOverlay.ShowSelf(); });
            Make.Button<SaveButton>("SaveButton", p, 0f, 60f, "Save").m_saveScreenOverlay = s_saveScreen;
            Make.Button<LoadButton>("LoadButton", p, 0f, -60f, "Load");
        }
        QuitButton quit = Make.Button<QuitButton>(name + "QuitButton", p, 0f, -300f, "Quit");
        // The quit prompt sits below Quit at -420; Yes calls ConfirmQuit, and No calls CancelQuit.
        quit.m_confirmationPrompt = Make.Group(name + "QuitPrompt", p, 0f, -420f, 800f, 200f, false);
        Make.Button(name + "QuitYesButton", quit.m_confirmationPrompt.transform, -150f, 0f, "Yes", quit.ConfirmQuit);
        Make.Button(name + "QuitNoButton", quit.m_confirmationPrompt.transform, 150f, 0f, "No", quit.CancelQuit);
        pause.m_quitButton = quit;
        return pause;
    }

    /// <summary>
    /// Set by BuildPauseMenus before the pause menus are made; PauseMenu reads both.
    /// </summary>
    static SaveScreenOverlay s_saveScreen;
    static GameplayEventOverlay s_helpOverlay;

    static void BuildPauseMenus()
    {
        // "How to play": a hint that goes once the player places something, or after its display time.
        s_helpOverlay = Make.Overlay<GameplayEventOverlay>("HelpOverlay", s_canvas);
        s_helpOverlay.m_shouldHideHUD = false;
        s_helpOverlay.m_eventId = GameplayEventId.WorldObjectPlaced;
        s_helpOverlay.m_displayTime = 10f;
        Make.Label("HelpText", s_helpOverlay.transform, 0f, 200f, "Drag things from your inventory into your room!");
        s_saveScreen = Make.Overlay<SaveScreenOverlay>("SaveScreenOverlay", s_canvas);
        s_saveScreen.m_inputField = Make.Button<InputField>("SaveNameField", s_saveScreen.transform, 0f, 100f);
        s_saveScreen.m_invalidNameLabel = Make.Label("SaveNameInvalidLabel", s_saveScreen.transform, 0f, 30f, "Please enter a valid name").gameObject;
        Make.Button("SaveConfirmButton", s_saveScreen.transform, -150f, -100f, "Save", s_saveScreen.OnSavePressed);
        Make.Button("SaveCancelButton", s_saveScreen.transform, 150f, -100f, "Cancel", s_saveScreen.OnCancelPressed);
        // Called after s_saveScreen and s_helpOverlay are set; the shooter menu gets only Resume
        // and Quit.
        s_ui.m_baseGamePauseMenuOverlay = PauseMenu("PauseMenu", true);
        s_ui.m_shooterPauseMenuOverlay = PauseMenu("ShooterPauseMenu", false);
    }

    static void BuildOtherOverlays()
    {
        // Awake (it gathers its groups) before it is first shown, as UIManager.UpdateAllObjectMenuEntries needs: in the
        // scene it is active, parked above the screen (in portrait too, where the screen is taller).
        CollectionOverlay collection = Make.Overlay<CollectionOverlay>("CollectionOverlay", s_canvas);
        // On a 1080-high screen the overlay sits at y 2160, 1620 pixels above the canvas's top
        // edge at 540.
        collection.transform.localPosition = new Vector3(0f, Screen.height * 2f, 0f);
        collection.gameObject.SetActive(true);
        collection.m_usesBackground = true;
        collection.m_grid = Make.UI<GridLayoutGroup>("CollectionGrid", collection.transform, 0f, 0f, 1600f, 900f);
        collection.m_grid.cellSize = new Vector2(140f, 140f);
        collection.m_grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        // Ten fixed columns of 140-pixel cells take 1400 of the grid's 1600 pixels.
        collection.m_grid.constraintCount = 10;
        CollectionGroup group = Make.UI<CollectionGroup>("CollectionGroup", collection.transform, 0f, 0f, 0f, 0f);
        group.m_entryPrefab = Prefabs.s_collectionEntry.gameObject;
        // The group has zero size; its m_content points at the grid's transform.
        group.m_content = collection.m_grid.transform;
        // The close button calls the same toggle as the base pause menu's Collection button.
        Make.Button("CollectionCloseButton", collection.transform, 860f, 440f, "Close", s_ui.ToggleCollectionOverlay);
        s_ui.m_collectionOverlay = collection;

        DialogOverlay dialog = Make.Overlay<DialogOverlay>("DialogOverlay", s_canvas);
        dialog.m_shouldHideHUD = false;
        dialog.m_dialogImages = new RawImage[4];
        dialog.m_translationTexts = new Text[4];
        // Four images 400 pixels apart: x = -600 + 400i gives -600, -200, 200 and 600, centred on
        // the canvas. Each has its translation label as a child 150 pixels below it.
        for (int i = 0; i < 4; i++)
        {
            dialog.m_dialogImages[i] = Make.UI<RawImage>("DialogImage" + i, dialog.transform, -600f + 400f * i, 200f, 350f, 250f);
            dialog.m_translationTexts[i] = Make.Label("DialogTranslation" + i, dialog.m_dialogImages[i].transform, 0f, -150f, "");
        }
        dialog.m_tapIndicator = Make.Button("DialogTapIndicator", dialog.transform, 0f, -300f, "Tap to continue", delegate { dialog.HideSelf(); });
        dialog.m_tapTranslationText = Make.Label("DialogTapTranslation", dialog.m_tapIndicator.transform, 0f, -60f, "Tippen zum Fortfahren");
        OnLocalize(dialog, dialog.OnLocalizationChanged);
        s_ui.m_dialogOverlay = dialog;

        s_ui.m_shooterLoseOverlay = Make.Overlay<BaseUIOverlay>("ShooterLoseOverlay", s_canvas);
        // Retry passes two callbacks, RestartShooterScenario and a HideOverlay call.
        Make.Button("ShooterRetryButton", s_ui.m_shooterLoseOverlay.transform, 0f, -200f, "Retry", s_ui.RestartShooterScenario, delegate { s_ui.HideOverlay(); });
        s_ui.m_shooterWinOverlay = Make.Overlay<BaseUIOverlay>("ShooterWinOverlay", s_canvas);
        Make.Button("ShooterWinTitleButton", s_ui.m_shooterWinOverlay.transform, 0f, -200f, "Title", delegate { s_ui.QuitToTitle(false); });

        DamageTinter tint = Make.UI<DamageTinter>("DamageTinter", s_canvas, 0f, 0f, Screen.width, Screen.height);
        tint.m_image = tint.gameObject.AddComponent<Image>();
        // The true argument includes inactive objects, so the bar under the shooter HUD is found
        // even if that group is inactive; this needs BuildHUD to have run.
        tint.m_healthBar = s_ui.m_hudGroup.GetComponentInChildren<HealthBar>(true);

        BlackoutOverlay blackout = Make.Overlay<BlackoutOverlay>("BlackoutOverlay", s_canvas);
        blackout.m_showTransitionDirection = BaseUIOverlay.TransitionDirection.Center;
        blackout.m_hideTransitionDirection = BaseUIOverlay.TransitionDirection.Center;
        blackout.gameObject.AddComponent<Image>();
        blackout.m_loadingImage = Make.UI<Image>("LoadingImage", blackout.transform, 0f, 0f, 100f, 100f).gameObject;
        s_ui.m_blackoutOverlay = blackout;

        s_ui.m_inputBlockerOverlay = Make.Overlay<BaseUIOverlay>("InputBlockerOverlay", s_canvas);
        // The input blocker carries only a full-size Image, which is a raycast target by default.
        s_ui.m_inputBlockerOverlay.gameObject.AddComponent<Image>();
    }

    static void BuildBubbles()
    {
        // Both bubbles are world objects at the scene root, outside the canvas, and both start
        // inactive.
        s_ui.m_textBubble = Make.New<TextBubble>("TextBubble", null);
        s_ui.m_textBubble.m_renderer = Make.Renderer("TextBubbleQuad", s_ui.m_textBubble.transform);
        // Only the text bubble gets a collider, 0.3 by 0.2 m and 2 cm thick, so only it can be hit
        // by physics raycasts.
        s_ui.m_textBubble.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.2f, 0.02f);
        s_ui.m_textBubble.gameObject.SetActive(false);
        s_ui.m_hintBubble = Make.New<TextBubble>("HintBubble", null);
        s_ui.m_hintBubble.m_renderer = Make.Renderer("HintBubbleQuad", s_ui.m_hintBubble.transform);
        s_ui.m_hintBubble.gameObject.SetActive(false);
    }
}
