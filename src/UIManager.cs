using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Acts a as a update hub for all screen overlays and handles UI transitions.
/// </summary>
public class UIManager : MonoBehaviour, ITangoLifecycle
{
	// Private Instance
	private static UIManager sInstance;

	/// <summary>
	/// Debug toggle for bypassing the title overlay and starting directly in shooter mode.
	/// </summary>
	[Tooltip("Debug toggle for bypassing the title overlay and starting directly in shooter mode")]
	public bool m_startInShooterMode;

	/// <summary>
	/// Debug toggle for bypassing the title overlay and starting directly in a sandbox game.
	/// </summary>
	[Tooltip("Debug toggle for bypassing the title overlay and starting directly in a sandbox game")]
	public bool m_startInSandBoxMode;

	/// <summary>
	/// Whether or not the sandbox mode UI is active.
	/// </summary>
	[Tooltip("Whether or not the sandbox mode UI is active")]
	public bool m_sandboxUIEnabled;

	/// <summary>
	/// Set of UI elements that are exclusively in sandbox mode.
	/// </summary>
	[Tooltip("Set of UI elements that are exclusively in sandbox mode")]
	public GameObject[] m_sandboxModeUIElements;

	/// <summary>
	/// Tab for the object menu to set as active when changing to sandbox mode.
	/// </summary>
	[Tooltip("Tab for the object menu to set as active when changing to sandbox mode")]
	public Tab m_sandboxModeTab;

	/// <summary>
	/// Set of UI elements that are exclusively in story mode.
	/// </summary>
	[Tooltip("Set of UI elements that are exclusively in story mode")]
	public GameObject[] m_explorationModeUIElements;

	/// <summary>
	/// Tab for the object menu to set as active when changing to story mode.
	/// </summary>
	[Tooltip("Tab for the object menu to set as active when changing to story mode")]
	public Tab m_explorationModeTab;

	/// <summary>
	/// Overlay that contains all of the HUD UI elements.
	/// </summary>
	[Tooltip("Overlay that contains all of the HUD UI elements")]
	public HUDOverlay m_hudGroup;

	/// <summary>
	/// Overlay that contains the player's object menu.
	/// </summary>
	[Tooltip("Overlay that contains the player's object menu")]
	public BaseUIOverlay m_objectMenuGroup;

	/// <summary>
	/// Overlay that contains the menu button.
	/// </summary>
	[Tooltip("Overlay that contains the menu person")]
	public BaseUIOverlay m_menuButtonGroup;

	/// <summary>
	/// Overlay that contains the world object context menu.
	/// </summary>
	[Tooltip("Overlay that contains the world object context menu")]
	public BaseUIOverlay m_contextMenuGroup;

	/// <summary>
	/// Overlay that appears once the player finishes the game - used mainly for preview builds.
	/// </summary>
	[Tooltip("Overlay that appears once the player finishes the game - used mainly for preview builds")]
	public BaseUIOverlay m_titleOverlay;

	/// <summary>
	/// Overlay that contains the title menu for shooter mode.
	/// </summary>
	[Tooltip("Overlay that contains the title menu for shooter mode")]
	public BaseUIOverlay m_shooterTitleOverlay;

	/// <summary>
	/// Overlay that is responsible for loading a save game.
	/// </summary>
	[Tooltip("Overlay that is responsible for loading a save game")]
	public AreaDescriptionLoadingOverlay m_loadGameOverlay;

	/// <summary>
	/// Overlay used to block player input.
	/// </summary>
	[Tooltip("Overlay used to block player input")]
	public BaseUIOverlay m_inputBlockerOverlay;

	/// <summary>
	/// Time in seconds to wait between hiding one overlay and showing the next.
	/// </summary>
	[Tooltip("Time in seconds to wait between hiding one overlay and showing the next")]
	public float m_timeBetweenOverlayTransitions = 0.1f;

	/// <summary>
	/// Overlay that acts as a generic background to hide the game view.
	/// </summary>
	[Tooltip("Overlay that acts as a generic background to hide the game view")]
	public BaseUIOverlay m_backgroundOverlay;

	/// <summary>
	/// Overlay that contains the in game menu.
	/// </summary>
	[Tooltip("Overlay that contains the in game menu")]
	public PauseMenuOverlay m_baseGamePauseMenuOverlay;

	/// <summary>
	/// Overlay that contains the in game menu for shooter mode.
	/// </summary>
	[Tooltip("Overlay that contains the in game menu for shooter mode")]
	public PauseMenuOverlay m_shooterPauseMenuOverlay;

	/// <summary>
	/// Overlay that contains the collection menu.
	/// </summary>
	[Tooltip("Overlay that contains the collection menu")]
	public CollectionOverlay m_collectionOverlay;

	/// <summary>
	/// Overlay used to display rocket engine dialogs.
	/// </summary>
	[Tooltip("Overlay used to display rocket engine dialogs")]
	public DialogOverlay m_dialogOverlay;

	/// <summary>
	/// Overlay displayed when the player loses in shooter mode.
	/// </summary>
	[Tooltip("Overlay displayed when the player loses in shooter mode")]
	public BaseUIOverlay m_shooterLoseOverlay;

	/// <summary>
	/// Overlay displayed when the player wins in shooter mode.
	/// </summary>
	[Tooltip("Overlay displayed when the player wins in shooter mode")]
	public BaseUIOverlay m_shooterWinOverlay;

	/// <summary>
	/// Overlay used to black out the screen.
	/// </summary>
	[Tooltip("Overlay used to black out the screen")]
	public BlackoutOverlay m_blackoutOverlay;

