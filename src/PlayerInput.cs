using UnityEngine; 
using UnityEngine.EventSystems;
using System.Collections.Generic; 

/// <summary>
/// State for one mouse or touch pointer. Each frame of a press, OnInput decides between hold and
/// drag; OnInputUp ends either one or handles a tap.
/// </summary>
public class PlayerInput
{
    // Passed from InputManager
    private PlayerInputManager m_inputManager;

    // Taken from mouse or first touch
    public Vector3 m_inputStartPosition = Vector3.zero;
    public Vector3 m_currentPosition = Vector3.zero;

    // Need to track the last input position to calculate the delta (done on the player input level for easier management).
    public Vector3 m_lastInputPosition = Vector3.zero;
    public Vector3 m_inputDelta = Vector3.zero; // The incremental change between frames
    public Vector3 m_inputTotalDelta = Vector3.zero; // The total distance traveled so far

    // The timer used for a single player input type (e.g. one input type for one mouse or touch instance)
    public float m_inputHoldTimer;
    /// <summary>
    /// Reset does not clear this flag or the position fields; OnInputDown clears them at the start
    /// of each press.
    /// </summary>
    public bool m_holdCompleted;

    // Which object was this input over when it started. Changes to this should not be allowed mid-input.
    public GameObject m_objectUnderInput;
    public BaseWorldObject m_worldObjectUnderInput;
    public List<RaycastResult> m_uiUnderInput = new List<RaycastResult>();

    public IDraggable m_currentDraggable;
    public IHoldable m_currentHoldable;

    public bool m_updatedThisFrame;

    // Some useful references
    public GameObject m_touchIndicatorUI;

    public bool m_inputIsOverUI
    {
        get
        {
            return m_uiUnderInput.Count > 0;
        }
    }

    public void Init(PlayerInputManager manager)
    {
        m_inputManager = manager;
    }

    public void OnInputDown(Vector3 startPos)
    {
        // Resolved once per press and not changed while the press lasts.
        UpdateObjectUnderInput(startPos);

        m_inputStartPosition = startPos;
        m_currentPosition = startPos;
        m_lastInputPosition = startPos;
        m_inputDelta = Vector3.zero;
        m_inputTotalDelta = Vector3.zero;
        m_inputHoldTimer = 0f;
        m_holdCompleted = false;

        UpdateTouchIndicator(startPos);
    }

    public void OnInput(Vector3 currPos)
    {
        // Example: moving from (100,100) to (103,104) gives a delta of (3,4) and adds 5 to the
        // total magnitude.
        m_lastInputPosition = m_currentPosition;
        m_currentPosition = currPos;
        // Time.deltaTime is scaled by Time.timeScale, so a paused game never reaches the hold
        // threshold.
        m_inputHoldTimer += Time.deltaTime;
        m_inputDelta = m_currentPosition - m_lastInputPosition;
        m_inputTotalDelta += m_inputDelta;

        // Detection runs only until a hold or drag starts; after that, the branches below just
        // forward the new position.
        if (!m_holdCompleted && m_objectUnderInput != null && m_currentDraggable == null && m_currentHoldable == null)
        {
            // Check if this object has an IHoldable component that bypasses the tap timer and can thus be processed as a hold action (which will always ignore the dragging threshold)
            IHoldable holdableHandler = m_objectUnderInput.GetComponentInParent<IHoldable>();
            // A hold can start only while total movement stays under the drag threshold.
            if (holdableHandler != null && m_inputTotalDelta.magnitude < m_inputManager.m_dragDistanceThreshold)
            {
                // Immediately begin the hold action and veto any drags
                if (holdableHandler.ShouldBypassTapTimer() || m_inputHoldTimer > m_inputManager.m_tapThresholdTime)
                {
                    m_currentHoldable = holdableHandler;
                    if (m_currentHoldable != null)
                    {
                        // Context menu entries keep the menu open; any other hold closes it.
                        if (!(m_currentHoldable is ContextMenuEntry))
                        {
                            m_inputManager.CloseContextMenu();
                        }

                        m_currentHoldable.OnHoldStart(m_currentPosition);
                    }

                    m_holdCompleted = true;
                }
            }

            // Check if it can be dragged and there is no hold action to do
            if (m_currentHoldable == null && m_inputTotalDelta.magnitude >= m_inputManager.m_dragDistanceThreshold)
            {
                m_currentDraggable = m_objectUnderInput.GetComponentInParent<IDraggable>();
                if (m_currentDraggable != null)
                {
                    if (!(m_currentDraggable is ContextMenuEntry))
                    {
                        m_inputManager.CloseContextMenu();
                    }

                    m_currentDraggable.OnDragStart(m_currentPosition);
                }
            }
        }
        else if (m_currentHoldable != null)
        {
            m_currentHoldable.OnHold(m_currentPosition);
        }
        else if (m_currentDraggable != null)
        {
            m_currentDraggable.OnDrag(m_currentPosition);
        }

        UpdateTouchIndicator(currPos);
    }

