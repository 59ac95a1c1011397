using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Root title menu overlay.  Main set of options that get displayed along with
/// sub overlays that show when toggling between each option.
/// </summary>
public class BaseTitleOverlay : SequenceOverlay, IDeviceOrientationHandler
{
    [Tooltip("Overlay that displays the main menu")]
    public BaseUIOverlay m_titleMenuOverlay;

    [Tooltip("Back button overlay to go back to the menu")]
    public BaseUIOverlay m_backButtonOverlay;

    [Tooltip("List representing the layering order of each sub overlay")]
    public BaseUIOverlay[] m_subOverlays;

    [Tooltip("Animator responsible for animating the Woorld logo between screen orientation")]
    public Animator m_animator;

    /// <summary>
    /// This is the sub overlay in focus. It is null while the title overlay is hidden, and the back
    /// button then does nothing beyond its audio.
    /// </summary>
    protected BaseUIOverlay m_activeSubOverlay;

    [Tooltip("Time in seconds to stagger transitioning sub overlays in")]
    public float m_subOverlayTransitionInStep = 0.25f;

    [Tooltip("Time in seconds to stagger transitioning sub overlays out")]
    public float m_subOverlayTransitionOutStep = 0.1f;

    private void Awake()
    {
        if (m_animator == null)
        {
            m_animator = GetComponent<Animator>();
        }

        // The handler runs on every chunk count change, but it only clears the mesh while the
        // overlay is shown.
        GameplayEventManager.Register(GameplayEventId.TangoDynamicMeshChunkCountChanged, OnChunkCountChange);
    }

    /// <summary>
    /// This runs every frame while the component is active. It removes any world objects and
    /// empties the dynamic mesh, so none of either persists while the title screen is active.
    /// </summary>
    private void Update()
    {
        // Clear Tango Stuff.
        if (BaseWorldObject.AllWorldObjects.Count > 0)
        {
            // Make sure Tango off device world saves no longer get used.
            TangoWoorldSaveManager.Instance.ClearAllWorldObjects();
        }
        
        if (TangoAccessor.Instance != null && TangoAccessor.Instance.TangoDynamicMesh != null)
        {
            TangoAccessor.Instance.TangoDynamicMesh.Clear();
        }
    }

    /// <summary>
    /// Show the overlay and main menu.  On an instant transition, all other sub overlays get shown.
    /// Otherwise, they will stagger into existence.
    /// </summary>
    public override void Show(bool optInstant = false, float optDelay = 0.0f)
    {
        // A repeat Show is ignored, so the stagger coroutine cannot run twice.
        if (m_isShown)
        {
            return;
        }

        TangoAccessor.Instance.TangoDynamicMesh.Clear();

        // The object is activated before the orientation swap, because the swap skips the animator
        // while it is inactive in the hierarchy.
        gameObject.SetActive(true);

        if (UIManager.Instance.m_isLandscapeMode)
        {
            SwapToLandscape();
        }
        else
        {
            SwapToPortrait();
        }

        // Since not actively the sub menu, hide its content.
        HideSubOverlayContents();

        // An instant show brings all sub overlays in at once. Otherwise the coroutine staggers
        // them and calls base.Show itself.
        if (optInstant)
        {
            // Show main menu content.
            m_titleMenuOverlay.ShowContent();

            // Show all other sub overlays.
            int length = m_subOverlays.Length;
            for (int i = 0; i < length; ++i)
            {
                m_subOverlays[i].Show(optInstant, 0.0f);
            }

            m_activeSubOverlay = m_titleMenuOverlay;

            base.Show(optInstant, optDelay);
        }
        else
        {
            StartCoroutine(ShowSubOverlays(optDelay));
        }

        // The title menu is marked active right away, even while the staggered show is still
        // running.
        m_activeSubOverlay = m_titleMenuOverlay;

        TangoWoorldSaveManager.Instance.SaveHasViewedTitleOverlay();
    }