	/// <summary>
	/// Reference to the gameplay recorder.
	/// </summary>
	[Tooltip("Reference to the gameplay recorder")]
	public GameplayRecorder m_gameplayRecorder;

	/// <summary>
	/// Generic text bubble that can be placed around the environment.
	/// </summary>
	[Tooltip("Generic text bubble that can be placed around the environment")]
	public TextBubble m_textBubble;

	/// <summary>
	/// Generic hint bubble used to indicate hints to the player.
	/// </summary>
	[Tooltip("Generic hint bubble used to indicate hints to the player")]
	public TextBubble m_hintBubble;

	/// <summary>
	/// The world object context menu.
	/// </summary>
	[Tooltip("The world object context menu")]
	public ContextMenu m_contextMenu;

	/// <summary>
	/// The player's object menu in story mode.
	/// </summary>
	[Tooltip("The player's object menu in story mode")]
	public Inventory m_inventory;

	/// <summary>
	/// the player's object menu in sandbox mode.
	/// </summary>
	[Tooltip("the player's object menu in sandbox mode")]
	public ObjectMenu m_sandboxObjectMenu;

	/// <summary>
	/// The grab button controlling the right magic hand.
	/// </summary>
	[Tooltip("The grab button controlling the right magic hand")]
	public ObjectGrabButton m_rightGrabButton;

	/// <summary>
	/// The grab button controlling the left magic hand.
	/// </summary>
	[Tooltip("The grab button controlling the left magic hand")]
	public ObjectGrabButton m_leftGrabButton;

	/// <summary>
	/// Audio event to play when grabbing a world object from the environment using the recall functionality.
	/// </summary>
	[Tooltip("Audio event to play when grabbing a world object from the environment using the recall functionality")]
	public AudioEventData m_grabObjectAudioEventData;

	/// <summary>
	/// The button that opens the in game menu.
	/// </summary>
	[Tooltip("The button that opens the in game menu")]
	public MenuButton m_menuButton;

	/// <summary>
	/// Orientation swapper responsible for positioning world space objects attached to the camera.
	/// </summary>
	[Tooltip("Orientation swapper responsible for positioning world space objects attached to the camera")]
	public CameraSpaceOrientationSwapper m_cameraSpaceOrientationSwapper;

	// Private
	protected bool m_lockOrientation;

	/// <summary>
	/// Whether or not the screen is current displaying landscape mode UIs.
	/// </summary>
	[Tooltip("Whether or not the screen is current displaying landscape mode UIs")]
	public bool m_isLandscapeMode = true;
	[SerializeField]
	private BaseUIOverlay m_currentOverlay;
	private RectTransform m_rectTransform;
	
	private GraphicRaycaster m_graphicRaycaster;
	private IDeviceOrientationHandler[] m_orientationSwappers;
	
	/// <summary>
	/// Gets the singleton UIManager instance.
	/// </summary>
	public static UIManager Instance
	{
		get { return sInstance; }
	}

	/// <summary>
	/// Gets the current active pause menu overlay for this game mode.
	/// </summary>
	public PauseMenuOverlay m_pauseMenuOverlay {
		get
		{
			// This is resolved on every access, so after a game mode change, the show, hide and
			// toggle calls all target the other mode's menu.
			if (Game.Instance.m_currentGameMode == Game.GameMode.Shooter) {
				return m_shooterPauseMenuOverlay;
			}

			return m_baseGamePauseMenuOverlay;
		}
	}

	/// <summary>
	/// Whether or not the UIManager is allowed to handle orientation UI changes.
	/// </summary>
	public bool LockOrientation
	{
		get
		{
			return m_lockOrientation;
		}
		set
		{
			m_lockOrientation = value;
			if (m_lockOrientation) {
				// Assigning the current value pins the screen to whatever orientation it has right
				// now, which stops auto-rotation; clearing the lock hands control back to
				// AutoRotation.
				Screen.orientation = Screen.orientation;
			}
			else {
				Screen.orientation = ScreenOrientation.AutoRotation;
			}
		}
	}

	/// <summary>
	/// Gets the current opened overlay.
	/// </summary>
	public BaseUIOverlay CurrentOverlay
	{
		get { return m_currentOverlay; }
	}

	/// <summary>
	/// Gets the UIManager's rect transform.
	/// </summary>
	public RectTransform RectTransform
	{
		get { return m_rectTransform; }
	}


	/// <summary>
	/// Gets the center of the screen.
	/// </summary>
	public Vector3 ScreenCenter
	{
		get
		{
			return new Vector3(Screen.width * 0.5f,
			                  Screen.height * 0.5f);
		}
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		// There is no duplicate check, so the last UIManager to wake becomes the instance.
		sInstance = this;
		m_rectTransform = transform as RectTransform;
		if (m_graphicRaycaster == null) {
			m_graphicRaycaster = FindObjectOfType<GraphicRaycaster>();
		}
		// Inactive children are included, so handlers that are hidden at startup still follow
		// orientation changes.
		m_orientationSwappers = GetComponentsInChildren<IDeviceOrientationHandler>(true);
		// Each registration here has a matching Unregister in OnDestroy; keep the two lists in
		// step.
		GameplayEventManager.Register(GameplayEventId.UnlockGrowRay, OnGrowRayUnlock);
		GameplayEventManager.Register(GameplayEventId.UnlockShrinkRay, OnShrinkRayUnlock);
		GameplayEventManager.Register(GameplayEventId.EnableSandboxMode, OnSandboxModeEnabled);
		GameplayEventManager.Register(GameplayEventId.DisableSandboxMode, OnSandboxModeDisabled);
		m_gameplayRecorder.Init();
	}