    public void OnInputUp(Vector3 currPos)
    {
        // Take the last known input position update priorly
        OnInput(currPos);

        bool closeContextMenu = true;
        if (m_currentHoldable != null)
        {
            m_currentHoldable.OnHoldEnd(m_currentPosition);

            if (m_currentHoldable is ContextMenuEntry)
            {
                closeContextMenu = false;
            }

            m_currentHoldable = null;
        }
        else if (m_currentDraggable != null)
        {
            m_currentDraggable.OnDragEnd(m_currentPosition);

            if (m_currentDraggable is ContextMenuEntry)
            {
                closeContextMenu = false;
            }

            m_currentDraggable = null;
        }
        // Last check for tap interactions
        else if (m_inputHoldTimer <= m_inputManager.m_tapThresholdTime && m_inputTotalDelta.magnitude < m_inputManager.m_dragDistanceThreshold)
        {
            bool playTapAudio = true;
            // Check for interaction with a world object 
            if (m_objectUnderInput != null)
            {
                // NOTE: We call all the ITappables on the object we are tapping on to allow for multiple
                //		effects of an object tap.
                if (m_worldObjectUnderInput != null)
                {
                    // Tapping a world object keeps the context menu open.
                    closeContextMenu = false;

                    // Only components on the world object's own GameObject are collected, not
                    // those on the child collider that was hit.
                    ITappable[] tappables = m_worldObjectUnderInput.GetComponents<ITappable>();
                    if (tappables != null && tappables.Length > 0)
                    {
                        for (int i = 0, tlen = tappables.Length; i < tlen; i++)
                        {
                            ITappable tappable = tappables[i];
                            // Any OnTapAudio suppresses the generic tap sound passed to
                            // HandleTapVFX.
                            if (tappable is OnTapAudio)
                            {
                                playTapAudio = false;
                            }
                            tappable.OnTap(m_currentPosition);
                        }
                    }
                }
                // Otherwise we are just perhaps tapping on a continue button or other kind of tap-able object
                else
                {
                    // Searched upward from the object that was hit.
                    ITappable tappableHandler = m_objectUnderInput.GetComponentInParent<ITappable>();
                    if (tappableHandler != null)
                    {
                        if (tappableHandler is ContextMenuEntry)
                        {
                            closeContextMenu = false;
                        }

                        if (tappableHandler is OnTapAudio)
                        {
                            playTapAudio = false;
                        }

                        tappableHandler.OnTap(m_currentPosition);
                    }
                }

                // Also reached for UI hits, where the world object is null and the UI flag is set.
                m_inputManager.HandleSelectedActorInteractionWithObject(m_worldObjectUnderInput, m_currentPosition, m_inputIsOverUI);
            }
            // Check if tapping on the ground
            else
            {
                m_inputManager.HandleSelectedActorInteractionWIthPos(m_currentPosition);
            }

            // No tap effect is shown over UI.
            if (!m_inputIsOverUI)
            {
                m_inputManager.HandleTapVFX(m_currentPosition, playTapAudio);
            }
        }

        if (closeContextMenu)
        {
            m_inputManager.CloseContextMenu();
        }

        Reset();
    }

    protected void UpdateTouchIndicator(Vector3 inputPos)
    {
        // Create touch indicator if its not created yet. Needs to be done here so the indicator becomes a child of the UI Manager
        if (m_inputManager.m_showTouchIndicators && m_touchIndicatorUI == null)
        {
            m_touchIndicatorUI = GameObject.Instantiate(m_inputManager.m_touchIndicatorPrefab);
            m_touchIndicatorUI.transform.SetParent(UIManager.Instance.transform);
            // SetParent keeps the world transform by default, so local scale and position are set
            // again under the UI manager.
            m_touchIndicatorUI.transform.localScale = Vector3.one;
            m_touchIndicatorUI.transform.localPosition = Vector3.zero;
        }

        if (m_touchIndicatorUI != null)
        {
            // Turning m_showTouchIndicators off hides an existing indicator without destroying it.
            m_touchIndicatorUI.SetActive(m_inputManager.m_showTouchIndicators);
            m_touchIndicatorUI.transform.position = inputPos;
        }
    }

    public void Reset()
    {
        m_uiUnderInput.Clear();
        m_objectUnderInput = null;
        m_worldObjectUnderInput = null;
        m_currentDraggable = null;
        m_currentHoldable = null;
        m_inputHoldTimer = 0f;
        m_updatedThisFrame = false;

        if (m_touchIndicatorUI != null)
        {
            m_touchIndicatorUI.SetActive(false);
        }
    }

    private void UpdateUIInput(Vector3 screenPos)
    {
        // Replaces the list; Reset clears whichever list is current.
        m_uiUnderInput = m_inputManager.RaycastGraphics(screenPos);
    }

    private void UpdateObjectUnderInput(Vector3 inputPos)
    {
        UpdateUIInput(inputPos);

        // Ignore other types of input if this input is over the UI
        if (m_inputIsOverUI)
        {
            // When ui is under the input only care about the top element
            m_objectUnderInput = m_uiUnderInput[0].gameObject;
        }
        else
        {
            // Raycast into the scene for other non-UI types (note: ignore hits if the hit object is blocked by the UI)
            Ray ray = Camera.main.ScreenPointToRay(inputPos);
            RaycastHit hit;

            // UI-layer colliders win and leave m_worldObjectUnderInput null, so a tap goes to the
            // ITappable search.
            if (Physics.Raycast(ray, out hit, float.PositiveInfinity, Utils.kUIOnlyLayerMask))
            {
                // Hit a UI object
                m_objectUnderInput = hit.collider.gameObject;
                return;
            }

            if (Physics.Raycast(ray, out hit, float.PositiveInfinity, Utils.kSelectionLayerMask))
            {
                // Hit an in-game object
                m_objectUnderInput = hit.collider.gameObject;
                m_worldObjectUnderInput = m_objectUnderInput.GetComponentInParent<BaseWorldObject>();
            }

            // We use a sphere cast to aid with selection of objects (fat fingering and mouse polling too slow)
            if (m_worldObjectUnderInput == null && Physics.SphereCast(ray, m_inputManager.m_selectionRadius, out hit, float.PositiveInfinity, Utils.kSelectionLayerMask))
            {
                m_objectUnderInput = hit.collider.gameObject;
                m_worldObjectUnderInput = m_objectUnderInput.GetComponentInParent<BaseWorldObject>();
            }
        }
    }
}
