using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using I2.Loc;

/// <summary>
/// Collection of buttons used by the default menu, provides taps and also displays 
/// text via the old text bubble animation
/// </summary>
public class MenuButton : UnityEventButton
{
    /// <summary>
    /// Easing function to use when transitioning the text bubble in or out
    /// </summary>
    [Tooltip("Easing function to use when transitioning the text bubble in or out")]
    public LeanTweenType m_textTransitionTween = LeanTweenType.easeInOutSine;

    /// <summary>
    /// The time in seconds it takes to animate the text bubble appear or disappearing
    /// </summary>
    [Tooltip("The time in seconds it takes to animate the text bubble appear or disappearing")]
    public float m_textTransitionTime = 0.5f;

    /// <summary>
    /// Parent object that contains all the UI elements that make up the menu's text bubble
    /// </summary>
    [Tooltip("Parent object that contains all the UI elements that make up the menu's text bubble")]
    public GameObject m_textGroup;

    /// <summary>
    /// Text UI element where the menu's dialog will appear
    /// </summary>
    [Tooltip("Text UI element where the menu's dialog will appear")]
    public Text m_text;

    /// <summary>
    /// Total time in seconds that it will take for text to fully appear in the dialog text box
    /// </summary>
    [Tooltip("Total time in seconds that it will take for text to fully appear in the dialog text box")]
    public float m_textLoadInTime = 1;

    /// <summary>
    /// The image component of the menu that intercepts inputs
    /// </summary>
    [Tooltip("The image component of the menu that intercepts inputs")]
    public Image m_raycastTarget;

    /// <summary>
    /// The audio event to play when the text bubble appears
    /// </summary>
    [Tooltip("The audio event to play when the text bubble appears")]
    public AudioEventData m_textBubbleShowAudioEventData;

    /// <summary>
    /// The audio event to play when dialog is transitioning into the text bubble
    /// </summary>
    [Tooltip("The audio event to play when dialog is transitioning into the text bubble")]
    public AudioEventData m_textTransitionInAudioEventData;

    /// <summary>
    /// The audio event to play when the text bubble disappears
    /// </summary>
    [Tooltip("The audio event to play when the text bubble disappears")]
    public AudioEventData m_textBubbleHideAudioEventData;

    /// <summary>
    /// The image component that holds the menu button icon
    /// </summary>
    [Tooltip("The image component that holds the menu button icon")]
    public Image m_buttonImage;

    /// <summary>
    /// The default sprite to display while the menu is not talking
    /// </summary>
    [Tooltip("The default sprite to display while the menu is not talking")]
    public Sprite m_defaultFace;

    /// <summary>
    /// The sprite frames to animate the menu talking
    /// </summary>
    [Tooltip("The sprite frames to animate the menu talking")]
    public Sprite[] m_talkFrames;

    /// <summary>
    /// The amount of time to play all the talking frames
    /// </summary>
    [Tooltip("The amount of time to play all the talking frames")]
    public float m_talkAnimationFrameTime = 0.1f;

    protected string m_displayText;
    protected string m_currentTermKey;
    protected Coroutine m_loadInTextCoroutine;
    protected bool m_isLoadingInText;

    private void Awake()
    {
        // The text bubble starts hidden until ShowText is called.
        m_textGroup.SetActive(false);
        // Falls back to an Image on this object when none is assigned.
        if (m_raycastTarget == null)
        {
            m_raycastTarget = GetComponent<Image>();
        }
    }

    public override void OnTap(Vector3 inputPos)
    {
        HideText();

        // With interaction disabled, the tap skips the base audio and keeps only the scale
        // feedback. HideText still runs when that feedback ends.
        if (m_raycastTarget.raycastTarget)
        {
            base.OnTap(inputPos);
        }
        else
        {
            StartCoroutine(HandleTapFeedback());
        }
    }

