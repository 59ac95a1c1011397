using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// A world-space speech or hint bubble. It pops in after a delay, showing a texture or a material with the translation
/// of a term as subtitle, can flip to a back side, and hides again after a while or when told to. Hidden means that
/// its game object is inactive. It can follow a transform at an offset while it is detached from its owner.
/// </summary>
public class TextBubble : MonoBehaviour
{
    [Tooltip("Time in seconds the bubble takes to pop in, to flip and to pop out")]
    public float m_transitionTime = 0.25f;

    [Tooltip("Renderer showing the texture or material of the bubble")]
    public Renderer m_renderer;

    [Tooltip("Text showing the translation of the bubble's term as subtitle")]
    public Text m_subtitle;

    protected Texture m_frontTexture;
    protected Material m_frontMaterial;
    protected string m_frontTerm;
    protected Texture m_backTexture;
    protected string m_backTerm;
    protected bool m_showingBack;

    protected Material m_defaultMaterial;
    protected bool m_defaultMaterialKnown;

    protected Transform m_followTarget;
    protected Vector3 m_followOffset;

    protected Vector3 m_shownScale = Vector3.one;
    protected bool m_shownScaleKnown;

    protected AudioEventData m_hideAudioEventData;
    protected Coroutine m_sequence;

    private void LateUpdate()
    {
        UpdateFollowPosition();
    }

    #region Show / Hide
    /// <summary>
    /// Shows the bubble with its front texture or material and term
    /// </summary>
    /// <param name="delay">Seconds to wait before popping in</param>
    /// <param name="hideDelay">Seconds the bubble stays once shown, 0 keeps it until Hide</param>
    /// <param name="flipDelay">Seconds after which it flips to its back side, 0 never flips</param>
    /// <param name="onShow">Audio event played when it pops in</param>
    /// <param name="onFlip">Audio event played when it flips</param>
    /// <param name="onHide">Audio event played when it pops out</param>
    public void Show(float delay = 0, float hideDelay = 0, float flipDelay = 0, AudioEventData onShow = null, AudioEventData onFlip = null, AudioEventData onHide = null)
    {
        StopSequence();
        m_hideAudioEventData = onHide;
        m_showingBack = false;

        CaptureShownScale();

        if (!gameObject.activeSelf)
        {
            transform.localScale = Vector3.zero;
            gameObject.SetActive(true);
        }

        ApplyContent();
        UpdateFollowPosition();

        if (!gameObject.activeInHierarchy)
        {
            // An inactive owner cannot run the transition: show the content as it is
            transform.localScale = m_shownScale;
            return;
        }

        m_sequence = StartCoroutine(HandleShow(delay, hideDelay, flipDelay, onShow, onFlip));
    }

    /// <summary>
    /// Shows the bubble with a texture
    /// </summary>
    /// <param name="tex">Texture to show</param>
    /// <param name="delay">Seconds to wait before popping in</param>
    /// <param name="visibleDuration">Seconds the bubble stays once shown, 0 keeps it until Hide</param>
    public void Show(Texture tex, float delay, float visibleDuration)
    {
        SetTexture(tex);
        Show(delay, visibleDuration);
    }

    /// <summary>
    /// Shows the bubble with a material
    /// </summary>
    /// <param name="mat">Material to show</param>
    /// <param name="delay">Seconds to wait before popping in</param>
    /// <param name="visibleDuration">Seconds the bubble stays once shown, 0 keeps it until Hide</param>
    public void Show(Material mat, float delay, float visibleDuration)
    {
        SetMaterial(mat);
        Show(delay, visibleDuration);
    }

    /// <summary>
    /// Pops the bubble out and deactivates it
    /// </summary>
    /// <param name="delay">Seconds to wait before popping out</param>
    public void Hide(float delay = 0)
    {
        if (!gameObject.activeSelf)
        {
            StopSequence();
            m_followTarget = null;
            return;
        }

        StopSequence();
        CaptureShownScale();

        if (!gameObject.activeInHierarchy)
        {
            FinishHide();
            return;
        }

        m_sequence = StartCoroutine(HandleHide(delay));
    }

    protected IEnumerator HandleShow(float delay, float hideDelay, float flipDelay, AudioEventData onShow, AudioEventData onFlip)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        PlayAudio(onShow);
        yield return ScaleTo(m_shownScale, m_transitionTime);

        float elapsed = 0f;
        if (flipDelay > 0f && (hideDelay <= 0f || flipDelay < hideDelay))
        {
            yield return new WaitForSeconds(flipDelay);
            PlayAudio(onFlip);
            yield return Flip();
            elapsed = flipDelay + m_transitionTime;
        }

        if (hideDelay > 0f)
        {
            if (hideDelay > elapsed)
            {
                yield return new WaitForSeconds(hideDelay - elapsed);
            }
            yield return HandleHide(0f);
        }

