/*
 * Menu button for one world object, which turns taps, holds and drags into spawning and placing
 * that object through its parent ObjectMenu. A tap spawns and places at once. A hold spawns at
 * screen centre and follows the pointer once it leaves all UI. A drag scrolls the menu until the
 * pointer leaves the UI, then spawns under the pointer. m_objectSpawned records whether the
 * current gesture created an object; the release paths read it to place or despawn, and subclasses
 * read it to react to a spawn.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ObjectMenuEntry : BaseButton, IDraggable, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Tooltip("Image component that display the world object's icon")]
    public Image m_icon;

    [Tooltip("Text component that displays the world object's name")]
    public Text m_label;

    protected ObjectMenu m_parent;
    protected ObjectMenuEntryData m_data;
    public ObjectMenuEntryData Data
    {
        get { return m_data; }
    }

    protected bool m_objectSpawned;
    public bool ObjectSpawned
    {
        get { return m_objectSpawned; }
    }

    /// <summary>
    /// Set once the held pointer stops hitting any UI graphic, and never cleared during that hold;
    /// from then on the hand follows the pointer instead of screen centre.
    /// </summary>
    protected bool m_holdWasDraggedOff;

    public virtual void Init(ObjectMenu parent, ObjectMenuEntryData data)
    {
        m_parent = parent;
        m_data = data;

        // A sprite hides the text label; without one the label shows the display name, or nothing.
        if (m_data.m_iconSprite != null)
        {
            m_icon.sprite = m_data.m_iconSprite;
            m_label.gameObject.SetActive(false);
        }
        else
        {
            m_label.gameObject.SetActive(true);
            if (!string.IsNullOrEmpty(m_data.m_displayName))
            {
                m_label.text = m_data.m_displayName;
            }
            else
            {
                m_label.text = string.Empty;
            }
        }
    }

    public override void OnTap(Vector3 inputPos)
    {
        // While the hand already holds something, a tap opens the grab UI for this prefab instead
        // of spawning.
        if (m_parent.m_magicHand.Target != null)
        {
            UIManager.Instance.GrabObject(m_data.m_prefabId);
            DoTapFeedback();
            return;
        }

        base.OnTap(inputPos);

        // With a floating targeting indicator, nothing spawns; ShowNoDisplay is dispatched and
        // m_objectSpawned is cleared.
        if (Game.Instance.PlayerInputManager.m_targetingIndicator.TargetingIndicatorIsFloating)
        {
            GameplayEventManager.Dispatch(GameplayEventId.ShowNoDisplay, null);
            m_objectSpawned = false;
        }
        else
        {
            m_parent.SpawnAndPinObject(m_data);
            m_objectSpawned = true;
        }
    }

    public override void OnHoldStart(Vector3 inputPos)
    {
        base.OnHoldStart(inputPos);

        // With the hand occupied, m_objectSpawned stays false, which makes OnHold and OnHoldEnd do
        // nothing for this hold.
        if (m_parent.m_magicHand.Target != null)
        {
            UIManager.Instance.GrabObject(m_data.m_prefabId);
            m_objectSpawned = false;
            return;
        }

        m_holdWasDraggedOff = false;
        m_objectSpawned = true;

        m_parent.SpawnObjectInMagicHand(m_data);
        m_parent.MoveObjectToPinPos(Game.Instance.PlayerInputManager.ScreenCenter);
    }

    public override void OnHold(Vector3 inputPos)
    {
        base.OnHold(inputPos);

        if (!m_objectSpawned)
        {
            return;
        }

        if (!m_holdWasDraggedOff)
        {
            // While every raycast still hits UI, the pointer is treated as on the menu and the
            // hand stays at screen centre.
            var results = Game.Instance.PlayerInputManager.RaycastGraphics(inputPos);
            if (results.Count <= 0)
            {
                m_holdWasDraggedOff = true;
            }
        }

        if (m_holdWasDraggedOff)
        {
            m_parent.HoldMagicHandAtPinPos(inputPos);
        }
        else
        {
            m_parent.HoldMagicHandAtPinPos(Game.Instance.PlayerInputManager.ScreenCenter);
        }
    }

    public override void OnHoldEnd(Vector3 inputPos)
    {
        base.OnHoldEnd(inputPos);

        if (!m_objectSpawned)
        {
            return;
        }

        if (m_holdWasDraggedOff)
        {
            FinalizeObjectPlacement(inputPos);
        }
        else
        {
            // An object held without leaving the menu is placed at screen centre without the UI
            // overlay check, since that point would usually hit the menu.
            FinalizeObjectPlacement(Game.Instance.PlayerInputManager.ScreenCenter, false);
        }
    }

    public virtual void OnDragStart(Vector3 inputPos)
    {
        // A drag starts out as a menu scroll; OnDrag may later spawn.
        m_objectSpawned = false;
    }

    public virtual void OnDrag(Vector3 inputPos)
    {
        if (m_objectSpawned)
        {
            m_parent.HoldMagicHandAtPinPos(inputPos);
            DoHoldFeedback();
        }
        else
        {
            if (m_parent.m_magicHand.Target != null)
            {
                // if the magic hand is occupied, don't spawn and don't drag the menu
                return;
            }

            // wait until we are off the menu before spawning the object
            var results = Game.Instance.PlayerInputManager.RaycastGraphics(inputPos);
            if (results.Count <= 0)
            {
                DoHoldStartFeedback();
                m_objectSpawned = true;

                m_parent.SpawnObjectInMagicHand(m_data);
                // The instant move marks the grab complete, so the hand follows the pointer from
                // the next drag frame.
                m_parent.MoveObjectToPinPos(inputPos, true);
            }
        }
    }

    public virtual void OnDragEnd(Vector3 inputPos)
    {
        DoHoldEndFeedback();
        FinalizeObjectPlacement(inputPos);
    }

    protected virtual void FinalizeObjectPlacement(Vector3 inputPos, bool checkForUIOverlay = true)
    {
        if (!m_objectSpawned)
        {
            return;
        }

        bool placeObject = true;

        if (checkForUIOverlay)
        {
            // The drop is cancelled if the pointer is over any UI graphic other than an
            // ObjectGrabButton or SizeModifierButton; those two are skipped and do not block
            // placing.
            var results = Game.Instance.PlayerInputManager.RaycastGraphics(inputPos);
            for (int i = 0, imax = results.Count; i < imax; i++)
            {
                var result = results[i];
                if (result.gameObject != null)
                {
                    var grabButton = result.gameObject.GetComponent<ObjectGrabButton>();
                    if (grabButton != null)
                    {
                        continue;
                    }

                    var sizeButton = result.gameObject.GetComponent<SizeModifierButton>();
                    if (sizeButton != null)
                    {
                        continue;
                    }

                    placeObject = false;
                    break;
                }
            }
        }

        if (placeObject)
        {
            if (Game.Instance.PlayerInputManager.m_targetingIndicator.TargetingIndicatorIsFloating)
            {
                GameplayEventManager.Dispatch(GameplayEventId.ShowNoDisplay, null);
                // A floating targeting indicator also cancels the drop: the object is deleted and
                // the no-display event is sent.
                m_parent.DespawnObject();
                m_objectSpawned = false;
            }
            else
            {
                m_parent.LetGoOfObject(inputPos);
                // Cancels any tweens on this entry, with the second argument asking their
                // completion callbacks to run.
                LeanTween.cancel(gameObject, true);
            }
        }
        else
        {
            m_parent.DespawnObject();
            m_objectSpawned = false;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Pointer drag events are forwarded to the menu's ScrollRect, so dragging an entry scrolls
        // the menu.
        m_parent.m_scrollRect.OnBeginDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (m_objectSpawned)
        {
            // once we've spawned an object we want the menu to stop off scrolling so we don't move away from the entry under our finger
            m_parent.m_scrollRect.OnEndDrag(eventData);
        }
        else
        {
            // we haven't spawned an object yet, move the menu
            m_parent.m_scrollRect.OnDrag(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        m_parent.m_scrollRect.OnEndDrag(eventData);
    }
}