    /// <summary>
    /// The text is a localization term key. The key itself is shown when it has no translation.
    /// </summary>
    public void ShowText(string text, bool optInstant = false)
    {
        if (m_textBubbleShowAudioEventData != null)
        {
            AudioManager.Instance.Play(m_textBubbleShowAudioEventData);
        }

        m_currentTermKey = text;
        string translation = LocalizationManager.GetTermTranslation(m_currentTermKey);
        if (string.IsNullOrEmpty(translation))
        {
            translation = m_currentTermKey;
        }

        // Repeating the same text while it is still typing in does not restart the animation.
        if (m_isLoadingInText && translation == m_displayText)
        {
            return;
        }

        m_isLoadingInText = true;
        m_displayText = translation;
        m_textGroup.SetActive(true);

        if (m_loadInTextCoroutine != null)
        {
            StopCoroutine(m_loadInTextCoroutine);
        }

        m_text.text = string.Empty;
        LeanTween.cancel(gameObject);

        // The instant path shows the full text at full bubble scale, with no typing or talk
        // animation.
        if (optInstant)
        {
            m_isLoadingInText = false;
            m_text.text = m_displayText;
            m_textGroup.transform.localScale = Vector3.one;
            m_buttonImage.sprite = m_defaultFace;
        }
        else
        {
            m_text.text = string.Empty;
            m_textGroup.transform.localScale = Vector3.zero;
            // The animated path grows the bubble from zero, and OnShowComplete then starts typing
            // the text.
            LeanTween.scale(m_textGroup, Vector3.one, m_textTransitionTime).setEase(m_textTransitionTween).setOnComplete(OnShowComplete);
        }
    }

    public void OnLocalizationChange()
    {
        // Re-shows the current term so the new language's translation is displayed.
        Localize.MainTranslation = string.Empty;
        if (!string.IsNullOrEmpty(m_currentTermKey))
        {
            ShowText(m_currentTermKey, false);
        }
    }

    protected void OnShowComplete()
    {
        if (m_loadInTextCoroutine != null)
        {
            StopCoroutine(m_loadInTextCoroutine);
        }
        m_loadInTextCoroutine = StartCoroutine(LoadInText());
    }

    protected IEnumerator LoadInText()
    {
        // Empty text ends at once, which also keeps the per-character step below from dividing by
        // zero.
        if (string.IsNullOrEmpty(m_displayText))
        {
            m_isLoadingInText = false;
            yield break;
        }

        if (m_textTransitionInAudioEventData != null)
        {
            AudioManager.Instance.Play(m_textTransitionInAudioEventData);
        }

        m_text.text = string.Empty;
        // This is the seconds per character. A 1s load time over 20 characters gives 0.05s each.
        float textTimeStep = m_textLoadInTime / m_displayText.Length;
        int textIndex = 0;
        float textTimer = 0;

        // The talk animation outlasts typing by 0.75s. It is not tracked, so stopping the load-in
        // coroutine does not stop it.
        StartCoroutine(PlayTalkAnimation(m_textLoadInTime + 0.75f));
        while (textIndex < m_displayText.Length)
        {
            // At most one character is added per frame, so at low frame rates typing takes longer
            // than m_textLoadInTime.
            textTimer -= Time.deltaTime;
            if (textTimer <= 0)
            {
                textTimer += textTimeStep;
                m_text.text += m_displayText[textIndex];
                textIndex++;
            }
            yield return new WaitForEndOfFrame();
        }

        m_isLoadingInText = false;
    }

    /// <summary>
    /// Activates the "menu button talking" sprite animation for a particular time length
    /// </summary>
    /// <param name="time">Time in seconds to animate the buttons during</param>
    public IEnumerator PlayTalkAnimation(float time)
    {
        float timer = 0;
        while (timer < time)
        {
            // At 0.35s with a 0.1s frame time this is frame 3, which wraps to 0 with 3 frames. An
            // empty m_talkFrames makes the modulo throw.
            int frame = Mathf.FloorToInt(timer / m_talkAnimationFrameTime) % m_talkFrames.Length;
            m_buttonImage.sprite = m_talkFrames[frame];
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        m_buttonImage.sprite = m_defaultFace;
    }

    public void HideText()
    {
        // Clearing the key stops a later localization change from re-showing this text.
        m_currentTermKey = string.Empty;
        m_isLoadingInText = false;
        if (m_textBubbleHideAudioEventData != null)
        {
            AudioManager.Instance.Play(m_textBubbleHideAudioEventData);
        }

        // The bubble is deactivated only after it has scaled out.
        LeanTween.scale(m_textGroup, Vector3.zero, m_textTransitionTime).setEase(m_textTransitionTween).setOnComplete(() =>
            {
                m_textGroup.SetActive(false);
            });

        m_buttonImage.sprite = m_defaultFace;
    }

    /// <summary>
    /// Any text still showing is hidden once tap feedback ends.
    /// </summary>
    protected override void OnTapFeedbackComplete()
    {
        base.OnTapFeedbackComplete();
        HideText();
    }

    public void SetAllowInteraction(bool allowed)
    {
        m_raycastTarget.raycastTarget = allowed;
    }
}
