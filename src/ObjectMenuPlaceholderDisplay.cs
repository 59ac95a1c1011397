/*
 * Scrolls a tiled background under the object menu so that one texture tile sits behind each grid
 * cell and moves with the grid. UpdateTiling sizes the tiles and must run before UpdatePosition,
 * which divides by the m_deltaScale it sets. UpdatePosition is then rerun on scroll and inventory
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectMenuPlaceholderDisplay : MonoBehaviour
{
    [Tooltip("Image component to manipulate to fill the object menu")]
    public RawImage m_image;

    [Tooltip("Grid component used to calculate how to fill the background")]
    public GridLayoutGroup m_grid;

    [Tooltip("Object menu that this display is for")]
    public ObjectMenu m_objectMenu;

    [Tooltip("Scroll rect used to offset the fill to make the object menu's scroll position")]
    public ScrollRect m_scrollRect;

    [Tooltip("Whether or not to account for odd child count in the object menu")]
    public bool m_adjustForOddChildCount;

    [Tooltip("Whether or not to force a scroll ofset of zero")]
    public bool m_forceZeroOffset;

    [HideInInspector]
    public RectTransform m_rectTransform;
    private float m_deltaScale;

    private void Awake()
    {
        m_rectTransform = transform as RectTransform;

        if (m_image == null)
        {
            m_image = GetComponent<RawImage>();
        }

        if (m_scrollRect == null)
        {
            m_scrollRect = GetComponentInParent<ScrollRect>();
        }

        if (m_objectMenu == null)
        {
            m_objectMenu = GetComponentInParent<ObjectMenu>();
        }
    }

    private void Start()
    {
        UpdateTiling();
    }

    public void UpdateTiling()
    {
        if (m_rectTransform == null)
        {
            return;
        }

        var rect = m_image.uvRect;
        // Sets the UV width to the number of cells that fit across; a 1000-wide rect with a 200
        // pitch gives 5 tiles.
        rect.width = m_rectTransform.rect.width / (m_grid.cellSize.x + m_grid.spacing.x);
        m_image.uvRect = rect;

        // Pixels per tile; with the numbers above, 1000 / 5 = 200, the same as the cell pitch.
        m_deltaScale = m_rectTransform.rect.width / m_image.uvRect.width;
        UpdatePosition(m_objectMenu.Entries.Count);
    }

    public void OnScroll(Vector2 scroll)
    {
        UpdatePosition(m_objectMenu.Entries.Count);
    }

    public void OnInventoryChanged(Inventory inventory)
    {
        UpdatePosition(m_objectMenu.Entries.Count);
    }

    public void UpdatePosition(int numEntries)
    {
        var rect = m_image.uvRect;
        var offset = 0f;
        if (!m_forceZeroOffset)
        {
            // Shifts by half a tile per entry so the tile pattern lines up with entries laid out
            // from the centre. An empty menu, or an odd count with m_adjustForOddChildCount set,
            // uses 0.5.
            offset = numEntries * 0.5f;
            if (numEntries == 0)
            {
                offset = 0.5f;
            }

            if (m_adjustForOddChildCount && numEntries % 2 == 1)
            {
                offset = 0.5f;
            }
        }

        // Converts the grid's x offset from pixels to tiles and subtracts it; for example, 4
        // entries give offset 2, and a grid at x = -300 with scale 200 gives 2 + 1.5 = 3.5.
        rect.x = offset - (m_grid.transform.localPosition.x / m_deltaScale);
        m_image.uvRect = rect;
    }
}
