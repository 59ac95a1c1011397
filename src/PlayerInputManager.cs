using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Feeds touch or mouse input into PlayerInput objects each frame and tracks the single selected
/// actor.
/// </summary>
public class PlayerInputManager : MonoBehaviour
{
  [Tooltip("Prefab for the VFX that appears where the player taps")]
  public GameObject m_tapVFXPrefab = null;

  [Tooltip("audio event for tap feedback")]
  public AudioEventData m_tapAudioEvent = null;

  [Tooltip("Time in seconds before a hold interaction is detected")]
  public float m_tapThresholdTime = 0.15f;

  [Tooltip("Distance in pixels before a drag interaction is detected")]
  public float m_dragDistanceThreshold = 10f;

  [Tooltip("Radius in meters for the object sphere cast used to detect object under the input")]
  public float m_selectionRadius = 0.1f;

  [Tooltip("Reference to the in world targeting indicator")]
  public TargetingIndicator m_targetingIndicator = null;

  [Tooltip("Whether or not to show touch indicators for player inputs")]
  public bool m_showTouchIndicators = false;

  [Tooltip("Prefab of the UI element to use for touch indicators")]
  public GameObject m_touchIndicatorPrefab = null;

  private GraphicRaycaster m_graphicRaycaster = null;
  private BaseActor m_selectedActor = null;

  private PlayerInput m_mouseInput = new PlayerInput();
  private Dictionary<int, PlayerInput> m_touchInputs = new Dictionary<int, PlayerInput>();

  //
  // Public
  //

  public bool TargetingIndicatorIsFloating { get { return m_targetingIndicator.TargetingIndicatorIsFloating; } }
  public PlayerInput MouseInput { get { return m_mouseInput; } }
  public Dictionary<int, PlayerInput> TouchInputs { get { return m_touchInputs; } }
  public BaseActor SelectedActor { get { return m_selectedActor; } }

  // Pixel center of the screen
  public Vector2 ScreenCenter { get { return new Vector2(Screen.width * 0.5f, Screen.height * 0.5f); } }

  //
  // Unity
  //
  
  void Start()
  {
    m_mouseInput.Init(this);
  }

  /// <summary>
  /// LateUpdate runs after every script's Update, so input is handled after this frame's other
  /// updates.
  /// </summary>
  void LateUpdate()
  {
    HandleInteractionInput();
    m_targetingIndicator.UpdateTargetingIndicator(ScreenCenter);
  }

  //
  // Public
  //

  // Set the given BaseActor as selected.
  public void SelectActor(BaseActor selectedActor)
  {
    // Deselecting first gives the previous actor OnDeselect and an ActorDeselected event before
    // the new actor is selected. Passing null acts as a plain deselect.
    if (m_selectedActor != null) {
      DeselectActor();
    }

    m_selectedActor = selectedActor;
    if (m_selectedActor != null)
    {
      m_selectedActor.OnSelect();

      GameplayEventManager.Dispatch(GameplayEventId.ActorSelected, m_selectedActor);
    }
  }

  // Reset the selected state of the currently selected actor.
  public void DeselectActor()
  {
    if (m_selectedActor != null)
    {
      m_selectedActor.OnDeselect();
    }

    m_selectedActor = null;

    // This is dispatched even when nothing was selected, and the payload here is always null.
    GameplayEventManager.Dispatch(GameplayEventId.ActorDeselected, m_selectedActor);
  }

  // Get an input of the given touch, creating one if necessary.
  PlayerInput GetTouchInput(UnityEngine.Touch touch)
  {
    // Find input using touch index.
    PlayerInput input;

    // Inputs are keyed by fingerId, which stays the same for a finger across frames. A null entry
    // is replaced.
    if (!m_touchInputs.TryGetValue(touch.fingerId, out input) || input == null)
    {
      // Didn't find input, so setup a new one
      input = new PlayerInput();
      input.Init(this);
      m_touchInputs[touch.fingerId] = input;
    }

    return input;
  }

