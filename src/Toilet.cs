/*
 * Gathers poop world objects into a list. Once enough are gathered, or on a manual flush, it runs
 * a coroutine that moves each poop onto an anchor and plays flush animations and audio. Outside
 * sandbox mode it then spawns a reward bubble, and finally it deletes the poops. Poops join the
 * list through placement events, a scene-wide search, or saved ids restored on load, and they
 * leave it when deleted. The shared flag m_metaData.m_isDoingScenario blocks new claims, resizing
 * and a second coroutine while the scenario runs, and it decides what the save data holds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Toilet : ObjectBubbleSpawner
{
    [Tooltip("Number of poop need to start the flush scenario in story mode")]
    public int m_numNeededPoop = 7;
    [Tooltip("Transform to move poop onto during flush animation")]
    public Transform m_poopAnchor;
    [Tooltip("Texture to show to hint that more poop are needed for start the flush scenario")]
    public Texture m_poopHintTexture;
    [Tooltip("Time in seconds to wait before flushing any poop")]
    public float m_poopCollectionStartDelay = 2.0f;
    [Tooltip("Time in seconds to wait between flushing each poop")]
    public float m_poopCollectionTimeBetweenFlush = 1.0f;
    [Tooltip("Time in seconds to delay spawning th object bubble after all poops have been collected")]
    public float m_poopCollectionObjectBubbleSpawnDelay = 2f;
    [Tooltip("Time in seconds to delay the end of the flush scenario")]
    public float m_poopCollectionFinishDelay = 2f;
    [Tooltip("Audio event to play when the flush scenario starts")]
    public AudioEventData m_poopCollectionStartAudioEventData;

    [Tooltip("Audio event to play when the first poop is flushed")]
    public AudioEventData m_flushAudioEventData;
    [Tooltip("Audio event to play when all subsequent poops are flushed")]
    public AudioEventData m_flushFastAudioEventData;
    [Tooltip("Audio event to play when all poops have been flushed")]
    public AudioEventData m_poopCollectionCompleteAudioEventData;

    /// <summary>
    /// Poops claimed by this toilet. AddPoop keeps it free of duplicates, deletion events remove
    /// entries, and it is cleared when the scenario ends.
    /// </summary>
    protected List<Poop> m_poops = new List<Poop>();
    /// <summary>
    /// The poop currently being moved onto the anchor. DestroyPoop deactivates it, and that ends
    /// the per-poop wait loop in DoPoopCollection.
    /// </summary>
    protected Poop m_currentPoop;

    [Tooltip("Additional data used to save and load toilet state")]
    public ToiletMetaData m_metaData = new ToiletMetaData();

    [System.Serializable]
    public class ToiletMetaData
    {
        [Tooltip("Set of world object ids for each poop that is to be flushed")]
        public int[] m_poopIds;
        [Tooltip("Whether or not the flush scenario was running")]
        public bool m_isDoingScenario;
    }

    /// <summary>
    /// The two handlers registered here are unregistered as the same pair in OnDestroy, so events
    /// stop reaching a destroyed toilet.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        GameplayEventManager.Register(GameplayEventId.WorldObjectPlaced, OnObjectSpawned);
        GameplayEventManager.Register(GameplayEventId.WorldObjectDeleted, OnObjectDeleted);
    }
	
    protected override void OnDestroy() 
    {
        base.OnDestroy();
        GameplayEventManager.Unregister(GameplayEventId.WorldObjectPlaced, OnObjectSpawned);
        GameplayEventManager.Unregister(GameplayEventId.WorldObjectDeleted, OnObjectDeleted);
    }

    /// <summary>
    /// In story mode, placing the toilet claims unclaimed poop already in the scene and may start
    /// the scenario at once.
    /// </summary>
    public override void OnPlaced()
    {
        base.OnPlaced();
        if (!Game.Instance.IsSandboxMode)
        {
            FindPoop();
        }
    }

    /// <summary>
    /// Manual flush. It gathers poop with auto-flush off, so the threshold check happens here
    /// instead. Sandbox mode flushes any non-zero count, while story mode needs at least
    /// m_numNeededPoop and otherwise shows a hint bubble above the toilet.
    /// </summary>
    public void DoFlush()
    {
        FindPoop(false);
        if (Game.Instance.IsSandboxMode)
        {
            if (m_poops.Count > 0)
            {
                HandlePoopCollection();
            }
        }
        else if (m_poops.Count < m_numNeededPoop)
        {
            UIManager.Instance.ShowHintBubble(m_poopHintTexture, transform, Vector3.up * 0.15f, 0, 3);
        }
        else
        {
            HandlePoopCollection();
        }
    }

    /// <summary>
    /// Scans every Poop in the scene and skips those claimed by another toilet. With optAutoFlush
    /// on, it stops as soon as the count reaches the threshold. For example, with a threshold of 7,
    /// 9 unclaimed poops and an empty list, collection starts after the 7th is added and the other
    /// 2 stay unclaimed.
    /// </summary>
    protected void FindPoop(bool optAutoFlush = true)
    {
        // No poop joins the list while a flush is already in progress.
        if (m_metaData.m_isDoingScenario)
        {
            return;
        }

        Poop[] poopArray = FindObjectsOfType<Poop>();
        for (int i = 0, iC = poopArray.Length; i < iC; i++)
        {
            Poop poop = poopArray[i];
            if (poop == null || (poop.m_claimingToilet != null && poop.m_claimingToilet != this))
            {
                continue;
            }

            AddPoop(poop);

            if (optAutoFlush && m_poops.Count >= m_numNeededPoop)
            {
                HandlePoopCollection();
                break;
            }
        }
    }

    /// <summary>
    /// Resizing is refused while the scenario runs.
    /// </summary>
    public override bool CanModifySize(float deltaScale)
    {
        if (m_metaData.m_isDoingScenario)
        {
            return false;
        }
        return base.CanModifySize(deltaScale);
    }

    /// <summary>
    /// Claims newly placed poop in story mode only and starts the scenario when the threshold is
    /// reached. Sandbox mode relies on DoFlush instead.
    /// </summary>
    protected void OnObjectSpawned(object obj)
    {
        if (Game.Instance.IsSandboxMode)
        {
            return;
        }
        if (m_metaData.m_isDoingScenario)
        {
            return;
        }

        Poop poop = obj as Poop;
        if (poop == null || (poop.m_claimingToilet != null && poop.m_claimingToilet != this))
        {
            return;
        }

        AddPoop(poop);
        if (m_poops.Count >= m_numNeededPoop)
        {
            HandlePoopCollection();
        }
    }

    /// <summary>
    /// Runs in every mode, so a poop deleted elsewhere never lingers in the list. Non-poop objects
    /// are ignored.
    /// </summary>
    private void OnObjectDeleted(object obj)
    {
        Poop poop = obj as Poop;
        if (poop == null)
        {
            return;
        }
        m_poops.Remove(poop);
    }

    /// <summary>
    /// Does nothing for a poop already in the list. Otherwise it detaches the poop from any parent
    /// and runs its pick-up and place steps. It locks out player manipulation and turns on physics
    /// movement. It marks the claim so other toilets skip this poop, then has the poop interact
    /// toward the toilet's screen position.
    /// </summary>
    public void AddPoop(Poop poop)
    {
        if (m_poops.Contains(poop))
        {
            return;
        }
        
        m_poops.Add(poop);
        poop.transform.SetParent(null);
        poop.OnPickedup();
        poop.OnPlaced();
        poop.m_canBeManipulated = false;
        poop.ActivateMovement();
        poop.m_rigidbody.isKinematic = false;
        poop.m_claimingToilet = this;
        poop.InteractWith(this, Camera.main.WorldToScreenPoint(transform.position));
    }

    /// <summary>
    /// This guard stops a second coroutine from running alongside the first.
    /// </summary>
    protected void HandlePoopCollection()
    {
        if (m_metaData.m_isDoingScenario)
        {
            return;
        }
        StartCoroutine(DoPoopCollection());
    }

    protected IEnumerator DoPoopCollection()
    {
        // StartCoroutine runs the coroutine up to its first yield straight away, so the flag is
        // already set when HandlePoopCollection returns.
        m_metaData.m_isDoingScenario = true;
        m_canBeDeleted = false;
        // Disable flush button 
        m_contextMenuEntries[0].m_enabled = false;
        yield return new WaitForSeconds(0.3f);
        // Locks every claimed poop in place, removes gravity and attachments, and moves it to the
        // UFO layer before the flush order begins.
        for (int i = 0, iC = m_poops.Count; i < iC; i++)
        {
            Poop poop = m_poops[i];
            poop.m_canBeDeleted = false;
            poop.m_canBeManipulated = false;
            poop.m_rigidbody.useGravity = false;
            poop.m_movementEnabled = true;
            poop.m_canHaveAttachments = false;
            poop.DetachAllChildren();
            poop.InteractWith(this, Camera.main.WorldToScreenPoint(transform.position));
            Utils.SetLayerRecursively(poop.gameObject, Utils.kUFOLayerIndex, true, true);
        }

        if (m_poopCollectionStartAudioEventData != null)
        {
            AudioManager.Instance.Play(m_poopCollectionStartAudioEventData, this.gameObject, true, -1);
        }

        yield return new WaitForSeconds(m_poopCollectionStartDelay);

        bool flushingStarted = false;
        // A working copy, so removing picked poops leaves m_poops intact for the deletion at the
        // end.
        List<Poop> unFlushedPoops = new List<Poop>(m_poops);

        while (unFlushedPoops.Count > 0)
        {
            m_currentPoop = null;
            // Picks the poop whose flattened direction in the toilet's local space lies closest to
            // the toilet's forward axis. Dot values lie between -1 and 1, so a start of -2
            // guarantees a first pick. For example, a poop straight ahead scores 1 and one
            // directly behind scores -1.
            float best = -2;
            for (int i = 0, iC = unFlushedPoops.Count; i < iC; i++)
            {
                Poop poop = unFlushedPoops[i];
                Vector3 dirToPoop = transform.InverseTransformPoint(poop.transform.position);
                dirToPoop.y = 0;
                dirToPoop.Normalize();

                float test = Vector3.Dot(Vector3.forward, dirToPoop);
                if (test > best)
                {
                    best = test;
                    m_currentPoop = poop;
                    Utils.SetCollidersEnabled(m_currentPoop.gameObject, false);
                }
            }

            if (m_currentPoop == null)
            {
                break;
            }

            unFlushedPoops.Remove(m_currentPoop);

            bool isBeingFlushed = false;
            // Repeats every frame until the poop is deactivated by DestroyPoop. Until then it
            // steers the poop toward the anchor. Once the poop is within 0.1 units (squared
            // distance under 0.01), it is frozen and snapped to the anchor. The first poop
            // triggers Flush and each later one triggers FlushFast.
            while (m_currentPoop.gameObject.activeSelf)
            {
                if (!isBeingFlushed)
                {
                    m_currentPoop.SetDesiredPos(m_poopAnchor.position, transform.up, BaseFloatingActor.MovementMode.Default);
                    if (Vector3.SqrMagnitude(m_poopAnchor.position - m_currentPoop.transform.position) < 0.01f)
                    {
                        // Stop the poop from moving onto the toilet
                        LeanTween.cancel(m_currentPoop.gameObject);
                        m_currentPoop.DeactivateMovement();
                        m_currentPoop.m_rigidbody.isKinematic = true;
                        m_currentPoop.transform.position = m_poopAnchor.position;
                        m_currentPoop.transform.rotation = m_poopAnchor.rotation;

                        if (flushingStarted)
                        {
                            TriggerAnimation("FlushFast");
                            if (m_flushFastAudioEventData != null)
                            {
                                AudioManager.Instance.Play(m_flushFastAudioEventData, this.gameObject, true, -1);
                            }
                        }
                        else
                        {
                            flushingStarted = true;
                            TriggerAnimation("Flush");
                            if (m_flushAudioEventData != null)
                            {
                                AudioManager.Instance.Play(m_flushAudioEventData, this.gameObject, true, -1);
                            }
                        }

                        // Parenting to the anchor lets the flush animation carry the poop.
                        m_currentPoop.transform.SetParent(m_poopAnchor);
                        m_currentPoop.transform.localScale = Vector3.one * 10; // Animation shrinking will now shrink poop correctly
                        isBeingFlushed = true;
                    }
                }
                yield return new WaitForEndOfFrame();
            }

            // Pause before the next poop is picked.
            yield return new WaitForSeconds(m_poopCollectionTimeBetweenFlush);
        }

        m_animator.SetBool("Open", true);

        if (m_poopCollectionCompleteAudioEventData != null)
        {
            AudioManager.Instance.Play(m_poopCollectionCompleteAudioEventData, this.gameObject, true, -1);
        }

        yield return new WaitForSeconds(m_poopCollectionObjectBubbleSpawnDelay);

        // In story mode the coroutine waits until the reward bubble is collected. A null bubble
        // skips the wait.
        if (!Game.Instance.IsSandboxMode)
        {
            ObjectBubble bubble = SpawnRandomObjectBubble();
            while (bubble != null && !bubble.Collected)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        
        yield return new WaitForSeconds(m_poopCollectionFinishDelay);

        m_animator.SetBool("Open", false);

        // Deletes every claimed poop, then resets the state that blocked deletion, resizing and
        // new claims.
        for (int i = 0, iC = m_poops.Count; i < iC; i++)
        {
            Utils.DeleteWorldObject(m_poops[i], false);
        }
        m_poops.Clear();
        m_currentPoop = null;
        m_canBeDeleted = true;
        m_metaData.m_isDoingScenario = false;
        // Enable flush button 
        m_contextMenuEntries[0].m_enabled = true;
        // After 5 seconds it searches again with auto-flush on, in either mode, so waiting poop
        // can restart the scenario.
        yield return new WaitForSeconds(5);
        FindPoop();
    }

    /// <summary>
    /// Reached through ToiletAnimationEventCatcher from an animation event. It does nothing when no
    /// poop is current.
    /// </summary>
    public void DestroyPoop()
    {
        if (m_currentPoop != null)
        {
            m_currentPoop.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Poop ids are written only while the scenario runs. Otherwise the base metadata is saved.
    /// </summary>
    public override string GenerateMetaData()
    {
        if (m_metaData.m_isDoingScenario)
        {
            m_metaData.m_poopIds = new int[m_poops.Count];
            for (int i = 0, iC = m_poops.Count; i < iC; i++)
            {
                m_metaData.m_poopIds[i] = m_poops[i].Id;
            }
            return JsonUtility.ToJson(m_metaData);
        }
        return base.GenerateMetaData();
    }

    public override void LoadMetaData(string metaDataString)
    {
        // An empty or null string leaves the current metadata unchanged.
        if (string.IsNullOrEmpty(metaDataString))
        {
            return;
        }
        m_metaData = JsonUtility.FromJson<ToiletMetaData>(metaDataString);
    }

    /// <summary>
    /// Resumes an interrupted scenario. It reclaims the saved poops that still exist as Poop
    /// objects and skips the rest. The coroutine is started directly because the restored flag is
    /// already true, which would make HandlePoopCollection return without starting it.
    /// </summary>
    public override void OnLoadComplete()
    {
        base.OnLoadComplete();
        if (m_metaData.m_isDoingScenario && m_metaData.m_poopIds != null)
        {
            for (int i = 0, iC = m_metaData.m_poopIds.Length; i < iC; i++)
            {
                BaseWorldObject bwo;
                if (BaseWorldObject.FindWithId(m_metaData.m_poopIds[i], out bwo) && bwo is Poop)
                {
                    bwo.transform.SetParent(null);
                    bwo.m_rigidbody.isKinematic = false;
                    AddPoop(bwo as Poop);
                }
            }
            StartCoroutine(DoPoopCollection());
        }
    }
}
