using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Section tab of an object menu: its section is one group of menu entries (an ObjectMenuData). Selecting it scrolls
/// the menu to the first entry of its section; the menu highlights it while the centred entry is in its section.
/// </summary>
public class ScrollTab : Tab
{
    [Tooltip("Group of object menu entries that make up this tab's section")]
    public ObjectMenuData m_menuData;

    [Tooltip("Object menu this tab scrolls; if empty, the object menu this tab is under")]
    public ObjectMenu m_objectMenu;

    protected HashSet<int> m_filterSet;

    /// <summary>
    /// Gets the prefab ids of the entries in this tab's section.
    /// </summary>
    public HashSet<int> FilterSet
    {
        get
        {
            if (m_filterSet == null)
            {
                m_filterSet = new HashSet<int>();
                if (m_menuData != null && m_menuData.m_entries != null)
                {
                    for (int i = 0, length = m_menuData.m_entries.Length; i < length; ++i)
                    {
                        if (m_menuData.m_entries[i] != null)
                        {
                            m_filterSet.Add(m_menuData.m_entries[i].m_prefabId);
                        }
                    }
                }
            }

            return m_filterSet;
        }
    }

    /// <summary>
    /// Selects this tab and scrolls the object menu to the first entry of its section.
    /// </summary>
    public override void SelectSelf()
    {
        base.SelectSelf();

        if (m_objectMenu == null)
        {
            m_objectMenu = FindObjectMenu();
        }

        if (m_objectMenu == null)
        {
            return;
        }

        List<ObjectMenuEntry> entries = m_objectMenu.Entries;
        for (int i = 0, count = entries.Count; i < count; ++i)
        {
            ObjectMenuEntry entry = entries[i];
            if (entry != null && entry.Data != null && FilterSet.Contains(entry.Data.m_prefabId))
            {
                m_objectMenu.ScrollToEntry(entry);
                return;
            }
        }
    }

    /// <summary>
    /// Finds the object menu this tab belongs to: the one it is under, else the one listing it among its tabs.
    /// </summary>
    protected ObjectMenu FindObjectMenu()
    {
        ObjectMenu menu = GetComponentInParent<ObjectMenu>();
        if (menu != null)
        {
            return menu;
        }

        ObjectMenu[] menus = FindObjectsOfType<ObjectMenu>();
        for (int i = 0, length = menus.Length; i < length; ++i)
        {
            if (menus[i].m_tabs != null && System.Array.IndexOf(menus[i].m_tabs, this) >= 0)
            {
                return menus[i];
            }
        }

        return null;
    }
}
