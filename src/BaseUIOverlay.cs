/*
 * Moves a UI object into or out of view with LeanTween, either sliding it in from a screen edge or
 * shrinking it from double size, and tracks whether it is shown or mid-transition. Show and Hide
 * first cancel any tween running on the object. They then either snap straight to the end state
 * and call OnShown or OnHidden at once, or start a tween whose start callback plays audio and
 * whose completion callback sets the flags. OnHidden deactivates the game object, and Show turns
 * it back on. ShowSelf and HideSelf go through UIManager instead, and the content container is
 * switched separately by ShowContent and HideContent.
 */
using UnityEngine;

/// <summary>
/// Base class responsible for transitioning Unity game objects' rect transforms in and out of view.
/// </summary>
public class BaseUIOverlay : MonoBehaviour
{
    /// <summary>
    /// Transition types for transition an object in or out of existance.
    /// </summary>
    public enum TransitionDirection
    {
        /// <summary>
        /// Custom matches no case in the switches of Show and Hide, so for it the animated paths
        /// start no tween and set no position.
        /// </summary>
        Top = 0,
        Bottom,
        Center,
        Custom,
        Left,
        Right
    }

    /// <summary>
    /// Duration of every show and hide tween here; other overlays also read it, for example to time
    /// the stagger of sub overlays.
    /// </summary>
    [Tooltip("Time in seconds that it should take to transition this overlay in or out")]
    public float m_transitionTime = 0.4f;

    [Tooltip("How this overlay should animate its transition in")]
    public TransitionDirection m_showTransitionDirection;

    [Tooltip("The easing function to use when transitioning this overlay in")]
    public LeanTweenType m_showEaseType = LeanTweenType.easeSpring;

    [Tooltip("The audio event to play when this overlay transitions in")]
    public AudioEventData m_showAudioEventData;

    [Tooltip("Whether or not to stop all music when this overlay transitions in")]
    public bool m_stopAllMusicOnShow = false;

    [Tooltip("How this overlay should animate its transition out")]
    public TransitionDirection m_hideTransitionDirection;

    [Tooltip("The easing function to use when transitioning this overlay out")]
    public LeanTweenType m_hideEaseType = LeanTweenType.easeInOutSine;

    [Tooltip("The audio event to play when this overlay transitions out")]
    public AudioEventData m_hideAudioEventData;

    [Tooltip("Whether or not to use the generic background panel when shown using the UIManager")]
    public bool m_usesBackground = false;

    [Tooltip("Whether or not this overlay should hide the game hud when shown using the UIManager")]
    public bool m_shouldHideHUD = true;

    [Tooltip("Whether or not this overlay should hide the menu button when shown using the UIManager")]
    public bool m_shouldHideMenuButton = true;

    [Tooltip("Parent game object for elements that should be shown after the overlay is fully shown and hidden before the overlay transitions out")]
    public GameObject m_contentContainer;

    /// <summary>
    /// Set only in OnShown and OnHidden, so it stays false during a show tween and true during a
    /// hide tween until the completion callback runs.
    /// </summary>
    protected bool m_isShown;
    /// <summary>
    /// True from the start of an animated Show or Hide until OnShown or OnHidden runs; instant
    /// transitions never set it.
    /// </summary>
    protected bool m_isTransitioning = false;

    public bool IsShown
    {
        get
        {
            return m_isShown;
        }
    }

    public bool IsTransitioning
    {
        get
        {
            return m_isTransitioning;
        }
    }

    /// <summary>
    /// Stays -1 until the first show audio plays, then holds the id AudioManager returned, so a
    /// music event can be checked before it is replayed.
    /// </summary>
    protected int m_showAudioEventId = -1;