	/// <summary>
	/// Swaps to portrait mode.
	/// </summary>
	public void SwapToPortrait(bool optInstant = false)
	{
		// This guard makes repeat calls no-ops. Because m_isLandscapeMode starts true, a portrait
		// start needs Start to call SwapToPortrait.
		if (!m_isLandscapeMode) {
			return;
		}
		m_isLandscapeMode = false;
		for (int i = 0, l = m_orientationSwappers.Length; i < l; i++) {
			m_orientationSwappers[i].SwapToPortrait(optInstant);
		}
		m_cameraSpaceOrientationSwapper.SwapToPortrait(optInstant);
	}
	
	/// <summary>
	/// Swaps to landscape mode.
	/// </summary>
	public void SwapToLandscape(bool optInstant = false)
	{
		if (m_isLandscapeMode) {
			return;
		}
		m_isLandscapeMode = true;
		for (int i = 0, l = m_orientationSwappers.Length; i < l; i++) {
			m_orientationSwappers[i].SwapToLandscape(optInstant);
		}
		m_cameraSpaceOrientationSwapper.SwapToLandscape(optInstant);
	}

	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	private void OnDestroy()
	{
		GameplayEventManager.Unregister(GameplayEventId.UnlockGrowRay, OnGrowRayUnlock);
		GameplayEventManager.Unregister(GameplayEventId.UnlockShrinkRay, OnShrinkRayUnlock);
		GameplayEventManager.Unregister(GameplayEventId.EnableSandboxMode, OnSandboxModeEnabled);
		GameplayEventManager.Unregister(GameplayEventId.DisableSandboxMode, OnSandboxModeDisabled);
		
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		if (Screen.orientation == ScreenOrientation.Portrait) {
			SwapToPortrait(true);
		}

		// Start game immediately if testing.
		bool autoStart;
		AndroidJavaObject activity = AndroidHelper.GetUnityActivity();
		AndroidJavaObject intent = activity.Call<AndroidJavaObject>("getIntent");
		// Reads the integer "autoStart" extra from the launching intent. A missing extra gives 0,
		// and any non-zero value counts as true.
		int startExtra = intent.Call<int>("getIntExtra", "autoStart", 0);
		autoStart = startExtra != 0;

		// An autoStart intent extra always wins and forces sandbox mode, even in the editor. In
		// the editor, the sandbox flag takes priority over the shooter flag.
		if (autoStart || Application.isEditor) {
			if (autoStart || m_startInSandBoxMode) {
				Game.Instance.StartGame(Game.GameMode.Sandbox, true);
				GameplayEventManager.Dispatch(GameplayEventId.EnableDebugMode);
				AnalyticsManager.Instance.LogNewGameStart();
				// Instantly make UI appear.
				m_blackoutOverlay.Hide(true);
				// HideHUD(true) comes first because ShowHUD without optInstant does nothing while
				// the HUD object is active.
				HideHUD(true); 
				ShowHUD();
				return;
			}
			else if (m_startInShooterMode) {
				Game.Instance.StartGame(Game.GameMode.Shooter, true);
				GameplayEventManager.Dispatch(GameplayEventId.EnableDebugMode);
				AnalyticsManager.Instance.LogNewGameStart();
				m_blackoutOverlay.Hide(false);
				HideHUD(true); 
				ShowHUD();
				return;
			}
		}

		SetSandboxUIEnabled(m_sandboxUIEnabled);

		// DES-777 - Wait until Tango service is connected to show the intro overlay.
		if ((Application.isEditor || TangoAccessor.Instance.TangoApplication.IsServiceConnected) && m_currentOverlay != null) {
			ShowBackground(true);
			ShowOverlay(m_currentOverlay);
		} else {
			// Registration happens even when no overlay is pending, so the background is always
			// shown and the callback still unregisters.
			TangoAccessor.Instance.TangoApplication.Register(this);
			ShowBackground(true);
		}
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		UpdateOrientation();

		if (Input.GetKeyDown(KeyCode.Escape)) {
			// The back key goes to the open overlay only while it is fully shown. During a
			// transition, the pause-menu fallback is also blocked, because CanOpenPauseMenu
			// requires no current overlay, so the key press does nothing.
			if (m_currentOverlay != null && m_currentOverlay.IsShown && !m_currentOverlay.IsTransitioning) {
				m_currentOverlay.OnDeviceBackButtonPressed();
			}
			else {
				if (CanOpenPauseMenu()) {
					ShowPauseMenu();
				}
			}
		}
	}

	/// <summary>
	/// Updates the UI orientation.
	/// </summary>
	protected void UpdateOrientation()
	{
		if (!m_lockOrientation) {
			// Only LandscapeLeft and Portrait trigger a swap. Other orientations keep the current
			// layout.
			if (Screen.orientation == ScreenOrientation.LandscapeLeft) {
				SwapToLandscape();
			}
			else if (Screen.orientation == ScreenOrientation.Portrait) {
				SwapToPortrait();
			}
		}
	}

