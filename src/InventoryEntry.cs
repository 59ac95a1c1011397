using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// Menu entry that keeps a count of its world object. At zero the entry is greyed out, and taps,
/// holds and drags go to the grab UI instead of spawning.
/// </summary>
public class InventoryEntry : ObjectMenuEntry
{
    [Tooltip("Icon indicating this world object can be grabbed from the environment")]
    public GameObject m_grabIcon;

    [Tooltip("Parent game object that holds the amount display")]
    public GameObject m_amountContainer;

    [Tooltip("The label that displays the amount")]
    public Text m_amountLabel;

    [Tooltip("The number of this world object the player current has")]
    public int m_amount = 1;

    private bool m_handIsOccupied = false;

    public override void Init(ObjectMenu parent, ObjectMenuEntryData data)
    {
        base.Init(parent, data);

        UpdateAmountDisplay();
    }

    // sets the amount display to show what we currently have
    public void UpdateAmountDisplay()
    {
        // The amount badge only appears for two or more, so a single item shows just its icon.
        m_amountContainer.SetActive(m_amount > 1);
        m_amountLabel.text = m_amount.ToString();
        if (m_amount > 0)
        {
            m_icon.color = Color.white;
            m_grabIcon.SetActive(false);
        }
        else
        {
            // This runs before the grab icon is set, so the grab flag below may come from the
            // refund data that replaced m_data.
            UpdateInventoryRegistry();
            m_icon.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            m_grabIcon.SetActive(m_data.m_storyModeGrabbable);
        }
    }

    protected virtual void UpdateInventoryRegistry()
    {
        if (m_data.m_useRefundData && m_data.m_deleteRefundData != null)
        {
            // Replaces this entry's data and re-registers it under the refund prefab id. Later
            // calls read the new data's own refund fields, so a chain advances one link per call.
            m_data = m_data.m_deleteRefundData;
            (m_parent as Inventory).RegisterEntry(m_data.m_prefabId, this);
        }
    }

    public override void OnTap(Vector3 inputPos)
    {
        // in case the player has nothing; defer to the long tap behaviour
        if (m_amount <= 0 || m_parent.m_magicHand.Target != null)
        {
            UpdateInventoryRegistry();
            // show the grab UI to the player
            UIManager.Instance.GrabObject(m_data.m_prefabId);

            DoTapFeedback();

            return;
        }

        // we have something to tap-spawn
        base.OnTap(inputPos);

        // The base sets m_objectSpawned false when the targeting indicator is floating, so nothing
        // is deducted then.
        if (m_objectSpawned)
        {
            DeductAmount();
        }
    }

    public override void OnHoldStart(Vector3 inputPos)
    {
        // in case the player has nothing; defer to the tap behaviour
        if (m_amount <= 0)
        {
            OnTap(inputPos);
            return;
        }

        // we have something to spawn (spawn is deferred to base call)
        base.OnHoldStart(inputPos);
    }

    public override void OnHold(Vector3 inputPos)
    {
        // in case the player has nothing; we don't need to update anything on hold
        if (m_amount <= 0)
        {
            return;
        }

        base.OnHold(inputPos);
    }

    public override void OnHoldEnd(Vector3 inputPos)
    {
        // in case the player has nothing
        if (m_amount <= 0)
        {
            // but we have something in one hand already then use that instead
            if (m_parent.m_magicHand.Target != null)
            {
                OnTap(inputPos);
            }

            return;
        }

        // we have something to release (place down)
        base.OnHoldEnd(inputPos);

        // deduct from the inventory once we've successfully spawned this object
        if (m_objectSpawned)
        {
            DeductAmount();
        }
    }

    public override void OnDragStart(Vector3 inputPos)
    {
        // if the magic hand is occupied, don't spawn and don't drag the menu
        if (m_parent.m_magicHand.Target != null)
        {
            // OnDrag and OnDragEnd test this flag rather than the hand, so the whole drag stays
            // ignored even if the hand frees up mid-drag.
            m_handIsOccupied = true;
            return;
        }
        else
        {
            m_handIsOccupied = false;
        }

        base.OnDragStart(inputPos);
    }

    public override void OnDrag(Vector3 inputPos)
    {
        // in case the player has nothing; scrolling is handled by the canvas, nothing extra to do/update here
        if (m_amount <= 0 || m_handIsOccupied)
        {
            return;
        }

        base.OnDrag(inputPos);
    }

    public override void OnDragEnd(Vector3 inputPos)
    {
        // in case the player has nothing; scrolling is handled by the canvas, nothing extra to do/update here
        if (m_amount <= 0 || m_handIsOccupied)
        {
            return;
        }

        base.OnDragEnd(inputPos);

        if (m_objectSpawned)
        {
            DeductAmount();
        }
    }

    public void DeductAmount()
    {
        // Every input handler here checks for a positive amount before it gets here, so the count
        // stops at zero.
        m_amount--;
        UpdateAmountDisplay();
    }
}
