using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tab button: tapping it selects it among the tabs that share its parent, shows it highlighted, shows its own
/// content (if any) and hides the content of the other tabs.
/// </summary>
public class Tab : BaseButton
{
    [Tooltip("Graphic tinted to show whether this tab is selected; if empty, the graphic on this object")]
    public Graphic m_graphic;

    [Tooltip("Tint of the tab while it is selected or highlighted")]
    public Color m_selectedColor = Color.white;

    [Tooltip("Tint of the tab while it is not selected")]
    public Color m_deselectedColor = new Color(0.6f, 0.6f, 0.6f, 1.0f);

    [Tooltip("Optional content shown while this tab is selected and hidden while another tab is selected")]
    public GameObject m_content;

    protected bool m_isSelected;

    public override void OnTap(Vector3 inputPos)
    {
        base.OnTap(inputPos);
        SelectSelf();
    }

    /// <summary>
    /// Selects this tab and deselects the other tabs under the same parent.
    /// </summary>
    public virtual void SelectSelf()
    {
        if (transform.parent != null)
        {
            foreach (Transform sibling in transform.parent)
            {
                Tab tab = sibling.GetComponent<Tab>();
                if (tab != null && tab != this)
                {
                    tab.SetSelected(false);
                }
            }
        }

        SetSelected(true);
    }

    /// <summary>
    /// Sets whether this tab is selected: its content is shown or hidden and its display state follows.
    /// </summary>
    protected virtual void SetSelected(bool selected)
    {
        m_isSelected = selected;
        if (m_content != null)
        {
            m_content.SetActive(selected);
        }
        SetDisplayState(selected);
    }

    /// <summary>
    /// Tints the tab as highlighted or not.
    /// </summary>
    /// <param name="highlighted">Whether or not the tab is shown highlighted.</param>
    public virtual void SetDisplayState(bool highlighted)
    {
        if (m_graphic == null)
        {
            m_graphic = GetComponent<Graphic>();
        }

        if (m_graphic != null)
        {
            m_graphic.color = highlighted ? m_selectedColor : m_deselectedColor;
        }
    }
}
