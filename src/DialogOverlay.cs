using I2.Loc;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Overlay of slot-indexed dialog bubbles. Each bubble has an optional subtitle, and a tap
/// indicator closes the dialog.
/// </summary>
public class DialogOverlay : BaseUIOverlay
{
    [Tooltip("Image components for each text bubble")]
    public RawImage[] m_dialogImages;
    [Tooltip("Text components for each text bubble's localization subtitle")]
    public Text[] m_translationTexts;
    [Tooltip("Button for close the dialog")]
    public BaseButton m_tapIndicator;
    [Tooltip("Text component for the tap indicator's localization subtitle")]
    public Text m_tapTranslationText;
    [Tooltip("Audio event to play when the tap indicator appears")]
    public AudioEventData m_tapIndicatorShowAudioEventData;

    protected bool m_bUpdateLocalization;
    /// <summary>
    /// Holds the last term shown in each slot so subtitles can be translated again on a language
    /// change. The index matches the m_dialogImages slot.
    /// </summary>
    protected string[] m_translationTerms = new string[4];

    public override void Show(bool optInstant = false, float optDelay = 0f)
    {
        // hide all images first
        for (int i = 0, l = m_dialogImages.Length; i < l; ++i)
        {
            // All bubbles start hidden on every show. ShowDialog then activates them one slot at a
            // time.
            m_dialogImages[i].gameObject.SetActive(false);
        }

        // hide tap indicator
        m_tapIndicator.gameObject.SetActive(false);

        base.Show(optInstant, optDelay);
    }

    public override void Hide(bool optInstant = false)
    {
        // animate out images
        for (int i = 0, l = m_dialogImages.Length; i < l; ++i)
        {
            // Kept in a loop-local so each completion lambda deactivates its own image rather than
            // a shared variable.
            RawImage dialogImage = m_dialogImages[i];
            LeanTween.scale(dialogImage.gameObject, Vector3.zero, m_transitionTime).setEase(m_hideEaseType).setOnComplete(() =>
            {
                dialogImage.gameObject.SetActive(false);
            });
        }

        // Any running tween on the indicator is stopped first so it cannot fight the scale-down.
        LeanTween.cancel(m_tapIndicator.gameObject);
        LeanTween.scale(m_tapIndicator.gameObject, Vector3.zero, m_transitionTime).setEase(m_hideEaseType).setOnComplete(() =>
        {
            m_tapIndicator.gameObject.SetActive(false);
        });
            
        // will be called when hide animation has completed
        LeanTween.delayedCall(m_transitionTime + 0.1f, () =>
        {
            // Base hide runs 0.1 s after the scale tweens finish. For example, a 0.3 s transition
            // calls it at 0.4 s.
            base.Hide(optInstant);
        });
    }

    public void ShowDialog(int slot, Texture dialogTexture, string translationTerm, float delay = 0f, AudioEventData optAudioEventData = null)
    {
        // Out-of-range slots are ignored without any feedback.
        if (slot < 0 || slot >= m_dialogImages.Length) { return; }

        RawImage dialogImage = m_dialogImages[slot];
        dialogImage.texture = dialogTexture;

        dialogImage.gameObject.SetActive(true);
        // Starts at zero scale so the tween below grows the bubble in.
        dialogImage.transform.localScale = Vector3.zero;

        m_translationTerms[slot] = translationTerm;
        Text translationText = m_translationTexts[slot];

        // check if a subtitle translation exists, if not hide the translation component
        string translation = LocalizationManager.GetTermTranslation(translationTerm);
        // The subtitle is hidden when the term has no translation, or when the language code
        // contains "en".
        if (string.IsNullOrEmpty(translation) || LocalizationManager.CurrentLanguageCode.Contains("en"))
        {
            translation = string.Empty;
            translationText.gameObject.SetActive(false);
        }
        else
        {
            translationText.gameObject.SetActive(true);
            translationText.text = translation;
        }

        // The sound plays when the tween starts, which is after the delay rather than at call
        // time.
        LeanTween.scale(dialogImage.gameObject, Vector3.one, m_transitionTime).setDelay(delay).setOnStart(()=> {
            if (optAudioEventData != null)
            {
                AudioManager.Instance.Play(optAudioEventData);
            }
        }).setEase(m_showEaseType);
    }

    /// <summary>
    /// Call whenever a language change is triggered.
    /// </summary>
    public void OnLocalizationChanged()
    {
        // Force the Terms script to update as well
        Localize.MainTranslation = string.Empty;

        // The flag stops repeated language changes from starting a second refresh while one is
        // pending.
        if (!m_bUpdateLocalization)
        {
            StartCoroutine(UpdateLocalization());
        }
    }

    protected IEnumerator UpdateLocalization()
    {
        m_bUpdateLocalization = true;

        // wait for the next frame so terms get updated first
        yield return new WaitForEndOfFrame();

        // Every slot is refreshed, including slots never shown since startup.
        for (int i = 0, l = m_translationTerms.Length; i < l; ++i)
        {
            Text translationText = m_translationTexts[i];

            // check if a subtitle translation exists, if not hide the translation component
            string translation = LocalizationManager.GetTermTranslation(m_translationTerms[i]);
            if (string.IsNullOrEmpty(translation) || LocalizationManager.CurrentLanguageCode.Contains("en"))
            {
                translation = string.Empty;
                translationText.gameObject.SetActive(false);
            }
            else
            {
                translationText.gameObject.SetActive(true);
                translationText.text = translation;
            }
        }

        // The tap subtitle follows the same "en" rule as the bubble subtitles.
        m_tapTranslationText.gameObject.SetActive(!LocalizationManager.CurrentLanguageCode.Contains("en"));

        m_bUpdateLocalization = false;
    }

    /// <summary>
    /// Displays an indicator prompt for the user to interact with the screen and close the dialog bubbles.
    /// </summary>
    public void ShowTapIndicator()
    {
        // Since this can be called before the overlay is finished showing, make sure script gets activated
        m_tapIndicator.gameObject.SetActive(true);

        // force update translation in case it was activated before the overlay was shown
        m_tapTranslationText.gameObject.SetActive(!LocalizationManager.CurrentLanguageCode.Contains("en"));

        // Reset to zero so the indicator grows in even if it was already visible.
        m_tapIndicator.transform.localScale = Vector3.zero;
        LeanTween.scale(m_tapIndicator.gameObject, Vector3.one, m_transitionTime).setEase(m_showEaseType).setOnComplete(() =>
        {
            // Pulse only starts once the grow tween has completed.
            m_tapIndicator.Pulse();
        });

        if (m_tapIndicatorShowAudioEventData != null)
        {
            // play on appear sound
            AudioManager.Instance.Play(m_tapIndicatorShowAudioEventData);
        }
    }
}
