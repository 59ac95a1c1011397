/*
 * Asset that groups menu entry data and supplies a spawn sound for any entry in the group that has
 * none of its own.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ObjectMenuData", menuName = "ScriptableObjects/ObjectMenuData")]
public class ObjectMenuData : ScriptableObject
{
    [Tooltip("Fallback spawn audio event to use if an individual object menu entry does not define one")]
    public AudioEventData m_spawnAudioEventData;

    [Tooltip("List of object menu entry data in this group")]
    public ObjectMenuEntryData[] m_entries;
}