    /// <summary>
    /// Hide overlay.  On an instant transition, immediately hides all sub overlays.
    /// Otherwise, stagger exit transition.
    /// </summary>
    public override void Hide(bool optInstant = false)
    {
        if (!m_isShown)
        {
            return;
        }

        if (optInstant)
        {
            HideSubOverlayContents();
            int length = m_subOverlays.Length;

            // Hide all other sub overlays.
            for (int i = 0; i < length; ++i)
            {
                m_subOverlays[i].Hide(optInstant);
            }

            base.Hide(optInstant);
        }
        else
        {
            StartCoroutine(HideSubOverlays());
        }

        // The active overlay is cleared at once, even while the staggered hide runs, so back
        // presses do nothing beyond their audio.
        m_activeSubOverlay = null;
    }

    /// <summary>
    /// Sequence to show the title overlay, sub overlays, and main menu.
    /// </summary>
    /// <returns></returns>
    private IEnumerator ShowSubOverlays(float optDelay = 0.0f)
    {
        HideSubOverlayContents();

        // Show main menu content.
        m_titleMenuOverlay.ShowContent();

        m_backButtonOverlay.Hide(false);

        // Show overlay.
        base.Show(false, optDelay);
        // With a 0.4 s transition time and a 0.25 s step, three sub overlays start at 0.45 s, 0.70
        // s and 0.95 s. Each is also held back by optDelay.
        yield return new WaitForSeconds(m_transitionTime * 0.5f);
        
        // Transition in sub overlays starting with the last overlay.
        for (int i = m_subOverlays.Length - 1; i >= 0; --i)
        {
            yield return new WaitForSeconds(m_subOverlayTransitionInStep);
            m_subOverlays[i].Show(false, optDelay);
        }
    }

    /// <summary>
    /// Sequence to show a sub overlay and move it to the front.
    /// </summary>
    /// <returns></returns>
    /// <param name="subOverlayToShow">Sub overlay to move to the front.</param>
    public IEnumerator ShowSubOverlay(BaseUIOverlay subOverlayToShow)
    {
        HideSubOverlayContents();
        m_activeSubOverlay = subOverlayToShow;
        m_activeSubOverlay.ShowContent();
        // Sub overlays in front slide out to half the screen width (height in portrait) plus 25.
        // For example, at width 1920 the X positions are 985, 1035, 1060 and so on.
        float toPos = UIManager.Instance.RectTransform.rect.width;

        if (!UIManager.Instance.m_isLandscapeMode)
        {
            toPos = UIManager.Instance.RectTransform.rect.height;
        }

        toPos *= 0.5f;
        toPos += 25.0f;

        // Only overlays at lower indices than the chosen one move, stopping after the one just
        // before it. If the chosen one is not found above index 0, every sub overlay but the last
        // moves.
        for (int i = 0, length = m_subOverlays.Length - 1; i < length; ++i)
        {
            BaseUIOverlay subOverlay = m_subOverlays[i];
            TransitionTo(subOverlay.gameObject, toPos, subOverlay.m_transitionTime, subOverlay.m_hideEaseType);

            if (m_subOverlays[i + 1] == m_activeSubOverlay)
            {
                break;
            }

            yield return new WaitForSeconds(m_subOverlayTransitionOutStep);
            toPos += 50.0f / (i + 1);
        }

        // The back button appears as soon as the last slide starts, because the break skips the
        // final wait.
        m_backButtonOverlay.Show(false);
    }

    /// <summary>
    /// Sequence to hide the title overlay, sub overlays, and main menu.
    /// </summary>
    /// <returns></returns>
    private IEnumerator HideSubOverlays()
    {
        m_backButtonOverlay.Hide(false);

        // Overlays hide front to back with a step between each. base.Hide runs only after the last
        // one has started.
        for (int i = 0, length = m_subOverlays.Length; i < length; ++i)
        {
            m_subOverlays[i].Hide(false);
            yield return new WaitForSeconds(m_subOverlayTransitionOutStep);
        }

        base.Hide(false);
    }