    /// <summary>
    /// Show overlay.
    /// </summary>
    /// <param name="optInstant">Whether or not to transition this overlay in instantly.</param>
    public virtual void Show(bool optInstant = false, float optDelay = 0.0f)
    {
        // Override this to specify show behaviour.
        LeanTween.cancel(gameObject);
        // OnHidden deactivates the object, so each Show has to turn it back on before positioning
        // or tweening it.
        gameObject.SetActive(true);

        if (optInstant)
        {
            // An instant show snaps to the centre at full scale, keeps z and marks the overlay
            // shown at once; no show audio plays, because OnShowTransitionStart is only a tween
            // start callback.
            transform.localPosition = new Vector3(0.0f, 0.0f, transform.localPosition.z);
            transform.localScale = Vector3.one;
            OnShown();
        }
        else
        {
            // Set before the tween so that IsTransitioning already reads true during the 0.01 s
            // start delay and any optDelay.
            m_isTransitioning = true;

            switch (m_showTransitionDirection)
            {
                case TransitionDirection.Top:
                    transform.localScale = Vector3.one;
                    // The object starts one full canvas height above the centre. For example, on a
                    // canvas 1920 tall it starts at y = 1920 and slides to y = 0 after 0.01 +
                    // optDelay seconds.
                    transform.localPosition = new Vector3(0.0f, UIManager.Instance.RectTransform.rect.height, transform.localPosition.z);
                    LeanTween.moveLocalY(gameObject, 0.0f, m_transitionTime).setDelay(0.01f + optDelay).setEase(m_showEaseType).setOnStart(OnShowTransitionStart).setOnComplete(OnShown);
                    break;

                case TransitionDirection.Bottom:
                    transform.localScale = Vector3.one;
                    transform.localPosition = new Vector3(0.0f, -UIManager.Instance.RectTransform.rect.height, transform.localPosition.z);
                    LeanTween.moveLocalY(gameObject, 0.0f, m_transitionTime).setDelay(0.01f + optDelay).setEase(m_showEaseType).setOnStart(OnShowTransitionStart).setOnComplete(OnShown);
                    break;

                case TransitionDirection.Center:
                    transform.localPosition = new Vector3(0.0f, 0.0f, transform.localPosition.z);
                    // The object starts centred at twice its size and scales down to 1. Hide
                    // reverses this by growing it back to 2.
                    transform.localScale = Vector3.one * 2.0f;
                    LeanTween.scale(gameObject, Vector3.one, m_transitionTime).setDelay(0.01f + optDelay).setEase(m_showEaseType).setOnStart(OnShowTransitionStart).setOnComplete(OnShown);
                    break;

                case TransitionDirection.Left:
                    transform.localScale = Vector3.one;
                    // The object starts one canvas width to the left (negative x) with y = 0;
                    // Right mirrors this with positive x.
                    transform.localPosition = new Vector3(-UIManager.Instance.RectTransform.rect.width,
                        0.0f, transform.localPosition.z);
                    LeanTween.moveLocalX(gameObject, 0.0f, m_transitionTime).setDelay(0.01f + optDelay).setEase(m_showEaseType).setOnStart(OnShowTransitionStart).setOnComplete(OnShown);
                    break;

                case TransitionDirection.Right:
                    transform.localScale = Vector3.one;
                    transform.localPosition = new Vector3(UIManager.Instance.RectTransform.rect.width,
                        0.0f, transform.localPosition.z);
                    LeanTween.moveLocalX(gameObject, 0.0f, m_transitionTime).setDelay(0.01f + optDelay).setEase(m_showEaseType).setOnStart(OnShowTransitionStart).setOnComplete(OnShown);
                    break;
            }
        }
    }

    protected virtual void OnShowTransitionStart()
    {
        // Music is stopped before this overlay's own show audio is chosen, so a music show event
        // here can replace whatever was playing.
        if (m_stopAllMusicOnShow)
        {
            AudioManager.Instance.StopAllMusic();
        }

        if (m_showAudioEventData != null)
        {
            // For music, the event is not started again while the stored id is still playing, so
            // re-showing the overlay does not restart the track; non-music events play on every
            // show.
            if (m_showAudioEventData.m_isMusic)
            {
                if (AudioManager.Instance.IsPlaying(m_showAudioEventId))
                {
                    return;
                }
            }

            m_showAudioEventId = AudioManager.Instance.Play(m_showAudioEventData);
        }
    }

    protected virtual void OnShown()
    {
        // Subclasses extend this and call the base, which clears the transition flag and marks the
        // overlay shown.
        m_isTransitioning = false;
        m_isShown = true;
    }