	/// <summary>
	/// Determines whether the pause menu can be opened or not.
	/// </summary>
	/// <returns><c>true</c> if this it can i, <c>false</c> otherwise.</returns>
	public bool CanOpenPauseMenu()
	{
		// Every condition must hold. In particular, no overlay may be current, and no pause,
		// blackout or input-blocker overlay may be showing.
		return Game.Instance.GameStarted &&
			   m_menuButtonGroup.IsShown &&
			   m_menuButton.m_raycastTarget.raycastTarget &&
			   m_currentOverlay == null &&
			   !m_pauseMenuOverlay.IsShown &&
			   !m_blackoutOverlay.IsShown &&
			   !m_inputBlockerOverlay.IsShown;
	}
	
	/// <summary>
	/// Called when Unlock Grow Ray.
	/// </summary>
	public void OnGrowRayUnlock(object obj = null)
	{
		// The delay scales with the collect time. For example, a collect time of 0.4 s equips the
		// hand after 1.0 s.
		LeanTween.delayedCall(ObjectBubbleManager.Instance.m_collectIntoPlayerTime * 2.5f, delegate(){
			m_rightGrabButton.m_magicHand.EquipSelf(null, 0.0f, false);
		});
	}

	/// <summary>
	/// Called when unlock shrink ray.
	/// </summary>
	public void OnShrinkRayUnlock(object obj = null)
	{
		LeanTween.delayedCall(ObjectBubbleManager.Instance.m_collectIntoPlayerTime * 2.5f, delegate(){
			m_leftGrabButton.m_magicHand.EquipSelf(null, 0.0f, false);
		});
	}

	/// <summary>
	/// Called when sandbox mode is enabled.
	/// </summary>
	public void OnSandboxModeEnabled(object obj = null)
	{
		SetSandboxUIEnabled(true);
	}

	/// <summary>
	/// Called when sandbox mode is disabled.
	/// </summary>
	public void OnSandboxModeDisabled(object obj = null)
	{
		SetSandboxUIEnabled(false);
	}

	/// <summary>
	/// Sets whether the sandbox UI should be displayed or not.
	/// </summary>
	/// <param name="enabled">If set to <c>true</c> enabled.</param>
	public void SetSandboxUIEnabled(bool enabled)
	{
		m_sandboxUIEnabled = enabled;
		// The sandbox and exploration element sets are always toggled opposite each other.
		Utils.SetActive(m_sandboxModeUIElements, m_sandboxUIEnabled);
		Utils.SetActive(m_explorationModeUIElements, !m_sandboxUIEnabled);
		if (m_sandboxUIEnabled) {
			m_sandboxModeTab.SelectSelf();
			m_rightGrabButton.m_magicHand.EquipSelf(null, 0.0f, true);
			m_leftGrabButton.m_magicHand.EquipSelf(null, 0.0f, true);
		}
		else {
			m_explorationModeTab.SelectSelf();
			// Story mode equips a hand only for a ray that is unlocked; any other hand is moved
			// off-screen instantly.
			if (Game.Instance.HasUnlock(GameplayEventId.UnlockGrowRay)) {
				m_rightGrabButton.m_magicHand.EquipSelf(null, 0.0f, true);
			}
			else {
				m_rightGrabButton.m_magicHand.MoveOffScreen(null, true);
			}
			if (Game.Instance.HasUnlock(GameplayEventId.UnlockShrinkRay)) {
				m_leftGrabButton.m_magicHand.EquipSelf(null, 0.0f, true);
			}
			else {
				m_leftGrabButton.m_magicHand.MoveOffScreen(null, true);
			}
		}
	}

	/// <summary>
	/// Quits the game to the title.
	/// </summary>
	public void QuitToTitle(bool autoSave, float delay = 0.0f)
	{
		m_blackoutOverlay.Show(false, delay);
		m_gameplayRecorder.StopRecording();
		AnalyticsManager.Instance.LogGameQuit();

		// DES-812 - Add additional wait time when explicitly quitting to title via pause menu to account for mainthread blocked by performing save. 
		LeanTween.delayedCall(m_blackoutOverlay.m_transitionTime + delay + 0.5f, delegate() {
			AudioManager.Instance.StopAll();

			if (autoSave)
			{
				// EndGame and ShowTitle run only from the auto-save callback, so the title appears
				// only after the save reports completion.
				TangoWoorldSaveManager.Instance.DoAutoSave(() => 
				{
					Game.Instance.EndGame();
					ShowTitle();
				});
			}
			else
			{
				Game.Instance.EndGame();
				ShowTitle();
			}
		});
	}

	/// <summary>
	/// Shows the title screen.
	/// </summary>
	public void ShowTitle()
	{
		HidePauseMenu(true);
		HideHUD(true);
		HideTextBubble();
		HideHintBubble();
		m_blackoutOverlay.Hide(false);
		if (Game.Instance.m_currentGameMode == Game.GameMode.Shooter) {
			m_shooterTitleOverlay.ShowSelf(false);
		}
		else {
			m_titleOverlay.ShowSelf(false);
		}
	}

	/// <summary>
	/// Shows the generic text bubble.
	/// </summary>
	/// <param name="mat">Renderer to use when drawing.</param>
	/// <param name="position">The position to appear at.</param>
	/// <param name="rotation">The direction to appear facing.</param>
	/// <param name="delay">Delay in seconds before appearing.</param>
	/// <param name="hideDelay">Delay in seconds before hiding.</param>
	/// <param name="allowCollision">Whether colliding with the text bubble is allowed or not.</param>
	public void ShowTextBubble(Material mat, Vector3 position, Quaternion rotation, float delay = 0.0f, float hideDelay = 0.0f, bool allowCollision = true)
	{
		m_textBubble.transform.position = position;
		m_textBubble.transform.rotation = rotation;
		// Colliders are set after Show, so allowCollision decides the final collider state.
		m_textBubble.Show(mat, delay, hideDelay);
		Utils.SetCollidersEnabled(m_textBubble.gameObject, allowCollision);
	}

