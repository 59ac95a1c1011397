/*
 * Asset describing one spawnable world object: its display name and icon, spawn effects and
 * sounds, collection behaviour and an optional refund substitute, with methods that resolve which
 * prefab id to use for gameplay and for collection unlocks.
 */
using UnityEngine;

public class ObjectMenuEntryData : PrefabIdentifier
{
    [Tooltip("Name string or localization term for this world object")]
    public string m_displayName;

    [Tooltip("Sprite representation of this world object")]
    public Sprite m_iconSprite;

    [Tooltip("What data to use to search for this object during story mode")]
    public ObjectMenuEntryData m_storyModeRecallData;

    [Tooltip("What data to use to mark this object in the collection menu")]
    public ObjectMenuEntryData m_collectionUnlockData;

    [Tooltip("Whether or not this object can be grabbed through the inventory or collection menu during story mode")]
    public bool m_storyModeGrabbable = true;

    [Tooltip("How to display the object bubble for this world object")]
    public ObjectBubble.ObjectBubbleVFX m_objectBubbleVFX;

    [Tooltip("Prefab for the vfx to show when this world object spawns")]
    public GameObject m_spawnVFXPrefab;

    [Tooltip("Audio event to play when this world object spawns")]
    public AudioEventData m_spawnAudioEventData;

    [Tooltip("Audio event to play when the object bubble contain this data is collected")]
    public AudioEventData m_collectionAudioEventData;

    [Tooltip("Whether or not to use the deleteRefundData when putting this object back into the inventory")]
    public bool m_useRefundData;

    [Tooltip("Data that points to another world object that this object could represents")]
    public ObjectMenuEntryData m_deleteRefundData;

    [Tooltip("Gameplay event to dispatch when the object bubble containing this data is collected instead of being added to the inventory")]
    public GameplayEventId m_collectEventId;

    /// <summary>
    /// Returns the refund data's own prefab id when m_useRefundData is set and refund data is
    /// assigned, and this object's id otherwise; it does not follow the refund data's own refund
    /// link.
    /// </summary>
    public int GetGameplayPrefabID()
    {
        if (m_useRefundData && m_deleteRefundData != null)
        {
            return m_deleteRefundData.m_prefabId;
        }

        return m_prefabId;
    }

    public int GetCollectionUnlockPrefabId()
    {
        // Resolution is recursive. The refund link is checked first, then m_collectionUnlockData,
        // then the gameplay id. Example: A with the refund flag pointing to B, and B's unlock data
        // pointing to C with no links, returns C's id. A loop of links would not end.
        if (m_useRefundData && m_deleteRefundData != null)
        {
            if (m_deleteRefundData.m_collectionUnlockData != null)
            {
                return m_deleteRefundData.GetCollectionUnlockPrefabId();
            }
            else
            {
                return m_deleteRefundData.GetGameplayPrefabID();
            }
        }
        else if (m_collectionUnlockData != null)
        {
            return m_collectionUnlockData.GetCollectionUnlockPrefabId();
        }
        else
        {
            return GetGameplayPrefabID();
        }
    }
}