    /// <summary>
    /// Hide overlay.
    /// </summary>
    /// <param name="optInstant">Whether or not to transition this overlay out instantly.</param>
    public virtual void Hide(bool optInstant = false)
    {
        // Override this to specify hide behaviour.
        LeanTween.cancel(gameObject);

        if (optInstant)
        {
            // An instant hide jumps to the off-screen end position without a tween. Top and Bottom
            // keep the current x, and Left and Right keep the current y, whereas Show zeroes the
            // other axis.
            switch (m_hideTransitionDirection)
            {
                case TransitionDirection.Top:
                    transform.localPosition = new Vector3(transform.localPosition.x, UIManager.Instance.RectTransform.rect.height,
                        transform.localPosition.z);
                    break;

                case TransitionDirection.Bottom:
                    transform.localPosition = new Vector3(transform.localPosition.x, -UIManager.Instance.RectTransform.rect.height,
                        transform.localPosition.z);
                    break;

                case TransitionDirection.Center:
                    transform.localPosition = new Vector3(transform.localPosition.x, 0.0f, transform.localPosition.z);
                    transform.localScale = Vector3.one * 2.0f;
                    break;

                case TransitionDirection.Left:
                    transform.localPosition = new Vector3(-UIManager.Instance.RectTransform.rect.width,
                        transform.localPosition.y, transform.localPosition.z);
                    break;

                case TransitionDirection.Right:
                    transform.localPosition = new Vector3(UIManager.Instance.RectTransform.rect.width,
                        transform.localPosition.y, transform.localPosition.z);
                    break;
            }

            OnHidden();
        }
        else
        {
            // Animated hides tween from wherever the object currently is, after a fixed 0.01 s
            // delay; no extra delay can be passed in, unlike Show.
            m_isTransitioning = true;

            switch (m_hideTransitionDirection)
            {
                case TransitionDirection.Top:
                    LeanTween.moveLocalY(gameObject, UIManager.Instance.RectTransform.rect.height, m_transitionTime).setDelay(0.01f).setEase(m_hideEaseType).setOnStart(OnHideTransitionStart).setOnComplete(OnHidden);
                    break;

                case TransitionDirection.Bottom:
                    LeanTween.moveLocalY(gameObject, -UIManager.Instance.RectTransform.rect.height, m_transitionTime).setDelay(0.01f).setEase(m_hideEaseType).setOnStart(OnHideTransitionStart).setOnComplete(OnHidden);
                    break;

                case TransitionDirection.Center:
                    LeanTween.scale(gameObject, Vector3.one * 2.0f, m_transitionTime).setDelay(0.01f).setEase(m_hideEaseType).setOnStart(OnHideTransitionStart).setOnComplete(OnHidden);
                    break;

                case TransitionDirection.Left:
                    LeanTween.moveLocalX(gameObject, -UIManager.Instance.RectTransform.rect.width,
                        m_transitionTime).setDelay(0.01f).setEase(m_hideEaseType).setOnStart(OnHideTransitionStart).setOnComplete(OnHidden);
                    break;

                case TransitionDirection.Right:
                    LeanTween.moveLocalX(gameObject, UIManager.Instance.RectTransform.rect.width,
                        m_transitionTime).setDelay(0.01f).setEase(m_hideEaseType).setOnStart(OnHideTransitionStart).setOnComplete(OnHidden);
                    break;
            }
        }
    }

    protected virtual void OnHideTransitionStart()
    {
        // The hide audio plays on every hide; unlike the show audio, there is no music check and
        // no id is stored.
        if (m_hideAudioEventData != null)
        {
            AudioManager.Instance.Play(m_hideAudioEventData);
        }
    }

    protected virtual void OnHidden()
    {
        // Deactivating here keeps the overlay off until the next Show, and it only happens once
        // the hide has fully finished.
        m_isTransitioning = false;
        m_isShown = false;
        gameObject.SetActive(false);
    }

    [ContextMenu("ShowSelf")]
    public virtual void ShowSelf(bool optHideLastInstant = false, bool optShowNextInstant = false)
    {
        // UIManager decides which overlay is current and how the previous one is hidden;
        // ContextMenu also lets this be triggered from the inspector.
        UIManager.Instance.ShowOverlay(this, optHideLastInstant, optShowNextInstant);
    }

    [ContextMenu("HideSelf")]
    public virtual void HideSelf(bool optInstant = false)
    {
        // Does nothing unless this overlay is UIManager's current one, so it cannot hide some
        // other overlay by mistake.
        if (UIManager.Instance.CurrentOverlay == this)
        {
            UIManager.Instance.HideOverlay(optInstant);
        }
    }

    /// <summary>
    /// Shows this overlay's content container.
    /// </summary>
    public virtual void ShowContent()
    {
        // The container is optional; without one, ShowContent and HideContent do nothing.
        if (m_contentContainer != null)
        {
            m_contentContainer.SetActive(true);
        }
    }

    /// <summary>
    /// Hides this overlay's content container.
    /// </summary>
    public virtual void HideContent()
    {
        if (m_contentContainer != null)
        {
            m_contentContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Called when device back button pressed while this overlay is showing.  Plays the generic interaction audio by default.
    /// </summary>
    public virtual void OnDeviceBackButtonPressed()
    {
        // Overrides call this base method first so that the generic interaction sound still plays
        // before their own back handling.
        Game.Instance.PlayGenericInteractionAudioEvent();
    }
}
