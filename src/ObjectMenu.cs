/*
 * Builds and runs a horizontally scrolling menu of world-object entries, and spawns and places the
 * objects picked from it. Init creates the filler cells once, then rebuilds one entry per non-null
 * entry data from the ObjectMenuData groups, inserting each just before the end filler. Entries
 * call back into the spawning methods: SpawnObjectInMagicHand puts a new instance in the magic
 * hand, MoveObjectToPinPos and HoldMagicHandAtPinPos move it while the pointer is held, and
 * LetGoOfObject or DespawnObject finish it. m_initialGrabCompleted and m_lastSpawnedObjectName are
 * the state shared across those calls. Scrolling, the WorldObjectNeeded gameplay event and tab
 * highlighting all work from an entry's sibling index or prefab id.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Audio;
using System.Collections;

public class ObjectMenu : MonoBehaviour
{
    [Tooltip("Whether or not to disable entries that have not been collected in story mode")]
    public bool m_bFilterByCollection;

    [Tooltip("Sprite used to show that a world object has not yet been collected")]
    public Sprite m_questionSprite;

    [Tooltip("Set of world objects to populate the menu with")]
    public ObjectMenuData[] m_datas;

    [Tooltip("Prefab template to use for each entry")]
    public GameObject m_objectMenuEntryPrefab;

    [Tooltip("Parent transform to place newly created entries under")]
    public Transform m_entryContainer;

    [Tooltip("Magic hand used to animate placement of world objects spawned using the menu")]
    public MagicHand m_magicHand;

    [Tooltip("UI component responsible for allowing the menu to be scrolled")]
    public ScrollRect m_scrollRect;

    [Tooltip("UI component that lays out each entry with the correct spacing")]
    public GridLayoutGroup m_grid;

    [Tooltip("Whether or not the UI is setup to have entries appear from the center line")]
    public bool m_isCentered;

    [Tooltip("List of tabs used for quickly scrolling to sections of the menu")]
    public ScrollTab[] m_tabs;

    [Tooltip("Number of filler cells used to allow scrolling beyond the existing entries")]
    public int m_numFiller = 4;

    /// <summary>
    /// Live entries in the order they were added; this matches their layout order because AddEntry
    /// inserts each new one just before the end filler.
    /// </summary>
    protected List<ObjectMenuEntry> m_entries = new List<ObjectMenuEntry>();
    public List<ObjectMenuEntry> Entries
    {
        get { return m_entries; }
    }

    /// <summary>
    /// Transparent cells that pad the content so the first and last entries can be scrolled to the
    /// centre; set once by the first Init and kept across Clear.
    /// </summary>
    protected Transform m_entryStartFiller;
    protected Transform m_entryEndFiller;

    protected string m_lastSpawnedObjectName;
    public string LastSpawnedObjectName
    {
        get { return m_lastSpawnedObjectName; }
    }

    /// <summary>
    /// False until the hand has finished its first move after a spawn; HoldMagicHandAtPinPos
    /// ignores pointer positions until it turns true.
    /// </summary>
    private bool m_initialGrabCompleted;

    protected virtual void Awake()
    {
        if (m_entryContainer == null)
        {
            m_entryContainer = transform;
        }

        if (m_scrollRect == null)
        {
            m_scrollRect = GetComponentInChildren<ScrollRect>();
        }

        if (m_grid == null)
        {
            m_grid = m_scrollRect.content.GetComponent<GridLayoutGroup>();
        }

        // Paired with the Unregister in OnDestroy, so the handler is removed when this menu is
        // destroyed.
        GameplayEventManager.Register(GameplayEventId.WorldObjectNeeded, OnWorldObjectNeeded);
    }

    protected virtual void Start()
    {
        Reset();
    }

    public virtual void Reset()
    {
        Init(m_datas);
    }

    protected virtual void OnDestroy()
    {
        GameplayEventManager.Unregister(GameplayEventId.WorldObjectNeeded, OnWorldObjectNeeded);
    }

    #region Init / Add / Clear

    // Init (clear and add)
    public virtual void Init(ObjectMenuData[] datas)
    {
        // add filler entries
        for (int i = 0, max = m_entryEndFiller == null ? m_numFiller * 2 : 0; i < max; i++)
        {
            // Runs only while m_entryEndFiller is unset, so fillers are made on the first Init
            // alone. With m_numFiller = 4 it makes 8 cells at indices 0..7; index 3 becomes the
            // start filler and index 4 the end filler.
            var go = new GameObject("Filler");
            var img = go.AddComponent<Image>();
            img.color = Color.clear;
            go.transform.SetParent(m_scrollRect.content.transform);
            go.transform.localScale = Vector3.one;
            if (i == m_numFiller)
            {
                m_entryEndFiller = go.transform;
            }
            else if (i == m_numFiller - 1)
            {
                m_entryStartFiller = go.transform;
            }
        }

        // Removes only the entries; the fillers are not in m_entries and survive.
        Clear();

        m_datas = datas;
        // A null set leaves the menu empty apart from the fillers.
        if (m_datas == null)
        {
            return;
        }

        for (int i = 0, imax = m_datas.Length; i < imax; i++)
        {
            var data = m_datas[i];
            for (int j = 0, jmax = data.m_entries.Length; j < jmax; j++)
            {
                if (data.m_entries[j] == null)
                {
                    continue;
                }

                AddEntry(data.m_entries[j]);
            }
        }

        (m_scrollRect.content.transform as RectTransform).anchoredPosition = Vector2.zero;

        if (m_entries.Count > 0 && m_tabs.Length > 0)
        {
            // Only the first tab is selected here; after that, UpdateActiveTab keeps the highlight
            // in step with scrolling.
            m_tabs[0].SelectSelf();
        }
    }

    protected virtual void OnWorldObjectNeeded(System.Object obj)
    {
        // A hidden menu neither pulses nor scrolls.
        if (!gameObject.activeSelf)
        {
            return;
        }

        var data = obj as ObjectMenuEntryData;
        if (data != null)
        {
            for (int i = 0, imax = m_entries.Count; i < imax; i++)
            {
                var entry = m_entries[i];
                // Only the first entry with a matching prefab id reacts: it pulses for half a
                // second and the menu scrolls to it.
                if (entry.Data.m_prefabId == data.m_prefabId)
                {
                    entry.Pulse(0.5f, LeanTweenType.easeInOutSine);
                    ScrollToEntry(entry);
                    return;
                }
            }
        }
    }

    // Add entry
    public virtual ObjectMenuEntry AddEntry(ObjectMenuEntryData data)
    {
        var go = GameObject.Instantiate(m_objectMenuEntryPrefab);
        go.transform.SetParent(m_entryContainer, false);
        // Taking the end filler's index pushes that filler one place right, so entries stay
        // between the two fillers in the order added.
        go.transform.SetSiblingIndex(m_entryEndFiller.GetSiblingIndex());

        var entry = go.GetComponent<ObjectMenuEntry>();
        // Init runs before the collection check, so the question sprite below overrides the icon
        // that Init set.
        entry.Init(this, data);

        if (m_bFilterByCollection)
        {
            if (!Game.Instance.m_collectedObjects.Contains(data.m_prefabId))
            {
                entry.m_icon.sprite = m_questionSprite;
                // Turning off raycasting keeps an uncollected entry from receiving pointer input.
                entry.m_icon.raycastTarget = false;
            }
        }

        m_entries.Add(entry);
        return entry;
    }

    public virtual void UpdateEntries()
    {
        if (m_bFilterByCollection)
        {
            for (int i = 0, max = m_entries.Count; i < max; i++)
            {
                var entry = m_entries[i];
                if (Game.Instance.m_collectedObjects.Contains(entry.Data.m_prefabId))
                {
                    // Init is run again so a newly collected entry gets its real icon back in
                    // place of the question sprite.
                    entry.Init(this, entry.Data);
                    entry.m_icon.raycastTarget = true;
                }
                else
                {
                    entry.m_icon.sprite = m_questionSprite;
                    entry.m_icon.raycastTarget = false;
                }
            }
        }
    }

    // Remove entry
    public virtual void RemoveEntry(ObjectMenuEntry entry)
    {
        m_entries.Remove(entry);
        // Destroys the entry's GameObject as well as dropping it from the list.
        Destroy(entry.gameObject);
    }

    // Clear all enties
    public virtual void Clear()
    {
        for (int i = 0, max = m_entries.Count; i < max; i++)
        {
            GameObject.Destroy(m_entries[i].gameObject);
        }
        m_entries.Clear();
    }
    #endregion

    #region Scrolling
    // Scroll to entry
    public virtual void ScrollToEntry(ObjectMenuEntry entry, bool optInstant = false)
    {
        if (optInstant)
        {
            // scroll to the entry instantly
            var rectTrans = m_scrollRect.content.transform as RectTransform;
            var anchorPos = rectTrans.anchoredPosition;
            // The target x is the sibling index times the cell pitch (cell width plus spacing).
            // Fillers count as children here. When centred, the index is measured from the middle
            // child. Example: 11 children gives a middle of 5, so an entry at index 4 yields (5 -
            // 4) * pitch.
            var sibIndex = (float)entry.transform.GetSiblingIndex();
            if (m_isCentered)
            {
                var childCount = (float)rectTrans.childCount - 1;
                sibIndex = (childCount / 2f) - sibIndex;
            }
            sibIndex *= m_grid.cellSize.x + m_grid.spacing.x;
            anchorPos.x = sibIndex;
            rectTrans.anchoredPosition = anchorPos;
        }
        else if (gameObject.activeInHierarchy)
        {
            // scroll smoothly to the entry
            StartCoroutine(ScrollTo(entry, 0.5f));
        }
    }

    // Scroll to entry coroutine
    IEnumerator ScrollTo(ObjectMenuEntry entry, float time)
    {
        float timer = 0f;
        var rectTrans = m_scrollRect.content.transform as RectTransform;
        // Computes the same target x as the instant branch of ScrollToEntry.
        var dest = (float)entry.transform.GetSiblingIndex();
        if (m_isCentered)
        {
            var childCount = (float)rectTrans.childCount - 1;
            dest = (childCount / 2f) - dest;
        }

        dest *= m_grid.cellSize.x + m_grid.spacing.x;
        var anchor = rectTrans.anchoredPosition;

        while (timer < time)
        {
            timer += Time.deltaTime;
            // Each frame lerps from the current x, not the starting x, and the fraction grows with
            // elapsed time. The motion therefore eases out and reaches the target when timer
            // passes time.
            anchor.x = Mathf.Lerp(anchor.x, dest, Mathf.Clamp01(timer / time));
            rectTrans.anchoredPosition = anchor;
            yield return new WaitForEndOfFrame();
        }

        // Snaps to the exact target, because the last lerp step can stop short.
        anchor.x = dest;
        rectTrans.anchoredPosition = anchor;
    }
    #endregion

    #region Spawning
    public void PlaySpawnAudio(ObjectMenuEntryData entryData)
    {
        if (entryData == null)
        {
            return;
        }

        // The entry's own spawn sound takes priority. Otherwise the sound of the first group
        // holding the same prefab id is used, and if that group has none, nothing plays.
        if (entryData.m_spawnAudioEventData != null)
        {
            AudioManager.Instance.Play(entryData.m_spawnAudioEventData);
        }
        else
        {
            var parentMenuData = FindParentMenuData(entryData);
            if (parentMenuData != null && parentMenuData.m_spawnAudioEventData != null && parentMenuData.m_spawnAudioEventData != null)
            {
                AudioManager.Instance.Play(parentMenuData.m_spawnAudioEventData);
            }
        }
    }

    public ObjectMenuData FindParentMenuData(ObjectMenuEntryData entryData)
    {
        // Matches by prefab id rather than reference and returns the first group found, so an id
        // listed in several groups resolves to the earliest one.
        for (int i = 0, imax = m_datas.Length; i < imax; i++)
        {
            var data = m_datas[i];
            for (int j = 0, jmax = data.m_entries.Length; j < jmax; j++)
            {
                if (data.m_entries[j] != null && data.m_entries[j].m_prefabId == entryData.m_prefabId)
                {
                    return data;
                }
            }
        }

        return null;
    }

    public void SpawnAndPinObject(ObjectMenuEntryData entryData)
    {
        SpawnObjectInMagicHand(entryData);
        PlaySpawnAudio(entryData);
        // Places the new object at once; this is the tap path, with no pointer-driven drag.
        m_magicHand.Place(m_magicHand.IsAnimating);

        // The recorded name falls back to the asset's name when no display name is set.
        if (string.IsNullOrEmpty(entryData.m_displayName))
        {
            m_lastSpawnedObjectName = entryData.name;
        }
        else
        {
            m_lastSpawnedObjectName = entryData.m_displayName;
        }
    }

    public void SpawnObjectInMagicHand(ObjectMenuEntryData entryData)
    {
        if (m_magicHand.Target != null)
        {
            // While the hand holds a Key, nothing is spawned and the Key stays in the hand.
            if (m_magicHand.Target is Key)
            {
                return;
            }

            // Any other held object has its pending hand coroutine cancelled and its placement
            // completed before the new one is made.
            m_magicHand.CancelCoroutine();
            m_magicHand.OnPlaceComplete(true);
        }

        Game.Instance.PlayGenericInteractionAudioEvent();

        // Spawns at the hand's target point, rotated to face back along that point's forward axis.
        var spawnedGo = GameObject.Instantiate(entryData.GetPrefab(), m_magicHand.m_targetParentPos.position, Quaternion.LookRotation(-m_magicHand.m_targetParentPos.forward, m_magicHand.m_targetParentPos.up));

        var pinnable = spawnedGo.GetComponent<Pinnable>();
        if (pinnable != null && pinnable.m_flipOrientation)
        {
            // Pinnables that set m_flipOrientation use the target point's own rotation instead of
            // the reversed facing.
            spawnedGo.transform.rotation = m_magicHand.m_targetParentPos.rotation;
        }

        // The object is made the hand's target before it is parented to the hand.
        m_magicHand.SetTarget(spawnedGo.GetComponent<BaseWorldObject>());
        m_magicHand.ParentTargetToHand();
    }

    public void MoveObjectToPinPos(Vector3 inputPos, bool optInstant = false)
    {
        // An instant move means the grab is already complete. Otherwise HoldMagicHandAtPinPos
        // skips frames until the hand's animation ends.
        m_initialGrabCompleted = optInstant;
        m_magicHand.MoveHandToRayPoint(inputPos, null, optInstant, true);
    }

    public void HoldMagicHandAtPinPos(Vector3 inputPos)
    {
        // The frame in which the animation is found finished only sets the flag; following begins
        // on the next call.
        if (!m_initialGrabCompleted)
        {
            // wait a frame (e.g. UI animation) before starting the drag
            if (!m_magicHand.IsAnimating)
            {
                m_initialGrabCompleted = true;
            }
        }
        else
        {
            // do the drag
            m_magicHand.MoveHandToRayPoint(inputPos, null, true, true);
        }
    }

    public void LetGoOfObject(Vector3 inputPos)
    {
        if (m_magicHand.Target != null)
        {
            // Objects without menu entry data keep the previous name; the spawn sound is still
            // attempted, and PlaySpawnAudio returns on null.
            if (m_magicHand.Target.m_objectMenuEntryData != null)
            {
                if (string.IsNullOrEmpty(m_magicHand.Target.m_objectMenuEntryData.m_displayName))
                {
                    m_lastSpawnedObjectName = m_magicHand.Target.m_objectMenuEntryData.name;
                }
                else
                {
                    m_lastSpawnedObjectName = m_magicHand.Target.m_objectMenuEntryData.m_displayName;
                }
            }

            PlaySpawnAudio(m_magicHand.Target.m_objectMenuEntryData);
        }

        m_magicHand.Place(inputPos, true);
    }

    public void DespawnObject()
    {
        // The target is read before LetGo and Retract, so it can still be deleted after the hand
        // has let go.
        var obj = m_magicHand.Target;
        m_magicHand.LetGo();
        m_magicHand.Retract();

        if (obj != null)
        {
            Utils.DeleteWorldObject(obj, false);
        }
    }

    #endregion

    #region Tabs
    public void OnScroll(Vector2 scrollPos)
    {
        UpdateActiveTab();
    }

    public void UpdateActiveTab()
    {
        if (m_tabs != null && m_tabs.Length > 0)
        {
            // Each active tab is highlighted when its filter set contains the prefab id of the
            // entry under the menu's centre; when no entry is found there, the tabs are left as
            // they were.
            var result = GetCenterEntry();
            if (result != null)
            {
                for (int i = 0, max = m_tabs.Length; i < max; i++)
                {
                    var tab = m_tabs[i];
                    if (tab.gameObject.activeSelf)
                    {
                        tab.SetDisplayState(m_tabs[i].FilterSet.Contains(result.Data.m_prefabId));
                    }
                }
            }
        }
    }
    #endregion

    public ObjectMenuEntry GetCenterEntry()
    {
        // get an entry ref via a world space raycast instead of matching up rects and visual center
        var allResults = UIManager.Instance.RaycastGraphics(m_scrollRect.transform.position);
        if (allResults.Count > 0)
        {
            return allResults[0].gameObject.GetComponent<ObjectMenuEntry>();
        }

        return null;
    }
}