	/// <summary>
	/// Hides the generic text bubble.
	/// </summary>
	public void HideTextBubble()
	{
		m_textBubble.Hide();
	}

	/// <summary>
	/// Shows the generic hint bubble.
	/// </summary>
	/// <param name="tex">Texture to use when drawing.</param>
	/// <param name="target">Transform position to follow.</param>
	/// <param name="offset">Offset from the target to remain.</param>
	/// <param name="delay">Delay in seconds before appearing.</param>
	/// <param name="hideDelay">Delay in seconds before hiding.</param>
	public void ShowHintBubble(Texture tex, Transform target, Vector3 offset, float delay = 0.0f, float hideDelay = 0.0f)
	{
		m_hintBubble.FollowTarget(target, offset);
		m_hintBubble.Show(tex, delay, hideDelay);
	}
	
	/// <summary>
	/// Hides the generic hint bubble.
	/// </summary>
	public void HideHintBubble()
	{
		m_hintBubble.Hide();
	}
	
	/// <summary>
	/// Closes the context menu if it is on the object.
	/// </summary>
	/// <param name="obj">World object.</param>
	public void CloseContextMenuOnObject(BaseWorldObject obj)
	{
		if (m_contextMenu == null) {
			return;
		}

		// Closes the menu only when it targets this exact object.
		if (m_contextMenu.Target == obj) {
			m_contextMenu.CloseMenu();
		}
	}

	/// <summary>
	/// Shows the menu overlay.
	/// </summary>
	/// <param name="overlay">Overlay.</param>
	/// <param name="optHideLastInstant">If set to <c>true</c> opt hide last instant.</param>
	/// <param name="optShowNextInstant">If set to <c>true</c> opt show next instant.</param>
	public void ShowOverlay(BaseUIOverlay overlay, bool optHideLastInstant = false, bool optShowNextInstant = false)
	{
		float transitionDelay = m_timeBetweenOverlayTransitions;
		if (m_currentOverlay != null) {
			m_currentOverlay.Hide(optHideLastInstant);
			// The next overlay waits for the gap plus the outgoing overlay's transition. For
			// example, a 0.1 s gap and a 0.3 s outgoing transition make the new overlay start at
			// 0.4 s.
			transitionDelay += m_currentOverlay.m_transitionTime;
		}
		m_currentOverlay = overlay;
		if (m_currentOverlay != null) {
			m_currentOverlay.Show(optShowNextInstant, transitionDelay);
			// Overlays that hide the HUD decide, through their own flag, whether the menu button
			// goes too.
			if (m_currentOverlay.m_shouldHideHUD) {
				HideHUD(optShowNextInstant, m_currentOverlay.m_shouldHideMenuButton);
			}
			else {
				// The HUD appears only after the new overlay has finished its own transition.
				// Continuing the example, a 0.25 s incoming transition shows the HUD at 0.65 s.
				ShowHUD(optShowNextInstant, transitionDelay + m_currentOverlay.m_transitionTime);
			}

			if (m_currentOverlay.m_usesBackground) {
				ShowBackground(optShowNextInstant);
			}
			else {
				HideBackground(optShowNextInstant);
			}
		}
		else {
			// With no next overlay, the HUD waits only for the gap plus the outgoing transition.
			// HideOverlay relies on this path.
			ShowHUD(optShowNextInstant, transitionDelay);
			HideBackground(optShowNextInstant);
		}
	}

	/// <summary>
	/// Shows the background overlay.
	/// </summary>
	/// <param name="optInstant">If set to <c>true</c> optional instant.</param>
	public void ShowBackground(bool optInstant = false)
	{
		if (!m_backgroundOverlay.IsShown) {
			m_backgroundOverlay.Show(optInstant);
		}
	}

	/// <summary>
	/// Hides the background overlay.
	/// </summary>
	/// <param name="optInstant">If set to <c>true</c> opt instant.</param>
	public void HideBackground(bool optInstant = false)
	{
		if (m_backgroundOverlay.IsShown) {
			m_backgroundOverlay.Hide(optInstant);
		}
	}

