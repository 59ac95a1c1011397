using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A set of ObjectCollectionEntries used to organize them for different purposes in the menu
/// </summary>
public class CollectionGroup : MonoBehaviour
{
    [Tooltip("A set of object menu datas to populate this collection with")]
    public ObjectMenuData[] m_datas;

    [Tooltip("Prefab used to instantiate new collection entries")]
    public GameObject m_entryPrefab;

    [Tooltip("The parent object used to organize and position collection entires")]
    public Transform m_content;

    [Tooltip("Whether or not to pull its data from the Game singleton")]
    public bool m_bPullDatasFromGame = true;

    // Cached
    List<CollectionEntry> m_entries = new List<CollectionEntry>();

    /// <summary>
    /// Sets content if it is missing and populates the entries
    /// </summary>
    private void Awake()
    {
        // Without an assigned content transform, entries are parented to this object.
        if( m_content == null )
        {
            m_content = transform;
        }

        PopulateEntries();
    }

    /// <summary>
    /// Looks through each of the object menu datas in this collection and adds entries from each of them
    /// </summary>
    private void PopulateEntries()
    {
        // This replaces any m_datas assigned in the inspector.
        if (m_bPullDatasFromGame)
            m_datas = Game.Instance.m_allObjectCollectionDatas;

        // m_datas must be non-null here. Each data can add several entries.
        int dataCount = m_datas.Length;
        for (int i = 0; i < dataCount; i++)
        {
            AddEntries(m_datas[i]);
        }
    }

    /// <summary>
    /// Instantiates are entries under a single world object's data
    /// </summary>
    /// <param name="data"></param>
    private void AddEntries(ObjectMenuData data)
    {
        // Entries are added one per ObjectMenuEntryData in array order. Awake is the only caller,
        // and nothing here removes entries, so a second call would duplicate them.
        int entryCount = data.m_entries.Length;
        for (int i = 0; i < entryCount; i++)
        {
            // instantiate the ui entry
            GameObject entryObj = Instantiate<GameObject>(m_entryPrefab, m_content.position, m_content.rotation );

            // set clone's parent to be the collection content for proper positioning
            entryObj.transform.SetParent(m_content);
            // SetParent keeps the world transform, so local scale is reset to one to undo the
            // parent's scaling.
            entryObj.transform.localScale = Vector3.one;

            // The entry prefab must carry a CollectionEntry component.
            CollectionEntry entry = entryObj.GetComponent<CollectionEntry>();
            entry.Init(data.m_entries[i]);
            
            m_entries.Add(entry);

        }
    }

    /// <summary>
    /// Update the entries to see if they have been collected yet from this game session
    /// </summary>
    public void UpdateEntries()
    {
        // Re-reads the collected state for every entry cached at Awake.
        for (int i = 0, count = m_entries.Count; i < count; i++)
        {
            m_entries[i].UpdateCollectionState();
        }
    }
}