        m_sequence = null;
    }

    protected IEnumerator HandleHide(float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        PlayAudio(m_hideAudioEventData);
        m_hideAudioEventData = null;

        yield return ScaleTo(Vector3.zero, m_transitionTime);

        m_sequence = null;
        FinishHide();
    }

    /// <summary>
    /// Turns the bubble over to its back side: it narrows, changes content and widens again
    /// </summary>
    protected IEnumerator Flip()
    {
        Vector3 narrow = new Vector3(0f, m_shownScale.y, m_shownScale.z);
        yield return ScaleTo(narrow, m_transitionTime * 0.5f);

        m_showingBack = true;
        ApplyContent();

        yield return ScaleTo(m_shownScale, m_transitionTime * 0.5f);
    }

    protected IEnumerator ScaleTo(Vector3 scale, float time)
    {
        Vector3 start = transform.localScale;
        float timer = 0f;
        while (timer < time)
        {
            yield return null;
            timer += Time.deltaTime;
            float t = Mathf.Clamp01(timer / time);
            transform.localScale = Vector3.Lerp(start, scale, t * t * (3f - 2f * t));
        }
        transform.localScale = scale;
    }

    /// <summary>
    /// Remembers the scale of the shown bubble, before any transition changes it
    /// </summary>
    protected void CaptureShownScale()
    {
        if (m_shownScaleKnown)
        {
            return;
        }

        if (transform.localScale.sqrMagnitude > 0f)
        {
            m_shownScale = transform.localScale;
        }
        m_shownScaleKnown = true;
    }

    protected void FinishHide()
    {
        m_followTarget = null;
        m_showingBack = false;
        transform.localScale = m_shownScale;
        gameObject.SetActive(false);
    }

    protected void StopSequence()
    {
        if (m_sequence != null)
        {
            StopCoroutine(m_sequence);
            m_sequence = null;
        }
    }
    #endregion

    #region Content
    /// <summary>
    /// Sets the texture of the front side
    /// </summary>
    public void SetTexture(Texture tex)
    {
        m_frontTexture = tex;
        m_frontMaterial = null;
        RefreshShownSide(false);
    }

    /// <summary>
    /// Sets the material of the front side, used instead of the texture
    /// </summary>
    public void SetMaterial(Material mat)
    {
        m_frontMaterial = mat;
        RefreshShownSide(false);
    }

    /// <summary>
    /// Sets the translation term shown as subtitle of the front side
    /// </summary>
    public void SetTranslation(string term)
    {
        m_frontTerm = term;
        RefreshShownSide(false);
    }

    /// <summary>
    /// Sets the texture of the back side
    /// </summary>
    public void SetBackTexture(Texture tex)
    {
        m_backTexture = tex;
        RefreshShownSide(true);
    }

    /// <summary>
    /// Sets the translation term shown as subtitle of the back side
    /// </summary>
    public void SetBackTranslation(string term)
    {
        m_backTerm = term;
        RefreshShownSide(true);
    }

    protected void RefreshShownSide(bool back)
    {
        if (gameObject.activeSelf && m_showingBack == back)
        {
            ApplyContent();
        }
    }

    /// <summary>
    /// Puts the content of the shown side on the renderer and the subtitle
    /// </summary>
    protected void ApplyContent()
    {
        if (m_renderer != null)
        {
            if (!m_defaultMaterialKnown)
            {
                m_defaultMaterial = m_renderer.material;
                m_defaultMaterialKnown = true;
            }

            if (!m_showingBack && m_frontMaterial != null)
            {
                m_renderer.material = m_frontMaterial;
            }
            else
            {
                if (m_defaultMaterial != null)
                {
                    m_renderer.material = m_defaultMaterial;
                    m_defaultMaterial.mainTexture = m_showingBack ? m_backTexture : m_frontTexture;
                }
            }
        }

        if (m_subtitle != null)
        {
            m_subtitle.text = GetTranslation(m_showingBack ? m_backTerm : m_frontTerm);
        }
    }

    protected string GetTranslation(string term)
    {
        if (string.IsNullOrEmpty(term))
        {
            return string.Empty;
        }

        string translation = I2.Loc.LocalizationManager.GetTermTranslation(term);
        return translation != null ? translation : string.Empty;
    }
    #endregion

    #region Following
    /// <summary>
    /// Keeps the bubble at an offset (in the target's space) from a transform until it hides
    /// </summary>
    /// <param name="target">Transform to follow</param>
    /// <param name="offset">Offset in the target's local space</param>
    public void FollowTarget(Transform target, Vector3 offset)
    {
        m_followTarget = target;
        m_followOffset = offset;
        UpdateFollowPosition();
    }

    protected void UpdateFollowPosition()
    {
        if (m_followTarget == null)
        {
            return;
        }
        transform.position = m_followTarget.TransformPoint(m_followOffset);
    }
    #endregion

    protected void PlayAudio(AudioEventData audioEventData)
    {
        if (audioEventData != null && AudioManager.Instance != null)
        {
            AudioManager.Instance.Play(audioEventData, gameObject, false);
        }
    }
}
