/*
 * Fills one save-list card from a save record and sends the card's buttons back to its owning
 * list. Init must run first: it stores the parent and the save, captures the background's default
 * color, sets the labels, builds the thumbnail texture and hides the delete prompt. Later calls
 * recolor the card or forward delete and load requests to the parent.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System;

public class GameSaveCard : MonoBehaviour
{
    [Tooltip("Image component used for the background of the card")]
    public Image m_background;
    [Tooltip("Image component to display the thumbnail image from the save")]
    public RawImage m_thumbnail;
    [Tooltip("Text component to display the name of the save")]
    public Text m_nameLabel;
    [Tooltip("Text component to display the gameplay mode of the save")]
    public Text m_playModeLabel;
    [Tooltip("Text component to display the timestampe on the save")]
    public Text m_timeStampLabel;
    [Tooltip("Parent game object of the deletion confirmation UI")]
    public GameObject m_deleteConfirmationPrompt;
    [Tooltip("Color to make the background if it is an odd index card, used to help differentiate adjacent cards")]
    public Color m_oddColoration = Color.green;

    /// <summary>
    /// Owner that handles the actual delete and load requests; set only by Init.
    /// </summary>
    protected ISaveManagerUI m_parent;
    protected TangoWoorldSaveData m_save;
    protected bool m_hasAreaDescription = false;
    /// <summary>
    /// Background color as authored, captured by Init so UpdateBG can switch back from the odd
    /// color.
    /// </summary>
    protected Color m_defaultBGColor;

    public TangoWoorldSaveData Save
    {
        get
        {
            return m_save;
        }
    }
    
    public void Init(ISaveManagerUI parent, TangoWoorldSaveData save, bool isOdd)
    {
        m_parent = parent;
        m_save = save;

        // Must be read before UpdateBG runs, or the odd color would be saved as the default.
        m_defaultBGColor = m_background.color;

        UpdateBG(isOdd);

        m_nameLabel.text = m_save.m_worldName;
        
        // Two flags choose among four labels, e.g. sandbox plus autosave gives the sandbox
        // autosave text.
        if (m_save.m_isSandboxMode)
        {
            if (m_save.m_isAutoSave)
            {
                m_playModeLabel.text = ScriptLocalization.Dynamic.Sandbox_Mode___AUTOSAVE;
            }
            else
            {
                m_playModeLabel.text = ScriptLocalization.Dynamic.Sandbox_Mode;
            }
        }
        else
        {
            if (m_save.m_isAutoSave)
            {
                m_playModeLabel.text = ScriptLocalization.Dynamic.Game_Mode___AUTOSAVE;
            }
            else
            {
                m_playModeLabel.text = ScriptLocalization.Dynamic.Game_Mode;
            }
        }

        // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded image.
        Texture2D tex = new Texture2D(2, 2);
        tex.LoadImage(m_save.m_thumbnail);

        m_thumbnail.texture = tex;

        // A zero binary date means no precise time was stored, so the stored text is shown as is.
        if (m_save.m_dateTime == 0L)
        {
            // old save support
            m_timeStampLabel.text = m_save.m_timeStamp;
        }
        else
        {
            // more precise source
            DateTime dt = DateTime.FromBinary(m_save.m_dateTime);
            // "g" is the general short date and time pattern of the current culture.
            m_timeStampLabel.text = dt.ToString("g");
        }
        
        HideComfirmationPrompt();
    }

    private void OnDestroy()
    {
        // A non-null save means Init ran and made a texture, which is not freed along with the
        // card.
        if (m_save != null)
        {
            // the thumbnail texture that Init made
            Destroy(m_thumbnail.texture);
        }
    }

    public void UpdateBG(bool isOdd)
    {
        if (isOdd)
        {
            m_background.color = m_oddColoration;
        }
        else
        {
            m_background.color = m_defaultBGColor;
        }
    }

    public void OnDeletePressed()
    {
        // Only shows the prompt; removal happens when Delete is called, e.g. from that prompt.
        m_deleteConfirmationPrompt.SetActive(true);
    }

    public void HideComfirmationPrompt()
    {
        m_deleteConfirmationPrompt.SetActive(false);
    }

    public void Delete()
    {
        m_parent.Delete(this);
    }

    public void OnLoadPressed()
    {
        m_parent.Load(m_save);
    }
}