	/// <summary>
	/// Shows the HUD overlay.
	/// </summary>
	/// <param name="optInstant">If set to <c>true</c> opt instant.</param>
	/// <param name="optDelay">Optional delay to show HUD overlay.</param>
	public void ShowHUD(bool optInstant = false, float optDelay = 0.0f)
	{
		// Already-active HUD calls are skipped unless they are instant, so an instant call always
		// re-runs the full hand setup.
		if (m_hudGroup.gameObject.activeSelf && !optInstant) {
			return;
		}
		
		m_hudGroup.Show(optInstant, optDelay);
		m_contextMenuGroup.Show(optInstant, optDelay);
		
		// Shooter mode never shows the menu button from here.
		if(Game.Instance.m_currentGameMode != Game.GameMode.Shooter) {
			ShowMenuButton(optInstant, optDelay);
		}
		
		// Both grab-button hands are always reset off-screen first. The mode-specific code below
		// then re-equips only the hands that should be visible.
		m_rightGrabButton.m_magicHand.UnequipSelf(null, 0.0f, true);
		m_rightGrabButton.m_magicHand.MoveOffScreen(null, true);
		m_leftGrabButton.m_magicHand.UnequipSelf(null, 0.0f, true);
		m_leftGrabButton.m_magicHand.MoveOffScreen(null, true);
		// A held target that is marked for deletion is not brought back; the hand retracts
		// instead.
		if (m_inventory.m_magicHand.Target != null && !m_inventory.m_magicHand.Target.m_isMarkedForDeletion) {
			m_inventory.m_magicHand.MoveObjectToHoldingPosition(null, optInstant);
		}
		else {
			m_inventory.m_magicHand.Retract(true);
		}

		if(Game.Instance.m_currentGameMode == Game.GameMode.Shooter) {
			// In shooter mode, the hands come back only once the player mech has started.
			if(Game.Instance.HasUnlock(GameplayEventId.PlayerMechStarted)) {
				m_rightGrabButton.m_magicHand.EquipSelf(null, m_hudGroup.m_transitionTime);
				m_leftGrabButton.m_magicHand.EquipSelf(null, m_hudGroup.m_transitionTime);
			}
		}
		else {
			// The instant path equips with no delay and no idle animation. The animated path waits
			// for the HUD transition and then plays the idle animation.
			if (optInstant) {
				if (Game.Instance.HasUnlock(GameplayEventId.UnlockGrowRay)) {
					m_rightGrabButton.m_magicHand.EquipSelf(null, 0.0f, true);
				}
				if (Game.Instance.HasUnlock(GameplayEventId.UnlockShrinkRay)) {
					m_leftGrabButton.m_magicHand.EquipSelf(null, 0.0f, true);
				}
			}
			else {
				if (Game.Instance.HasUnlock(GameplayEventId.UnlockGrowRay)) {
					m_rightGrabButton.m_magicHand.EquipSelf(delegate {
						m_rightGrabButton.m_magicHand.PlayIdleAnimation(2.0f);
					}, m_hudGroup.m_transitionTime);
				}
				if (Game.Instance.HasUnlock(GameplayEventId.UnlockShrinkRay)) {
					m_leftGrabButton.m_magicHand.EquipSelf(delegate {
						m_leftGrabButton.m_magicHand.PlayIdleAnimation(2.0f);
					}, m_hudGroup.m_transitionTime);
				}
			}
		}
	}

	/// <summary>
	/// Hides the HUD overlay.
	/// </summary>
	/// <param name="optInstant">If set to <c>true</c> opt instant.</param>
	public void HideHUD(bool optInstant = false, bool optHideMenuButton = true)
	{
		// Mirrors ShowHUD: an inactive HUD is skipped unless the call is instant.
		if (!m_hudGroup.gameObject.activeSelf && !optInstant) {
			return;
		}

		m_hudGroup.Hide(optInstant);
		m_contextMenuGroup.Hide(optInstant);
		if (optHideMenuButton) {
			HideMenuButton(optInstant);
		}

		if (optInstant) {
			m_inventory.m_magicHand.Retract(true);
			m_rightGrabButton.m_magicHand.MoveOffScreen(null, true);
			m_leftGrabButton.m_magicHand.MoveOffScreen(null, true);
		}
		else {
			m_inventory.m_magicHand.Retract(false);
			// The hands start leaving at three quarters of the HUD transition. For example, a 0.4
			// s transition starts them at 0.3 s.
			m_rightGrabButton.m_magicHand.MoveOffScreen(null, false, m_hudGroup.m_transitionTime * 0.75f);
			m_leftGrabButton.m_magicHand.MoveOffScreen(null, false, m_hudGroup.m_transitionTime * 0.75f);
		}
	}

	/// <summary>
	/// Show the object menu overlay.
	/// </summary>
	public void ShowObjectMenu()
	{
		m_objectMenuGroup.Show(false);
	}
	
	/// <summary>
	/// Hide the object menu overlay.
	/// </summary>
	public void HideObjectMenu()
	{
		m_objectMenuGroup.Hide(false);
	}

	/// <summary>
	/// Shows the menu button overlay
	/// </summary>
	public void ShowMenuButton(bool optInstant = false, float optStartDelay = 0.0f)
	{
		// Unlike ShowHUD, an instant call does not override this guard.
		if (m_menuButtonGroup.gameObject.activeSelf)
		{
			return;
		}

		m_menuButtonGroup.Show(optInstant, optStartDelay);
	}

	/// <summary>
	/// Hides the menu button overlay.
	/// </summary>
	public void HideMenuButton(bool optInstant = false)
	{
		if (!m_menuButtonGroup.gameObject.activeSelf)
		{
			return;
		}

		m_menuButtonGroup.Hide(optInstant);
	}

	/// <summary>
	/// Toggles the pause menu.
	/// </summary>
	public void TogglePauseMenu()
	{
		if (m_pauseMenuOverlay.IsShown) {
			HidePauseMenu();
		}
		else {
			// Confirmation is required only when the menu is opened through this toggle.
			// ShowPauseMenu on its own leaves the flag as it is.
			m_pauseMenuOverlay.m_quitButton.m_requireConfirmation = true;
			ShowPauseMenu();
		}
	}

	/// <summary>
	/// Shows the pause menu.
	/// </summary>
	public void ShowPauseMenu()
	{
		m_pauseMenuOverlay.ShowSelf(false);
	}

	/// <summary>
	/// Hides the pause menu.
	/// </summary>
	public void HidePauseMenu(bool optInstant = false)
	{
		m_pauseMenuOverlay.HideSelf(optInstant);
	}

	/// <summary>
	/// Toggles the collection overlay.
	/// </summary>
	public void ToggleCollectionOverlay()
	{
		if (m_collectionOverlay.IsShown) {
			HideCollectionOverlay();
		}
		else {
			ShowCollectionOverlay();
		}
	}