    /// <summary>
    /// Hide all sub overlay content except the menu overlay.
    /// </summary>
    public void HideSubOverlayContents()
    {
        // Hides all sub overlay content but the main menu, which should always be showing.
        for (int i = 1, length = m_subOverlays.Length; i < length; ++i)
        {
            m_subOverlays[i].HideContent();
        }
    }

    /// <summary>
    /// Sequence to bring the title menu to focus.
    /// </summary>
    /// <returns></returns>
    public IEnumerator ShowTitleMenu()
    {
        m_backButtonOverlay.Hide(false);

        for (int i = 0, length = m_subOverlays.Length; i < length; ++i)
        {
            BaseUIOverlay subOverlay = m_subOverlays[i];
            // All sub overlays slide back to X 0 together, using their show ease.
            TransitionTo(subOverlay.gameObject, 0.0f, subOverlay.m_transitionTime, subOverlay.m_showEaseType);
        }

        // Contents are hidden only after the title menu's transition time, so they stay visible
        // while sliding back.
        yield return new WaitForSeconds(m_titleMenuOverlay.m_transitionTime);
        HideSubOverlayContents();
        m_activeSubOverlay = m_titleMenuOverlay;
    }

    #region Button Actions
    /// <summary>
    /// Set title menu back into focus.
    /// </summary>
    public void OnBackPressed()
    {
        StartCoroutine(ShowTitleMenu());
    }
    #endregion // Button Actions

    #region Transitions
    /// <summary>
    /// Moves an object to a specific X position.
    /// </summary>
    /// <param name="obj">Object to move.</param>
    /// <param name="toPos">X position to move to.</param>
    /// <param name="time">Time in seconds of the transition.</param>
    private void TransitionTo(GameObject obj, float toPos, float time, LeanTweenType easeType)
    {
        // The 0.01 s delay matches the delay BaseUIOverlay uses for its own tweens.
        LeanTween.moveLocalX(obj, toPos, time).setDelay(0.01f).setEase(easeType);
    }
    #endregion // Transitions

    #region Gameplay Event Methods
    public void OnChunkCountChange(object obj)
    {
        // Clear Tango Stuff.
        if (m_isShown && (TangoAccessor.Instance.TangoDynamicMesh != null))
        {
            TangoAccessor.Instance.TangoDynamicMesh.Clear();
        }
    }
    #endregion Gameplay Event Methods

    public void SwapToPortrait(bool optInstant = false)
    {
        // The swap is skipped while the animator is inactive. Show applies the orientation again
        // after activating the object.
        if (m_animator.gameObject.activeInHierarchy)
        {
            m_animator.SetBool("Vertical", false);
        }
    }

    public void SwapToLandscape(bool optInstant = false)
    {
        if (m_animator.gameObject.activeInHierarchy)
        {
            m_animator.SetBool("Vertical", true);
        }
    }

    #region SequenceOverlay Methods
    public override void OnDeviceBackButtonPressed()
    {
        // The base call plays the interaction audio even when nothing else happens.
        base.OnDeviceBackButtonPressed();
    
        // Nothing to do while no sub overlay is active.
        if (m_activeSubOverlay == null)
        {
            return;
        }
        
        // Quit game on device if we are on title menu overlay.
        if (m_activeSubOverlay == m_titleMenuOverlay)
        {
            OnDeviceBackButtonPressedOnMainMenu();
        }
        else
        {
            OnBackPressed();
        }
    }
    #endregion // SequenceOverlay Methods

    /// <summary>
    /// Override this to modify back button functionality when on device back button pressed on the main menu, which by default, quits the game.
    /// </summary>
    public virtual void OnDeviceBackButtonPressedOnMainMenu()
    {
        Application.Quit();
    }
}
