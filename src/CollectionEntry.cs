using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu UI component used to display and interact with a world object model that can be spawned in Tango World
/// </summary>
public class CollectionEntry : BaseButton
{
	[Tooltip("Image component that displays the world object's icon")]
    public Image m_icon;

	[Tooltip("Text component that displays the world object's name")]
	public Text m_label;

	[Tooltip("Icon to indicate if this object can be grabbed from the world")]
	public GameObject m_grabIcon;

	[Tooltip("Sprite used to indicate that this world object has not been discovered yet during gameplay")]
    public Sprite m_questionSprite;

    protected ObjectMenuEntryData m_data;

    public bool m_hasBeenCollected;

    public ObjectMenuEntryData Data
    {
        get
        {
            return m_data;
        }
    }

    /// <summary>
    /// Functionality for when the menu item is tapped
    /// </summary>
    protected override void OnTapFeedbackComplete()
    {
        base.OnTapFeedbackComplete();

        // UpdateCollectionState refreshes the display and returns whether the object has been
        // collected, so a tap on an undiscovered entry gets only the base feedback.
        if (UpdateCollectionState())
        {
            // Put the object into the player's hand
            bool wasGrabbed;
            // Outside sandbox mode, an entry with story-mode recall data grabs that prefab id
            // instead of its own.
            if ( !Game.Instance.IsSandboxMode && m_data.m_storyModeRecallData != null)
            {
                wasGrabbed = UIManager.Instance.GrabObject(m_data.m_storyModeRecallData.m_prefabId);
            }
            else
            {
                wasGrabbed = UIManager.Instance.GrabObject(m_data.m_prefabId);
            }
            
            // Close the menu if there is a valid object to grab
            if (wasGrabbed)
            {
                UIManager.Instance.HideCollectionOverlay();
            }
            else
            {
                // GrabObject returned false, so the menu stays open and an error sound plays
                // instead.
                Game.Instance.PlayGenericErrorAudioEvent();
            }
        }
    }

    public override void OnHoldStart(Vector3 inputPos)
    {
        base.OnHoldStart(inputPos);

        // A hold is handled as a tap as soon as it starts.
        OnTap(inputPos);
    }

    /// <summary>
    /// Sets up the menu item based on the world object data provided
    /// </summary>
    /// <param name="data"></param>
    public virtual void Init(ObjectMenuEntryData data )
    {
        m_data = data;
        UpdateCollectionState();
    }

    /// <summary>
    /// Init must have run first, since m_data is used without a null check.
    /// </summary>
    public bool UpdateCollectionState()
    {
        m_hasBeenCollected = Game.Instance.ObjectHasBeenCollectedBefore(m_data.m_prefabId);
        if (m_hasBeenCollected)
        {
            // An icon sprite replaces the label. Without one, the name label is shown instead, and
            // it is emptied when the display name is null or empty.
            if (m_data.m_iconSprite != null)
            {
                m_icon.sprite = m_data.m_iconSprite;
                m_label.gameObject.SetActive(false);
            }
            else
            {
                m_label.gameObject.SetActive(true);
                if (!string.IsNullOrEmpty(m_data.m_displayName))
                {
                    m_label.text = m_data.m_displayName;
                }
                else
                {
                    m_label.text = string.Empty;
                }
            }

            // In sandbox mode the grab icon always shows. In story mode it shows only when the
            // data is marked grabbable.
            m_grabIcon.SetActive(Game.Instance.IsSandboxMode || m_data.m_storyModeGrabbable);
        }
        else
        {
            // Undiscovered objects show the question sprite with no label and no grab icon.
            m_icon.sprite = m_questionSprite;
            m_grabIcon.SetActive(false);
            m_label.gameObject.SetActive(false);
        }

        return m_hasBeenCollected;
    }
}
