/*
 * Keeps the player's inventory as an ObjectMenu of entries keyed by prefab id. Events for deleted,
 * collected, placed and completed world objects feed AddInventoryEntry, which either adds to an
 * existing entry's amount or creates a new entry, sorts it, animates it in, registers it and
 * reveals the filter tabs that contain it. Sort order comes from a prefab id to rank map that
 * Awake builds once from m_entrySortingOrder. Update runs a one-time drag hint on the first entry,
 * and each add, removal or clear raises m_onInventoryChange.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using I2.Loc;

public class Inventory : ObjectMenu
{
    //====================
    // member vars
    //====================
    [Tooltip("Callbacks for when an inventory change event occurs, such as new entry added, entry removed, or entry amount updated")]
    public InventoryEvent m_onInventoryChange;
    /// <summary>
    /// Flattened in Awake into one global rank per prefab id, following group order and then entry
    /// order within each group.
    /// </summary>
    [Tooltip("ObjectMenuData set that describes the order that inventory entries should display")]
    public ObjectMenuData[] m_entrySortingOrder;
    /// <summary>
    /// ShouldPulse checks the FilterSet of each of these tabs.
    /// </summary>
    [Tooltip("List of world objects that should not pulse when they are added to the inventory, by default any new entry pulses")]
    public ScrollTab[] m_nonPulsingGroups;
    [Tooltip("Tutorial UI to show players that they can drag entries into the environment to place them")]
    public GameObject m_dragIndicator;
    [Tooltip("Translation term of the drag indicator's subtitle")]
    public Text m_dragTranslationText;

    [Tooltip("Time in seconds for the feedback animation when an inventory entry changes in amount")]
    public float m_entryChangeTweenTime = 0.5f;
    [Tooltip("Easing function used when animating a new inventory entry into the menu")]
    public LeanTweenType m_newEntryEaseType = LeanTweenType.easeSpring;
    [Tooltip("Easing function to use when animating an inventory entry's change in amount")]
    public LeanTweenType m_amountChangeEaseType = LeanTweenType.easeInOutSine;

    protected string m_lastCollectedObjectName;
    protected string m_lastObjectPlaced;
    /// <summary>
    /// Holds one entry per prefab id; adding the same id again raises that entry's amount instead
    /// of creating a second entry.
    /// </summary>
    protected Dictionary<int, InventoryEntry> m_inventoryEntries = new Dictionary<int, InventoryEntry>();
    /// <summary>
    /// Maps prefab id to global sort rank; for example, two groups with 3 and 2 entries give ranks
    /// 0 to 2 and then 3 to 4.
    /// </summary>
    protected Dictionary<int, int> m_entryOrderMapping = new Dictionary<int, int>();

    [Tooltip("Time in seconds from the beginning of the game to wait before showing the drag indicator")]
    public float m_dragHintDisplayTime = 30f;
    protected float m_dragIndicationTimer;
    /// <summary>
    /// Set once the hint animates out; Reset zeroes the timer but leaves this flag set, so Update
    /// skips the hint from then on.
    /// </summary>
    protected bool m_dragIndicationComplete;

    [Tooltip("The color to tint the entry for the world object currently being held by the center magic hand")]
    public Color m_heldEntryTint = new Color(1f, 1f, 1f, 0.5f);
    /// <summary>
    /// Remembers the previously held id so that entry can be refreshed when a different one is
    /// held.
    /// </summary>
    protected int m_lastHeldEntryPrefabId;

    //====================
    // properties
    //====================
    public Dictionary<int, InventoryEntry> InventoryEntries { get { return m_inventoryEntries; } }
    public string LastCollectedObjectName { get { return m_lastCollectedObjectName; } }
    public string LastObjectPlaced { get { return m_lastObjectPlaced; } }

    //====================
    // member methods
    //====================
    protected override void Awake()
    {
        // The base setup runs before the events are registered and the sort map is built.
        base.Awake();

        GameplayEventManager.Register(GameplayEventId.WorldObjectDeleted, OnObjectDeleted);
        GameplayEventManager.Register(GameplayEventId.WorldObjectCollected, OnWorldObjectCollected);
        GameplayEventManager.Register(GameplayEventId.WorldObjectPlaced, OnWorldObjectPlaced);
        GameplayEventManager.Register(GameplayEventId.WorldObjectCompleted, OnWorldObjectCompleted);

        // record the starting positions of the entries (before we start sorting anything) to use as a reference when sorting new entries that are added in
        int sortOrderMappingStartIndex = 0;
        for (int i = 0, iLen = m_entrySortingOrder.Length; i < iLen; ++i)
        {
            ObjectMenuData groupEntry = m_entrySortingOrder[i];
            for (int j = 0, jLen = groupEntry.m_entries.Length; j < jLen; ++j)
            {
                // Dictionary.Add throws if the same prefab id appears twice anywhere in the
                // sorting data.
                m_entryOrderMapping.Add(groupEntry.m_entries[j].m_prefabId, sortOrderMappingStartIndex);
                sortOrderMappingStartIndex++;
            }
        }
    }


    public override void Reset()
    {
        base.Reset();

        // initially hide most tabs, only show the entries tab
        for (int i = 0, iLen = m_tabs.Length; i < iLen; ++i)
        {
            // Every tab starts hidden; AddInventoryEntry activates the tabs whose filter contains
            // an added prefab.
            m_tabs[i].gameObject.SetActive(false);
        }

        // reset the position of tabs by default
        if (m_entries.Count > 0)
        {
            ScrollToEntry(m_entries[0], true);
        }

        // Restarts the hint countdown.
        m_dragIndicationTimer = 0f;
    }


    public void Update()
    {
        if (m_dragIndicator == null || m_dragIndicationComplete)
        {
            return;
        }

        // The countdown runs only while the menu holds exactly one entry; with the default of 30,
        // the hint appears after 30 accumulated seconds, and a second entry pauses the count.
        if (m_entries.Count == 1 && m_dragIndicationTimer < m_dragHintDisplayTime)
        {
            m_dragIndicationTimer += Time.deltaTime;
            if (m_dragIndicationTimer >= m_dragHintDisplayTime)
            {
                // attach to the first entry in the menu and pop in
                OnLocalizationChanged();
                m_dragIndicator.SetActive(true);
                // Parenting to the first entry makes the hint follow that entry.
                m_dragIndicator.transform.SetParent(m_entries[0].transform);
                m_dragIndicator.transform.localScale = Vector3.zero;
                // Centres the hint on the entry horizontally and in depth while keeping its
                // height.
                m_dragIndicator.transform.localPosition = new Vector3(0f, m_dragIndicator.transform.localPosition.y, 0f);
                LeanTween.scale(m_dragIndicator, Vector3.one, 0.33f).setEase(LeanTweenType.easeInOutSine);
            }
        }
        else if (m_dragIndicator.activeSelf && m_entries.Count > 0 && m_entries[0].ObjectSpawned)
        {
            // animate out
            m_dragIndicationComplete = true;
            // Runs once the first entry's object has been spawned; the flag is set before the
            // tween starts, so this branch fires only once.
            LeanTween.scale(m_dragIndicator, Vector3.zero, 0.33f).setEase(LeanTweenType.easeInOutSine).setOnComplete(() => {
                // deactivate and reset transforms
                m_dragIndicator.transform.SetParent(transform);
                // Reparenting to the menu's own transform detaches the hint from the entry before
                // it is hidden.
                m_dragIndicator.SetActive(false);
            });
        }
    }

    public void OnLocalizationChanged()
    {
        if (m_dragTranslationText != null)
        {
            // The subtitle shows only when the language code does not contain "en": "fr" shows it
            // and "en-US" hides it; the match is on "en" anywhere in the code.
            m_dragTranslationText.gameObject.SetActive(!LocalizationManager.CurrentLanguageCode.Contains("en"));
        }
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameplayEventManager.Unregister(GameplayEventId.WorldObjectDeleted, OnObjectDeleted);
        GameplayEventManager.Unregister(GameplayEventId.WorldObjectCollected, OnWorldObjectCollected);
        GameplayEventManager.Unregister(GameplayEventId.WorldObjectPlaced, OnWorldObjectPlaced);
        GameplayEventManager.Unregister(GameplayEventId.WorldObjectCompleted, OnWorldObjectCompleted);
    }


    public void OnObjectDeleted(object obj)
    {
        BaseWorldObject deletedWorldObj = obj as BaseWorldObject;
        if (deletedWorldObj != null && deletedWorldObj.m_objectMenuEntryData != null)
        {
            // Refund data replaces the object's own entry data only when the flag is set and the
            // refund data exists.
            if (deletedWorldObj.m_objectMenuEntryData.m_useRefundData == true && deletedWorldObj.m_objectMenuEntryData.m_deleteRefundData != null)
            {
                // AddEntry routes to AddInventoryEntry with an amount of 1.
                AddEntry(deletedWorldObj.m_objectMenuEntryData.m_deleteRefundData);
            }
            else
            {
                AddEntry(deletedWorldObj.m_objectMenuEntryData);
            }
        }
    }


    public void OnWorldObjectCollected(object obj)
    {
        ObjectMenuEntryData entryData = obj as ObjectMenuEntryData;
        if (entryData != null)
        {
            // Falls back to the asset name when no display name is set.
            if (string.IsNullOrEmpty(entryData.m_displayName))
            {
                m_lastCollectedObjectName = entryData.name;
            }
            else
            {
                m_lastCollectedObjectName = entryData.m_displayName;
            }

            // An entry with a collect event id dispatches that event instead of being added to the
            // inventory.
            if (entryData.m_collectEventId != GameplayEventId.INVALID_ID)
            {
                GameplayEventManager.Dispatch(entryData.m_collectEventId, null);
            }
            else
            {
                // The delay is 2.5 times the bubble collect time, so a collect time of 0.4 s
                // delays the entry's tween or pulse by 1.0 s.
                AddInventoryEntry(entryData, amount: 1, delay: ObjectBubbleManager.Instance.m_collectIntoPlayerTime * 2.5f);
            }
        }
    }


    public void OnWorldObjectPlaced(object obj)
    {
        // In sandbox mode, placed objects create no entries.
        if (Game.Instance.IsSandboxMode)
        {
            return;
        }

        // find the world object, if it has ObjectMenuEntryData, register it
        BaseWorldObject worldObj = obj as BaseWorldObject;
        // Only objects that can be manipulated and whose entry data is grabbable in story mode get
        // a placeholder entry.
        if (worldObj != null && worldObj.m_objectMenuEntryData != null && worldObj.m_canBeManipulated && worldObj.m_objectMenuEntryData.m_storyModeGrabbable)
        {
            if (string.IsNullOrEmpty(worldObj.m_objectMenuEntryData.m_displayName))
            {
                m_lastObjectPlaced = worldObj.m_objectMenuEntryData.name;
            }
            else
            {
                m_lastObjectPlaced = worldObj.m_objectMenuEntryData.m_displayName;
            }
            CreateDummyEntry(worldObj);
        }
    }


    public void OnWorldObjectCompleted(object obj)
    {
        if (Game.Instance.IsSandboxMode)
        {
            return;
        }

        // find the world object, if it has ObjectMenuEntryData, register it
        BaseWorldObject worldObj = obj as BaseWorldObject;
        if (worldObj != null && worldObj.m_objectMenuEntryData != null && worldObj.m_canBeManipulated && worldObj.m_objectMenuEntryData.m_storyModeGrabbable)
        {
            // Same filter as for placement, but the name of the last placed object is not updated.
            CreateDummyEntry(worldObj);
        }
    }

    protected void CreateDummyEntry(BaseWorldObject worldObj)
    {
        // The lookup uses the gameplay prefab id from the entry data, not its m_prefabId.
        int prefabId = worldObj.m_objectMenuEntryData.GetGameplayPrefabID();

        // don't create dummy entry if entry already exists
        InventoryEntry entry;
        // Any existing entry for that id, even one with an amount of 0, means nothing is added.
        if (m_inventoryEntries.TryGetValue(prefabId, out entry) && entry != null)
        {
            return;
        }        

        // create an entry for the gameplay data object (through indirect reference living on the object menu entry data)
        GameObject prefab;
        if (PrefabManager.Instance.TryGetPrefab(prefabId, out prefab))
        {
            ObjectMenuEntryData entryData = prefab.GetComponent<ObjectMenuEntryData>();
            if (entryData != null)
            {
                // Adds the entry with an amount of 0, no delay and no auto scroll, so the menu
                // does not move, and the pulse after the pop-in is skipped while the amount stays
                // 0.
                AddInventoryEntry(entryData, amount: 0, delay: 0f, optAutoScroll: false);
            }
        }
    }


    // ObjectMenu
    public override ObjectMenuEntry AddEntry(ObjectMenuEntryData data)
    {
        return AddInventoryEntry(data);
    }


    public InventoryEntry AddInventoryEntry(ObjectMenuEntryData data, int amount = 1, float delay = 0f, bool optAutoScroll = true)
    {
        InventoryEntry entry;
        // A null value stored under the id counts as missing and is replaced by a new entry.
        if (m_inventoryEntries.TryGetValue(data.m_prefabId, out entry) && entry != null)
        {
            // For example, an entry holding 2 that collects 1 becomes 3.
            entry.m_amount += amount;
            // While the entry is still tweening, the display updates at once; otherwise a single
            // pulse plays after the delay, and the display updates when it completes.
            if (LeanTween.isTweening(entry.gameObject))
            {
                entry.UpdateAmountDisplay();
            }
            else
            {
                entry.Pulse(m_entryChangeTweenTime, m_amountChangeEaseType, numTimes: 1, delay: delay, onComplete: entry.UpdateAmountDisplay);
            }
        }
        else
        {
            // The base menu creates the entry, and the cast expects it to be an InventoryEntry.
            entry = base.AddEntry(data) as InventoryEntry;
            // Sorting happens before ScrollToEntry, so the scroll targets the entry's final
            // sibling position.
            InsertEntryIntoSortedPosition(entry);
            if (optAutoScroll)
            {
                ScrollToEntry(entry, false);
            }
            entry.m_amount = amount;
            entry.UpdateAmountDisplay();
            // Registered under the entry data's m_prefabId, which is the key that later lookups
            // and RemoveEntry use.
            RegisterEntry(entry.Data.m_prefabId, entry);

            // animate the entry into place
            entry.transform.localScale = Vector3.zero;
            // A prefab collected before only pops in; a first collection also records the prefab
            // and may start an endless pulse.
            if (Game.Instance != null && Game.Instance.ObjectHasBeenCollectedBefore(data.m_prefabId))
            {
                LeanTween.scale(entry.gameObject, Vector3.one, m_entryChangeTweenTime).setEase(m_newEntryEaseType).setDelay(delay);
            }
            else
            {
                if (Game.Instance != null)
                {
                    // Recording the first collection makes later new entries for this prefab skip
                    // the pulse branch.
                    Game.Instance.RegisterObjectCollected(data);
                }    
                
                LeanTween.scale(entry.gameObject, Vector3.one, m_entryChangeTweenTime).setEase(m_newEntryEaseType).setDelay(delay).setOnComplete(() =>
                {
                    // The amount is checked when the tween finishes, so a placeholder entry with 0
                    // does not pulse, and the pulse repeats endlessly (numTimes -1) unless a
                    // non-pulsing group contains the prefab.
                    if (ShouldPulse(entry) && entry.m_amount > 0)
                    {
                        entry.Pulse(0.5f, LeanTweenType.easeInOutSine, numTimes: -1, delay: 0f, onComplete: null);
                    }
                });
            }

            // activate any filter tabs that do not yet contain this item, animate any that do
            for (int tabIndex = 0, tabLen = m_tabs.Length; tabIndex < tabLen; ++tabIndex)
            {
                ScrollTab tab = m_tabs[tabIndex];
                // Only inactive tabs whose filter contains the prefab are activated and scaled in,
                // with the same delay as the entry; tabs that are already active are left as they
                // are.
                if (!tab.gameObject.activeSelf && tab.FilterSet.Contains(entry.Data.m_prefabId))
                {
                    tab.gameObject.SetActive(true);
                    tab.transform.localScale = Vector3.zero;
                    LeanTween.scale(tab.gameObject, Vector3.one, m_entryChangeTweenTime).setEase(m_newEntryEaseType).setDelay(delay);
                }
            }
        }

        // Raised on both paths, whether the amount changed or a new entry was added.
        m_onInventoryChange.Invoke(this);

        return entry;
    }


    public void RegisterEntry(int prefabId, InventoryEntry entry)
    {
        // The indexer overwrites any entry already stored under the id.
        m_inventoryEntries[prefabId] = entry;
    }


    protected void InsertEntryIntoSortedPosition(ObjectMenuEntry entry)
    {
        // default position is at the end (before the filler)
        int synchedEntryIndex = m_entryEndFiller.GetSiblingIndex() - 1;

        // first entry is already in the right spot
        int replacingEntryIndex;
        // Sorting happens only when other entries exist and the prefab has a rank.
        if (m_entries.Count > 1 && m_entryOrderMapping.TryGetValue(entry.Data.m_prefabId, out replacingEntryIndex))
        {
            // find the highest index that is sorted before the entry data's index
            int highestReplacingEntryIndex = -1;
            // Finds the entry with the highest rank below the new one and places the new entry
            // right after it; with ranks 1, 4 and 7 present, a new rank 5 goes after the rank-4
            // entry.
            for (int i = 0, iLen = m_entries.Count; i < iLen; ++i)
            {
                ObjectMenuEntry currentEntry = m_entries[i];
                if (currentEntry == entry)
                {
                    // don't test our entry against itself
                    continue;
                }

                int entryIndex;
                if (m_entryOrderMapping.TryGetValue(currentEntry.Data.m_prefabId, out entryIndex))
                {
                    if (entryIndex < replacingEntryIndex && entryIndex > highestReplacingEntryIndex)
                    {
                        highestReplacingEntryIndex = entryIndex;
                        synchedEntryIndex = currentEntry.transform.GetSiblingIndex() + 1;
                    }
                }
            }

            // When no lower-ranked entry exists (for example, a new rank 0), the entry goes to the
            // first slot after the start filler.
            if (highestReplacingEntryIndex == -1)
            {
                synchedEntryIndex = m_entryStartFiller.GetSiblingIndex() + 1;
            }
        }
        entry.transform.SetSiblingIndex(synchedEntryIndex);
    }

    public void UpdateHeldEntry(int prefabId)
    {
        InventoryEntry entry;
        // The previously held entry is refreshed first, so re-holding the same id reapplies the
        // tint after the refresh.
        if (m_inventoryEntries.TryGetValue(m_lastHeldEntryPrefabId, out entry) && entry != null)
        {
            entry.UpdateAmountDisplay();
        }

        if (m_inventoryEntries.TryGetValue(prefabId, out entry) && entry != null)
        {
            // With the default tint, the icon keeps its colour at half alpha.
            entry.m_icon.color = m_heldEntryTint;
        }

        m_lastHeldEntryPrefabId = prefabId;
    }


    public override void RemoveEntry(ObjectMenuEntry entry)
    {
        // The entry leaves the map before the base removes it, and listeners are told afterwards.
        m_inventoryEntries.Remove(entry.Data.m_prefabId);
        base.RemoveEntry(entry);

        m_onInventoryChange.Invoke(this);
    }


    public override void Clear()
    {
        base.Clear();
        // The id map is emptied along with the base menu's entries.
        m_inventoryEntries.Clear();

        m_onInventoryChange.Invoke(this);
    }

    public bool ShouldPulse(ObjectMenuEntry entry)
    {
        // Returns false if any non-pulsing group's filter contains the prefab; an empty array
        // means every entry pulses.
        for (int i = 0, iLen = m_nonPulsingGroups.Length; i < iLen; ++i)
        {
            if (m_nonPulsingGroups[i].FilterSet.Contains(entry.Data.m_prefabId))
            {
                return false;
            }
        }
        return true;
    }

    //================
    // custom unity event to pass in data to listener methods
    //================
    [System.Serializable]
    public class InventoryEvent : UnityEvent<Inventory> { }
}