  // Called everyframe to handle input.
  private void HandleInteractionInput()
  {
    // If this is a touch device, then handle touch input.
    if (Application.isMobilePlatform)
    {
      // Loop through all active touch inputs.
      for (int i = 0; i < Input.touchCount; i++)
      {
        // Get the touch and input.
        Touch touch = Input.GetTouch(i);
        PlayerInput input = GetTouchInput(touch);
        // The mark lets the sweep below tell which fingers reported this frame.
        input.m_updatedThisFrame = true;

        // Handle input state.
        switch (touch.phase)
        {
          case TouchPhase.Began:
            input.OnInputDown(touch.position);
            break;
          case TouchPhase.Moved:
          case TouchPhase.Stationary:
            input.OnInput(touch.position);
            break;
          case TouchPhase.Ended:
          case TouchPhase.Canceled:
            input.OnInputUp(touch.position);
            break;
        }
      }

      // If any inputs didn't update this frame (ie any touch didn't happen this frame), then reset those inputs back to inactive.
      foreach (var pair in m_touchInputs)
      {
        // Marked inputs are cleared for the next frame. Unmarked ones are reset but stay in the
        // dictionary for reuse.
        if (pair.Value.m_updatedThisFrame)
        {
          pair.Value.m_updatedThisFrame = false;
          continue;
        }

        pair.Value.Reset();
      }
    }
    // Handle mouse input if not using touch.
    else
    {
      // Only the left button is read. Down, held and up are exclusive in this order, so the press
      // frame calls only OnInputDown.
      if (Input.GetMouseButtonDown(0))
      {
        m_mouseInput.OnInputDown(Input.mousePosition);
      }
      else if (Input.GetMouseButton(0))
      {
        m_mouseInput.OnInput(Input.mousePosition);
      }
      else if (Input.GetMouseButtonUp(0))
      {
        m_mouseInput.OnInputUp(Input.mousePosition);
      }
    }
  }

  // Find Graphic Raycast (UI) results using the given screen position
  public List<RaycastResult> RaycastGraphics (Vector3 screenPos)
  {
    // The raycaster is found lazily and cached. If the scene has none, an empty list is returned.
    if (m_graphicRaycaster == null)
    {
      m_graphicRaycaster = FindObjectOfType<GraphicRaycaster>();
    }

    List<RaycastResult> results = new List<RaycastResult>();

    if (m_graphicRaycaster != null)
    {
      // No EventSystem is passed, and only the position is set for the raycast.
      PointerEventData eventData = new PointerEventData(null);
      eventData.position = screenPos;

      m_graphicRaycaster.Raycast(eventData, results);
    }

    return results;
  }

  // Close any open context menu
  public void CloseContextMenu ()
  {
    GameplayEventManager.Dispatch(GameplayEventId.ContextMenuSelectionChanged, null);
  }

  // Handle interaction of the selected actor with the object at the given screen position
  public void HandleSelectedActorInteractionWithObject (BaseWorldObject obj, Vector3 inputPos, bool isOverUI)
  {
    // Returns early when nothing is selected, when the target is the selected actor itself, or
    // when the object cannot be manipulated. The actor stays selected in these cases.
    if (m_selectedActor == null || m_selectedActor == obj || (obj != null && !obj.m_canBeManipulated))
    {
      return;
    }
    if (obj != null)
    {
      // Tell the selected actor to interact with the given object
      m_selectedActor.InteractWith(obj, inputPos);
      CloseContextMenu();
    }
    else if (!isOverUI)
    {
      RaycastHit info;
      Ray ray = Camera.main.ScreenPointToRay(inputPos);
      if (Physics.Raycast(ray, out info, float.PositiveInfinity))
      {
        m_selectedActor.InteractWith(info.point);
        CloseContextMenu();
      }
    }

    // The actor is deselected after any attempt, including a ray that hit nothing.
    DeselectActor();
  }

  // Handle interaction of the selected actor with the point at the given screen position
  public void HandleSelectedActorInteractionWIthPos (Vector3 inputPos)
  {
    if (m_selectedActor == null)
    {
      return;
    }

    RaycastHit info;
    Ray ray = Camera.main.ScreenPointToRay(inputPos);
    if (Physics.Raycast(ray, out info, float.PositiveInfinity))
    {
      m_selectedActor.InteractWith(info.point);
      CloseContextMenu();
    }

    // The actor is deselected even when the ray hit nothing.
    DeselectActor();
  }

  public void HandleTapVFX (Vector3 inputPos, bool optPlayAudio = true)
  {
    RaycastHit info;
    Ray ray = Camera.main.ScreenPointToRay(inputPos);
    // When the ray hits nothing, no VFX spawns and no audio plays.
    if (Physics.Raycast(ray, out info, float.PositiveInfinity))
    {
      Instantiate(m_tapVFXPrefab, info.point, Utils.GetOrientTowardCameraRotation(info.normal));
      if (optPlayAudio && m_tapAudioEvent != null)
      {
        AudioManager.Instance.Play(m_tapAudioEvent);
      }
    }
  }
}
