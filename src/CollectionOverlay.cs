/*
 * Shows the entries of every collection group under this object and refreshes them each time it is
 * shown. The object menu is hidden while this overlay is visible and restored once it is fully
 * hidden. Orientation changes set how many entries the grid places per row.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Displays the collection entries of every collection group.
/// </summary>
public class CollectionOverlay : BaseUIOverlay, IDeviceOrientationHandler
{
    [Tooltip("Grid component showing the collection entries for each world object")]
    public UnityEngine.UI.GridLayoutGroup m_grid;

    [Tooltip("List of collection groups that will be displayed")]
    public CollectionGroup[] m_collectionGroups;

    [Tooltip("Number of entries per row in landscape orientation")]
    public int m_landscapeItemsPerRow = 10;

    [Tooltip("Number of entries per row in portrait orientation")]
    public int m_portraitItemsPerRow = 6;

    /// <summary>
    /// Replaces any inspector-assigned array with the CollectionGroup components found under this
    /// object, so the serialized list does not take effect once Awake has run.
    /// </summary>
    void Awake()
    {
        // Populate group array initially.
        m_collectionGroups = GetComponentsInChildren<CollectionGroup>();
    }

    public override void Show(bool optInstant = false, float optDelay = 0.0f)
    {
        base.Show(optInstant, optDelay);

        UIManager.Instance.HideObjectMenu();

        // Refreshed on every show, so entries match the latest saved data even if they changed
        // while the overlay was hidden.
        UpdateEntries();
    }

    protected override void OnHidden()
    {
        base.OnHidden();

        // Restored in OnHidden rather than Hide, so the object menu only returns after the hide
        // transition completes.
        UIManager.Instance.ShowObjectMenu();
    }

    /// <summary>
    /// Updates all entries based on the latest saved data.
    /// </summary>
    public void UpdateEntries()
    {
        int length = m_collectionGroups.Length;

        for (int i = 0; i < length; ++i)
        {
            m_collectionGroups[i].UpdateEntries();
        }
    }

    public void SwapToPortrait(bool optInstant = false)
    {
        // For example, with 60 entries this gives 10 rows in portrait at 6 per row, or 6 rows in
        // landscape at 10 per row.
        m_grid.constraintCount = m_portraitItemsPerRow;
    }

    public void SwapToLandscape(bool optInstant = false)
    {
        m_grid.constraintCount = m_landscapeItemsPerRow;
    }

    #region SequenceOverlay Methods
    public override void OnDeviceBackButtonPressed()
    {
        base.OnDeviceBackButtonPressed();
        // Plays the base interaction sound, then hides through UIManager, which only happens if
        // this is the current overlay.
        HideSelf();
    }
    #endregion // SequenceOverlay Methods
}
