using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// A collectible bubble holding one world object (its ObjectMenuEntryData). Spawned by Game.SpawnObjectBubble; a tap
/// collects it once: the collect listeners run, WorldObjectCollected goes out with the contents, the collection sound
/// plays and the ObjectBubbleManager flies it into the player. When the manager destroys it at the end of that
/// fly-in, the collect-animation-completed listeners run.
/// </summary>
public class ObjectBubble : BaseWorldObject
{
    /// <summary>
    /// How a bubble is shown and collected
    /// </summary>
    public enum ObjectBubbleVFX
    {
        Default,
        Engine
    }

    [Tooltip("Spin component turning the bubble, sped up by the ObjectBubbleManager while it is collected")]
    public Spin m_spin;

    [Tooltip("Text inside the bubble showing the name of its contents")]
    public Text m_textMesh;

    [HideInInspector]
    public ObjectMenuEntryData m_entryData;

    protected bool m_collected;
    protected List<System.Action<ObjectBubble>> m_onCollectListeners = new List<System.Action<ObjectBubble>>();
    protected List<System.Action<ObjectBubble>> m_onCollectAnimationCompletedListeners = new List<System.Action<ObjectBubble>>();

    /// <summary>
    /// Whether or not the bubble has been collected
    /// </summary>
    public bool Collected
    {
        get { return m_collected; }
    }

    protected override void Awake()
    {
        base.Awake();

        if (m_spin == null)
        {
            m_spin = GetComponent<Spin>();
            if (m_spin == null)
            {
                m_spin = gameObject.AddComponent<Spin>();
            }
        }

        if (m_textMesh == null)
        {
            GameObject textObj = new GameObject("Text");
            textObj.transform.SetParent(transform, false);
            m_textMesh = textObj.AddComponent<Text>();
        }
    }

    /// <summary>
    /// Fills the bubble with a world object and shows its name
    /// </summary>
    /// <param name="contents">Data of the world object the bubble holds</param>
    public void Init(ObjectMenuEntryData contents)
    {
        m_entryData = contents;

        if (m_textMesh == null)
        {
            return;
        }

        string label = string.Empty;
        if (contents != null)
        {
            if (!string.IsNullOrEmpty(contents.m_displayName))
            {
                label = I2.Loc.LocalizationManager.GetTermTranslation(contents.m_displayName);
                if (string.IsNullOrEmpty(label))
                {
                    label = contents.m_displayName;
                }
            }
            else
            {
                label = contents.name;
            }
        }
        m_textMesh.text = label;
    }

    /// <summary>
    /// Adds a callback run when the bubble is collected
    /// </summary>
    /// <param name="listener">Callback receiving the collected bubble</param>
    public void RegisterOnCollectListener(System.Action<ObjectBubble> listener)
    {
        if (listener != null)
        {
            m_onCollectListeners.Add(listener);
        }
    }

    /// <summary>
    /// Adds a callback run when the collected bubble has flown into the player
    /// </summary>
    /// <param name="listener">Callback receiving the collected bubble</param>
    public void RegisterOnCollectAniamtionCompleted(System.Action<ObjectBubble> listener)
    {
        if (listener != null)
        {
            m_onCollectAnimationCompletedListeners.Add(listener);
        }
    }

    /// <summary>
    /// A tap collects the bubble (once)
    /// </summary>
    /// <param name="inputPos">Screen position of the tap</param>
    public override void OnTap(Vector3 inputPos)
    {
        if (m_collected)
        {
            return;
        }

        GameplayEventManager.Dispatch(GameplayEventId.WorldObjectTapped, this);
        HideSparkles();
        Collect();
    }

    /// <summary>
    /// Collects the bubble: the listeners run, its contents go to the player and it flies into the player
    /// </summary>
    protected void Collect()
    {
        m_collected = true;

        InvokeListeners(m_onCollectListeners);

        if (m_entryData != null)
        {
            GameplayEventManager.Dispatch(GameplayEventId.WorldObjectCollected, m_entryData);

            if (m_entryData.m_collectionAudioEventData != null && AudioManager.Instance != null)
            {
                AudioManager.Instance.Play(m_entryData.m_collectionAudioEventData);
            }
        }

        if (ObjectBubbleManager.Instance != null)
        {
            ObjectBubbleManager.Instance.CollectObjectBubbleIntoPlayer(this);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // The ObjectBubbleManager destroys a collected bubble when it has flown into the player
        if (m_collected)
        {
            InvokeListeners(m_onCollectAnimationCompletedListeners);
        }
    }

    /// <summary>
    /// Runs the callbacks of a list, skipping those whose owner has been destroyed
    /// </summary>
    protected void InvokeListeners(List<System.Action<ObjectBubble>> listeners)
    {
        List<System.Action<ObjectBubble>> callbacks = new List<System.Action<ObjectBubble>>(listeners);
        for (int i = 0, count = callbacks.Count; i < count; i++)
        {
            UnityEngine.Object owner = callbacks[i].Target as UnityEngine.Object;
            if (callbacks[i].Target is UnityEngine.Object && owner == null)
            {
                continue;
            }
            callbacks[i](this);
        }
    }
}
