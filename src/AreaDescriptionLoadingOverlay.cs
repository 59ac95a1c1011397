using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Tango;

/// <summary>
/// Overlay class used for navigating through the area description save selection screen.
/// </summary>
public class AreaDescriptionLoadingOverlay : SequenceOverlay, ISaveManagerUI
{
    [Tooltip("Parent game object holding all the save cards")]
    public GameObject m_saveSelectionGroup;

    [Tooltip("Scroll rect component showing the save cards")]
    public ScrollRect m_scrollRect;

    [Tooltip("Element to show if there are no saves")]
    public GameObject m_NoSavesDisplay;

    [Tooltip("Prefab template to use for each save card")]
    public GameObject m_gameSaveCardPrefab;

    /// <summary>
    /// Cards in creation order. Removing a card here does not destroy its game object; Clear and
    /// Delete do both.
    /// </summary>
    protected List<GameSaveCard> m_saveCards = new List<GameSaveCard>();

    /// <summary>
    /// Clears all save cards currently in scroll view and destroys them.
    /// </summary>
    public void Clear()
    {
        // Object.Destroy takes effect later in the frame, so the list is emptied separately and no
        // dead references are left in it.
        int length = m_saveCards.Count;
        for (int i = 0; i < length; ++i)
        {
            Object.Destroy(m_saveCards[i].gameObject);
        }

        m_saveCards.Clear();
    }

    /// <summary>
    /// Hide the save card panel in preparation to populate save cards.
    /// </summary>
    public override void Show(bool optInstant = false, float optDelay = 0.0f)
    {
        // The save group stays hidden during the show transition and is filled in OnShown.
        m_saveSelectionGroup.SetActive(false);
        base.Show(optInstant, optDelay);
    }

    protected override void OnShown()
    {
        base.OnShown();
        // Clearing first keeps a repeated show from listing every save twice.
        Clear();
        m_saveSelectionGroup.SetActive(true);

        // Query saves.
        string[] saveKeys = SaveLoadUtility.GetAllKeys(string.Empty);
        // A null key array and an empty one both count as having no saves.
        if (saveKeys == null || saveKeys.Length <= 0)
        {
            m_NoSavesDisplay.SetActive(true);
        }
        else
        {
            m_NoSavesDisplay.SetActive(false);
            StartCoroutine(PopulateSaves(saveKeys));
        }
    }

    /// <summary>
    /// Hides the save card panel and deletes all save cards.
    /// </summary>
    public override void Hide(bool optInstant = false)
    {
        m_saveSelectionGroup.SetActive(false);
        Clear();
        base.Hide(optInstant);
    }

    /// <summary>
    /// Create new save cards to populate the scroll list.
    /// </summary>
    /// <returns>The saves.</returns>
    /// <param name="saveKeys">List of save keys.</param>
    public IEnumerator PopulateSaves(string[] saveKeys)
    {
        // Keys whose data fails to load get no card. The alternating flag still uses the key
        // index, so a skipped key can leave two neighbouring cards with the same flag.
        int length = saveKeys.Length;

        // Stagger each save card into existance.
        for (int i = 0; i < length; ++i)
        {
            TangoWoorldSaveData save;
            if (SaveLoadUtility.LoadData<TangoWoorldSaveData>(saveKeys[i], out save))
            {
                GameObject saveCardObj = GameObject.Instantiate(m_gameSaveCardPrefab);
                // The parent is set with world position kept, and then the scale is reset to one.
                // Otherwise the card's local scale would be changed to keep its world scale under
                // the content.
                saveCardObj.transform.SetParent(m_scrollRect.content, true);
                saveCardObj.transform.localScale = Vector3.one;

                GameSaveCard saveCard = saveCardObj.GetComponent<GameSaveCard>();
                saveCard.Init(this, save, i % 2 == 1);
                m_saveCards.Add(saveCard);

                // The wait happens only after a card is made, so skipped keys cost no frame.
                yield return new WaitForEndOfFrame();
            }
        }
    }

    /// <summary>
    /// Deletes all saves.
    /// </summary>
    public void DeleteAllSaves()
    {
        // On device, every area description in the list is deleted, including ones no card refers
        // to. In the editor, only those of the cards currently listed are deleted.
        if (!Application.isEditor)
        {
            AreaDescription[] areaDescriptionList = AreaDescription.GetList();
            if (areaDescriptionList != null)
            {
                int descriptionListLength = areaDescriptionList.Length;
                for (int i = 0; i < descriptionListLength; ++i)
                {
                    areaDescriptionList[i].Delete();
                }
            }
        }
        else
        {
            // On non-devices, attempt to delete the area description by name.
            int length = m_saveCards.Count;
            for (int i = 0; i < length; ++i)
            {
                m_saveCards[i].Save.DeleteAreaDescription();
            }
        }
        
        // Cards are cleared only after the editor branch has used their save data.
        Clear();
        SaveLoadUtility.DeleteAllKeys(string.Empty);
        m_NoSavesDisplay.SetActive(true);
    }

    #region Interface Methods
    /// <summary>
    /// To be called by a save card when it gets loaded.  Hides the overlay and progresses to the next overlay.
    /// </summary>
    /// <param name="saveData">Save data that was loaded.</param>
    public void Load(TangoWoorldSaveData saveData)
    {
        TangoWoorldSaveManager.Instance.SetSaveData(saveData);
        TransitionToNextOverlay();
    }

    /// <summary>
    /// To be called by save card when it gets deleted.
    /// </summary>
    /// <param name="card">Save card that delete was pressed on.</param>
    public void Delete(GameSaveCard card)
    {
        // The card is removed before the check below, so that check sees only the other cards.
        m_saveCards.Remove(card);
        
        if (card.Save.m_isAutoSave)
        {
            // auto-saves keep their own key and share the area description of the world's named save
            SaveLoadUtility.DeleteSave(card.Save.m_isSandboxMode ? TangoWoorldSaveManager.kAutoSaveSandboxName : TangoWoorldSaveManager.kAutoSaveName, string.Empty);
        }
        else
        {
            // the area description goes with the last save of its room
            if (!m_saveCards.Exists(other => other.Save.m_areaDescriptionUUID == card.Save.m_areaDescriptionUUID))
            {
                card.Save.DeleteAreaDescription();
            }
            SaveLoadUtility.DeleteSave(card.Save.m_worldName, string.Empty);
        }
        // The card object is destroyed only after its save data has been read above.
        Object.Destroy(card.gameObject);
        
        if (m_saveCards.Count <= 0)
        {
            // No more saves, show no saves display.
            m_NoSavesDisplay.SetActive(true);
        }
    }
    #endregion // InterfaceMethods
}