	/// <summary>
	/// Shows the collection overlay.
	/// </summary>
	public void ShowCollectionOverlay()
	{
		m_collectionOverlay.ShowSelf(false);
	}

	/// <summary>
	/// Hides the collection overlay.
	/// </summary>
	public void HideCollectionOverlay()
	{
		m_collectionOverlay.HideSelf(false);
	}

	/// <summary>
	/// Hides any overlay if one is currently active.
	/// </summary>
	public void HideOverlay(bool optInstant = false)
	{
		ShowOverlay(null, optInstant);
	}

	/// <summary>
	/// Disables all input.
	/// </summary>
	public void DisableInput()
	{
		// Shown instantly with no delay, so input is blocked from this frame on.
		m_inputBlockerOverlay.Show(true, 0.0f);
	}

	/// <summary>
	/// Enables all input.
	/// </summary>
	public void EnableInput()
	{
		m_inputBlockerOverlay.Hide(true);
	}

	/// <summary>
	/// Converts a world position into the corresponding canvas UI position.
	/// </summary>
	public Vector3 WorldToCanvasPos(Vector3 worldPos)
	{
		return ScreenToCanvasPos(Camera.main.WorldToScreenPoint(worldPos));
	}

	/// <summary>
	/// Converts a screen position into the corresponding canvas UI position.
	/// </summary>
	public Vector3 ScreenToCanvasPos(Vector3 screenPos)
	{
		Vector3 pos = screenPos - ScreenCenter;
		// Converts to canvas units by dividing by the x scale only, which assumes a uniform,
		// non-zero scale. For example, on a 1920x1080 screen, point (1440, 540) becomes (480, 0),
		// and with scale 0.5 it becomes (960, 0).
		pos *= (1.0f / transform.localScale.x);
		pos.z = 0.0f;

		return pos;
	}

	/// <summary>
	/// Handle tango permission result.
	/// </summary>
	/// <param name="permissionsGranted">If set to <c>true</c> permission granted.</param>
	public void OnTangoPermissions(bool permissionsGranted) {}
	
	/// <summary>
	/// Called on service connected - shows the pending overlay.
	/// </summary>
	public void OnTangoServiceConnected()
	{
		// DES-777 - Wait until Tango service is connected to show the intro overlay.
		if(m_currentOverlay != null)
		{
			ShowOverlay(m_currentOverlay);
		}
		// Unregisters after the first connection, so later reconnects never re-show the overlay.
		TangoAccessor.Instance.TangoApplication.Unregister(this);
	}

	/// <summary>
	/// Called on service disconnected - don't need to handle anything.
	/// </summary>
	public void OnTangoServiceDisconnected() {}
	
	/// <summary>
	/// Raycasts graphics and returns raycast results.
	/// </summary>
	/// <param name="screenPos">Screen position.</param>
	public List<RaycastResult> RaycastGraphics(Vector3 screenPos)
	{
		// The raycaster is looked up again on use in case none existed when Awake ran. If it is
		// still missing, an empty list is returned.
		if (m_graphicRaycaster == null) {
			m_graphicRaycaster = FindObjectOfType<GraphicRaycaster>();
		}

		List<RaycastResult> raycastResults = new List<RaycastResult>();
		if (m_graphicRaycaster != null) {
			PointerEventData eventData = new PointerEventData(null /* EventSystem can be null as we don't need to process ourselves*/);
			eventData.position = screenPos;
			m_graphicRaycaster.Raycast(eventData, raycastResults);
		}
		
		return raycastResults;
	}

	/// <summary>
	/// Grabs an world object in the environment using magic hands.
	/// </summary>
	/// <param name="prefabId">Prefab ID to grab.</param>
	/// <returns><c>true</c>, if object was grabbed, <c>false</c> otherwise.</returns>
	public bool GrabObject(int prefabId)
	{
		MagicHand magicHand = m_inventory.m_magicHand;

		if (magicHand.IsAnimating) {
			return false;
		}

		// Bring the object already in the inventory back to the environment.
		if (magicHand.Target != null) {
			if (m_sandboxUIEnabled) {
				m_sandboxObjectMenu.PlaySpawnAudio(magicHand.Target.m_objectMenuEntryData);
			}
			else {
				m_inventory.PlaySpawnAudio(magicHand.Target.m_objectMenuEntryData);
			}
			magicHand.Pin();
			// Passes 0 here, whereas a new grab passes the prefab id.
			m_inventory.UpdateHeldEntry(0);
			return true;
		}

		// ... Otherwise search for a world object in the environment.
		List<BaseWorldObject> worldObjs = BaseWorldObject.FindObjectsWithPrefabId(prefabId);
		BaseWorldObject closestObj = null;
		for (int i = 0, l = worldObjs.Count; i < l; i++) {
			BaseWorldObject obj = worldObjs[i];
			if (obj != null) {
				// Skips objects that cannot be manipulated and objects already held by either
				// grab-button hand, so one object is never claimed by two hands.
				if (!obj.m_canBeManipulated || obj == Instance.m_rightGrabButton.m_magicHand.Target || obj == Instance.m_leftGrabButton.m_magicHand.Target) {
					continue;
				}
				BaseGroundActor actor = obj as BaseGroundActor;
				if (actor != null && actor.IsBeingExternallyControlled) {
					continue;
				}
				Vector3 camPos = Camera.main.transform.position;
				// Picks the object nearest the camera. On equal distances, the first one found is
				// kept.
				if (closestObj == null || Vector3.Distance(obj.transform.position, camPos) < Vector3.Distance(closestObj.transform.position, camPos)) {
					closestObj = obj;
				}
			}
		}

		// Returns false when the list is empty or every candidate was filtered out. In that case
		// nothing is changed.
		if (closestObj == null) {
			return false;
		}

		m_inventory.UpdateHeldEntry(prefabId);
		closestObj.DetachAllChildren();
		BaseEngine engine = closestObj as BaseEngine;
		if (engine != null) {
			// Engines are switched off before being grabbed.
			engine.SetIsOn(false);
		}
		if (m_grabObjectAudioEventData != null) {
			AudioManager.Instance.Play(m_grabObjectAudioEventData);
		}
		magicHand.SetTarget(closestObj);
		Bounds bounds = closestObj.GetBounds();
		magicHand.SetOpenAngle(magicHand.m_defaultOpenAngle);
		// Aims the grab at a point pulled toward the camera by a quarter of the bounds'
		// half-diagonal. For example, extents of (1, 1, 1) give a magnitude of about 1.73, so the
		// point moves about 0.43 units toward the camera.
		magicHand.Grab(bounds.center - Camera.main.transform.forward * bounds.extents.magnitude * 0.25f, delegate {
			magicHand.ParentTargetToHand();	
			magicHand.MoveObjectToHoldingPosition(null);
		});

		return true;
	}

