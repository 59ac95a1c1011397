/*
 * Runs a cup that fills with a resource and then hosts a fishing scene. While the cup is empty,
 * FixedUpdate keeps its growth data attracting the required resource. ReceiveResource counts that
 * resource until OnFilled switches the cup to Full, disabling context menu entry 0 and enabling
 * fishing entry 1. StartFishing requires the cup to be scaled up and a free person. HandleFishing
 * then moves that person into the cup, plays the timed fishing steps and finishes with a shrink or
 * an object bubble. Fishing state is saved as metadata, and OnLoadComplete restarts the coroutine
 * for the saved fisher.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Cup : ObjectBubbleSpawner, IGameplayResourceReceiver
{
    public enum CupState
    {
        Empty,
        Full
    }

    [Tooltip("Current state of the cup")]
    public CupState m_currentState;
    [Tooltip("Data describing what is needed for the cup to change to the FULL state")]
    public GameplayResourceGrowthData m_growthData;

    [Tooltip("Transform to position person during the fishing scenario")]
    public Transform m_fishingTeleportPos;

    [Tooltip("VFX for the water ripple inside the cup")]
    public GameObject m_waterRippleVFX;
    [Tooltip("Texture to show to indicate the player needs to scale this object up before starting the fishing scenario")]
    public Texture m_growHintTex;
    [Tooltip("Texture to show when person is now available for starting the fishing scenario")]
    public Texture m_personHintTexture;
    [Tooltip("Data used to scroll to person in the player's object menu")]
    public ObjectMenuEntryData m_personHintObjectMenuEntryData;

    [Tooltip("Audio event to play when the cup is filling with water")]
    public AudioEventData m_cupFillAudioEventData;
    [Tooltip("Audio event to play when the fishing scenario starts")]
    public AudioEventData m_fishingAudioEventData;
    /// <summary>
    /// Set on the first matching resource and never cleared, so the fill sound plays once per cup.
    /// </summary>
    protected bool m_fillAudioPlayed;

    [Tooltip("Additional meta data used to store cup's state for saving and loading")]
    public CupMetaData m_metaData = new CupMetaData();

    [System.Serializable]
    public class CupMetaData
    {
        [Tooltip("Whether or not the fishing scenario is currently running")]
        public bool m_isFishing;
        [Tooltip("World object id of the person that is fishing")]
        public int m_fisherId;
    }

    [Tooltip("Lossy scale size required to start the fishing scenario")]
    public float m_desiredSizeForFishing = 5.0f;
    [Tooltip("Time in seconds to delay the fishing scenario before starting animations")]
    public float m_fishingStartDelay = 1.0f;
    [Tooltip("Time in seconds the fishing animations should play during the fishing scenario")]
    public float m_fishingTime = 10.0f;
    [Tooltip("Time in seconds to delay before ending the fishing")]
    public float m_fishingCompleteDelay = 1.0f;

    protected override void Awake()
    {
        base.Awake();

        m_growthData.Init(this);
        // A cup saved or authored as Full runs OnFilled at once, enabling fishing without
        // receiving any resources.
        if (m_currentState == CupState.Full)
        {
            OnFilled();
        }
        else
        {
            SetFishingButtonEnabled(false);
        }
    }

    protected override void OnDestroy()
    {
        m_growthData.Shutdown();
        base.OnDestroy();
    }

    public override bool CanModifySize(float deltaScale)
    {
        // No resizing while fishing or while a spawned bubble still exists.
        if (m_metaData.m_isFishing || m_spawnedObjectBubble != null)
        {
            return false;
        }
        else if (deltaScale > 0.0f)
        {
            // Growth is allowed only if the result stays below m_desiredSizeForFishing, and
            // shrinking only if it stays above 1. With desired size 5 at scale 1, +0.5 gives 1.5
            // and passes. At scale 5, +0.5 gives 5.5 and fails, while -0.5 gives 4.5 and passes.
            return transform.lossyScale.x + deltaScale < m_desiredSizeForFishing;
        }
        return transform.lossyScale.x + deltaScale > 1.0f;
    }

    public override void ModifySize(float deltaScale)
    {
        // Ignores how large the delta is and snaps to one of two sizes: any growth sets
        // m_desiredSizeForFishing and any shrink sets 1. A zero delta only closes the menu.
        if (deltaScale > 0.0f)
        {
            Utils.SetSize(gameObject, Vector3.one * m_desiredSizeForFishing);
        }
        else if (deltaScale < 0.0f)
        {
            Utils.SetSize(gameObject, Vector3.one);
        }

        UIManager.Instance.CloseContextMenuOnObject(this);
    }

    void FixedUpdate()
    {
        // Attraction stops once the cup is Full.
        if (m_currentState == CupState.Empty)
        {
            m_growthData.UpdateAttractResources();
        }
    }

    //This method is called from the context menu
    public void ToggleWater()
    {
        m_growthData.ToggleAttractResource();
    }

    public void ReceiveResource(GameplayResourceType type, int amount)
    {
        // Only the required resource type starts the fill sound.
        if (!m_fillAudioPlayed && type == m_growthData.m_requiredResourceType)
        {
            if (m_cupFillAudioEventData != null)
            {
                AudioManager.Instance.Play(m_cupFillAudioEventData, gameObject);
            }
            m_fillAudioPlayed = true;
        }

        // OnFilled runs when the growth data returns true.
        if (m_growthData.IncrementResource(type, amount))
        {
            OnFilled();
        }
    }

    protected void SetFishingButtonEnabled(bool enabled)
    {
        // Entry 1 is the fishing button; OnFilled disables entry 0.
        m_contextMenuEntries[1].m_enabled = enabled;
        if (enabled)
        {
            UpdateSparkleState();
        }
    }

    public void OnFilled()
    {
        TriggerAnimation("Fill");
        m_contextMenuEntries[0].m_enabled = false;
        SetFishingButtonEnabled(true);
        m_currentState = CupState.Full;

        UIManager.Instance.CloseContextMenuOnObject(this);
        // A filled cup uses the refund data from its object menu entry.
        m_objectMenuEntryData.m_useRefundData = true;

        GameplayEventManager.Dispatch(GameplayEventId.WorldObjectCompleted, this);
    }

    //Called from context menu button
    public void StartFishing()
    {
        // Tolerance of 0.1: with desired size 5, an x scale of 4.9 or more is big enough.
        if (transform.lossyScale.x < m_desiredSizeForFishing - 0.1f)
        {
            UIManager.Instance.ShowHintBubble(m_growHintTex, transform, Vector3.up * 0.1f, 0.0f, 3.0f);
        }
        else
        {
            BasePerson person = BasePerson.GetAvailablePerson();
            if (person != null)
            {
                StartCoroutine(HandleFishing(person));
            }
            else
            {
                //Tell the player we need a person to fish
                UIManager.Instance.ShowHintBubble(m_personHintTexture, transform, Vector3.up * 0.1f, 0.0f, 3.0f);
                GameplayEventManager.Dispatch(GameplayEventId.WorldObjectNeeded, m_personHintObjectMenuEntryData);
            }
        }
    }

    protected IEnumerator HandleFishing(BasePerson fisher)
    {
        // Metadata is set first, so a save during the coroutine records the fisher and
        // OnLoadComplete can restart fishing.
        m_metaData.m_isFishing = true;
        m_metaData.m_fisherId = fisher.Id;

        SetFishingButtonEnabled(false);
        // The cup cannot be deleted until the coroutine finishes.
        m_canBeDeleted = false;

        // If the cup sits under the fisher's hierarchy, it is detached first, so parenting the
        // fisher under the cup below cannot make the fisher its own ancestor.
        if (transform.root == fisher.transform)
        {
            transform.SetParent(null);
        }

        // Lossy scale is saved before reparenting and restored when fishing ends.
        Vector3 fisherOriginalScale = fisher.transform.lossyScale;

        fisher.EnterExternalControlMode();
        // Colliders stay off while the fisher is parented to the cup and come back on at the end.
        Utils.SetCollidersEnabled(fisher.gameObject, false);

        fisher.TeleportTo(m_fishingTeleportPos.position);
        fisher.transform.rotation = m_fishingTeleportPos.rotation;
        fisher.transform.SetParent(m_pinnedObjectAttachPos);
        // Passes the inverse of the cup's local x scale; at cup scale 5 this is 0.2 on each axis.
        Utils.SetSize(fisher.gameObject, Vector3.one / transform.localScale.x);

        if (m_fishingAudioEventData != null)
        {
            AudioManager.Instance.Play(m_fishingAudioEventData, gameObject);
        }
        // With the default timings the scene lasts 1 + 10 + 1 = 12 seconds before the fisher is
        // released.
        yield return new WaitForSeconds(m_fishingStartDelay);

        fisher.StartFishing();
        if (m_waterRippleVFX != null)
        {
            m_waterRippleVFX.SetActive(true);
        }
        yield return new WaitForSeconds(m_fishingTime);
        if (m_waterRippleVFX != null)
        {
            m_waterRippleVFX.SetActive(false);
        }
        fisher.StopFishing();

        yield return new WaitForSeconds(m_fishingCompleteDelay);

        fisher.ExitExternalControlMode();
        fisher.transform.SetParent(null);
        Utils.SetCollidersEnabled(fisher.gameObject, true);
        Utils.SetSize(fisher.gameObject, fisherOriginalScale);
        // Resets rigidbody velocity once the fisher is released and unparented.
        fisher.m_rigidbody.velocity = Vector3.zero;
        fisher.DoGreet();

        ObjectBubble bubble = null;
        // Sandbox mode shrinks the cup right away. Otherwise a bubble is spawned, and
        // OnObjectBubbleCollectAnimationCompleted shrinks the cup later.
        if (Game.Instance.IsSandboxMode)
        {
            ModifySize(-1.0f);
        }
        else
        {
            bubble = SpawnRandomObjectBubble();
        }

        // && binds tighter than ||, so this waits while the cup is still at fishing size or while
        // a spawned bubble is not yet collected. In sandbox mode bubble stays null, so only the
        // size matters.
        while (transform.lossyScale.x >= m_desiredSizeForFishing || bubble != null && !bubble.Collected)
        {
            yield return new WaitForEndOfFrame();
        }

        // The fishing button returns only after the cup is small again and any bubble is
        // collected.
        m_contextMenuEntries[1].m_enabled = true;
        SetFishingButtonEnabled(true);
        m_canBeDeleted = true;
        m_metaData.m_isFishing = false;
        m_metaData.m_fisherId = 0;
    }

    public override void OnObjectBubbleCollectAnimationCompleted(ObjectBubble bubble)
    {
        base.OnObjectBubbleCollectAnimationCompleted(bubble);

        // Collecting the fishing reward shrinks the cup back to scale 1.
        ModifySize(-1.0f);
    }

    protected bool ToiletSpawned()
    {
        Game.ObjectBubbleSpawnOrderTracker data;
        // True only when a spawn-order tracker exists for this cup's category and its first state
        // is non-zero.
        if (Game.Instance.ObjectBubbleSpawnOrderMapping.TryGetValue(m_category, out data) && data.States[0] != 0)
        {
            return true;
        }
        return false;
    }

    public override string GenerateMetaData()
    {
        // Outside fishing, the base class metadata is saved instead.
        if (m_metaData.m_isFishing)
        {
            return JsonUtility.ToJson(m_metaData);
        }
        return base.GenerateMetaData();
    }

    public override void LoadMetaData(string metaDataString)
    {
        // Null or empty metadata keeps the current values.
        if (string.IsNullOrEmpty(metaDataString))
        {
            return;
        }
        m_metaData = JsonUtility.FromJson<CupMetaData>(metaDataString);
    }

    public override void OnLoadComplete()
    {
        base.OnLoadComplete();

        BaseWorldObject worldObj;
        // Restarts only if the saved id resolves to a BasePerson. The coroutine starts from the
        // beginning, so the fisher is teleported again.
        if (m_metaData.m_isFishing && BaseWorldObject.FindWithId(m_metaData.m_fisherId, out worldObj) && worldObj is BasePerson)
        {
            StartCoroutine(HandleFishing(worldObj as BasePerson));
        }
    }
}