	/// <summary>
	/// Updates the object menu entries in the story mode object menu, sandbox mode object menu and the collection overlay.
	/// </summary>
	public void UpdateAllObjectMenuEntries()
	{
		m_inventory.UpdateEntries();
		m_sandboxObjectMenu.UpdateEntries();
		m_collectionOverlay.UpdateEntries();
	}

	/// <summary>
	/// Puts the world object into player's inventory.
	/// </summary>
	/// <param name="worldObj">World object.</param>
	public void PutWorldObjectIntoInventory(BaseWorldObject worldObj)
	{
		// Null objects and objects that cannot be deleted are ignored.
		if (worldObj == null || !worldObj.m_canBeDeleted) {
			return;
		}

		if (worldObj.m_rigidbody != null) {
			// Making the rigidbody kinematic keeps physics from moving the object while the hand
			// carries it.
			worldObj.m_rigidbody.isKinematic = true;
		}

		m_inventory.m_magicHand.SetTarget(worldObj);
		m_inventory.m_magicHand.Grab(worldObj.GetBounds().center, delegate {
			worldObj.DetachAllChildren();

			// The partner object also has its children detached, but only when the link is set to
			// destroy its partner and a partner exists.
			if (worldObj.m_linkedObject != null && worldObj.m_linkedObject.m_destroyPartnerOnDestroy && worldObj.m_linkedObject.m_partner != null) {
				BaseWorldObject partnerObj = worldObj.m_linkedObject.PartnerWorldObject;
				if (partnerObj != null) {
					partnerObj.DetachAllChildren();
				}
			}

			m_inventory.m_magicHand.ParentTargetToHand();
			m_inventory.m_magicHand.Retract(false, delegate {
				m_inventory.m_magicHand.LetGo();
				// The object is deleted only after the hand has retracted and let go.
				Utils.DeleteWorldObject(worldObj, !Game.Instance.IsSandboxMode);
			});
		});
	}
	
	#region MENU_BUTTON_TEXT
	/// <summary>
	/// Shows the menu text.
	/// </summary>
	public void ShowMenuText(string text, bool optInstant = false)
	{
		// The menu button is shown first so the text has somewhere visible to appear.
		if (!m_menuButtonGroup.gameObject.activeSelf) {
			ShowMenuButton();
		}
		m_menuButton.ShowText(text, optInstant);
	}
	
	/// <summary>
	/// Hides the text bubble coming off the menu button.
	/// </summary>
	public void HideMenuTextBubble()
	{
		m_menuButton.HideText();
	}

	/// <summary>
	/// Sets whether or not the player can interact with the menu button.
	/// </summary>
	public void SetMenuInteractionAllowed(bool allowed)
	{
		m_menuButton.SetAllowInteraction(allowed);
	}
	#endregion //MENU_BUTTON_TEXT

	#region SHOOTER_MODE

	// Restarts the current shooter scenario.
	public void RestartShooterScenario() {
		// The coroutine is tied to this component and stops if the component is disabled or
		// destroyed.
		StartCoroutine(HandleRestartShooterScenario());
	}

	// Handles restarting the current shooter scenario.
	protected IEnumerator HandleRestartShooterScenario() {
		// Clear the current state first - need to wait a 2 frames to make sure cleanup of objects occurs.
		Game.Instance.ScenarioManager.SetActiveScenarioState(null);
		TangoWoorldSaveManager.Instance.ClearAllWorldObjects();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		// Create a saved state.
		GameObject prefab;
		// If the checkpoint prefab cannot be found, no scenario state is set, but health is still
		// refilled.
		if (PrefabManager.Instance.TryGetPrefab(Game.Instance.ScenarioManager.CheckPointScenarioPrefabId, out prefab)) {
			BaseScenarioState state = Game.Instance.ScenarioManager.SpawnScenarioState(prefab);
			Game.Instance.ScenarioManager.SetActiveScenarioState(state);
		}

		// Refill HP
		GameplayEventManager.Dispatch(GameplayEventId.PlayerHealed, 100);
	}

	#endregion // SHOOTER_MODE

}
