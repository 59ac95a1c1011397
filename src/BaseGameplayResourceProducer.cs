/*
 * Keeps a static registry of producers per resource type and steers each producer toward a
 * resource receiver. Once production is on, Update asks GameplayResourceGrowthData.GetClosest for
 * the nearest receiver of the produced type. It searches again every frame unless the target was
 * set with focus. While the target still needs resources, Update passes the target's position to
 * AimAtTarget. SetProductionEnabled clears the current target on every call, plays the on or off
 * sound when the state changes, and notifies observers. Init registers the producer, and OnDestroy
 * removes it through Shutdown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BaseGameplayResourceProducer : MonoBehaviour
{
    [Tooltip("Type of resource this producer creates")]
    public GameplayResourceType m_producedResourceType;
    protected bool m_productionEnabled;

    [Tooltip("Audio event to play when production starts")]
    public AudioEventData m_productioOnAudioEventData;
    [Tooltip("Audio event to play when production ends")]
    public AudioEventData m_productionOffAudioEventData;

    [Tooltip("The world object this producer is a part of")]
    public BaseWorldObject m_worldObj;
    /// <summary>
    /// Receiver currently being supplied, or null while idle; every SetProductionEnabled call
    /// clears it.
    /// </summary>
    protected GameplayResourceGrowthData m_resourceGiveTarget;
    /// <summary>
    /// When true, Update keeps this target instead of replacing it with the closest receiver each
    /// frame.
    /// </summary>
    protected bool m_focusedOnTarget;

    /// <summary>
    /// Ids returned by AudioManager.Play, kept so that a sound still playing is not started again;
    /// -1 before the first play.
    /// </summary>
    protected int m_productionOnAudioId = -1;
    protected int m_productionOffAudioId = -1;

    [Tooltip("Whether or not this producer should automatically initalize and register itself with the global set")]
    public bool m_autoInit = true;

    /// <summary>
    /// Force that Update passes to AimAtTarget.
    /// </summary>
    public const float kDefaultAttractForce = 30f;

    protected List<IResourceProducerObserver> m_observers = new List<IResourceProducerObserver>();

    /// <summary>
    /// Shared by all producers and keyed by produced type. A list stays in the dictionary after its
    /// last producer is removed, so a lookup can return an empty list.
    /// </summary>
    public static Dictionary<GameplayResourceType, List<BaseGameplayResourceProducer>> m_resourceProducers = new Dictionary<GameplayResourceType, List<BaseGameplayResourceProducer>>();

    public static void Register(BaseGameplayResourceProducer producer)
    {
        List<BaseGameplayResourceProducer> producers;
        // Creates the list on first use of a type, or replaces a null entry. A producer registered
        // twice appears twice, and each Unregister call removes one occurrence.
        if (!m_resourceProducers.TryGetValue(producer.m_producedResourceType, out producers) || producers == null)
        {
            producers = new List<BaseGameplayResourceProducer>();
            m_resourceProducers[producer.m_producedResourceType] = producers;
        }
        producers.Add(producer);
    }

    public static void Unregister(BaseGameplayResourceProducer producer)
    {
        List<BaseGameplayResourceProducer> producers;
        // Unknown types and null lists are ignored.
        if (m_resourceProducers.TryGetValue(producer.m_producedResourceType, out producers) && producers != null)
        {
            producers.Remove(producer);
        }
    }

    /// <summary>
    /// Returns null when no live producer of the type is registered.
    /// </summary>
    public static BaseGameplayResourceProducer GetClosest(GameplayResourceType type, Vector3 pos)
    {
        BaseGameplayResourceProducer closest = null;
        List<BaseGameplayResourceProducer> producers;
        if (m_resourceProducers.TryGetValue(type, out producers) && producers != null)
        {
            float closestSqrDist = float.MaxValue;
            for (int i = 0, o = producers.Count; i < o; ++i)
            {
                // Destroyed Unity objects compare equal to null, so they are skipped but stay in
                // the list.
                if (producers[i] == null)
                {
                    continue;
                }

                // Squared distance gives the same order as distance without a square root. On a
                // tie the earlier producer is kept, because the test is strict.
                float sqrDist = Vector3.SqrMagnitude(producers[i].transform.position - pos);
                if (closest == null || sqrDist < closestSqrDist)
                {
                    closest = producers[i];
                    closestSqrDist = sqrDist;
                }
            }
        }
        return closest;
    }

    public bool ProductionEnabled { get { return m_productionEnabled; } }
    public GameplayResourceGrowthData ResourceGiveTarget { get { return m_resourceGiveTarget; } }

    public virtual void RegisterObserver(IResourceProducerObserver observer)
    {
        // Adding the same observer twice is ignored, so it is notified once per call.
        if (m_observers.Contains(observer))
        {
            return;
        }

        m_observers.Add(observer);
    }

    public virtual void UnregisterObserver(IResourceProducerObserver observer)
    {
        m_observers.Remove(observer);
    }

    public virtual void Init()
    {
        Register(this);
        // Starts off, which also clears any target and tells observers the initial state.
        SetProductionEnabled(false, true);
    }

    public virtual void Shutdown()
    {
        Unregister(this);
        SetProductionEnabled(false, true);
    }

    protected virtual void Awake()
    {
        // An unassigned world object is looked up on this object or its parents, because the audio
        // calls play on it.
        if (m_worldObj == null)
        {
            m_worldObj = GetComponentInParent<BaseWorldObject>();
        }

        if (m_autoInit)
        {
            Init();
        }
        else
        {
            // Without auto init the producer is not registered, so GetClosest cannot return it
            // until Init is called.
            SetProductionEnabled(false, true);
        }
    }

    protected virtual void Update()
    {
        if (m_resourceGiveTarget != null)
        {
            // An unfocused target is replaced each frame by the closest receiver; when none is
            // left, production is switched off.
            if (!m_focusedOnTarget)
            {
                FindResourceGiveTarget();
                if (m_resourceGiveTarget == null)
                {
                    SetProductionEnabled(false, true);
                    return;
                }
            }

            // Aims only while the receiver still needs resources.
            if (m_resourceGiveTarget.m_requiredResourceAmount > 0)
            {
                AimAtTarget(m_resourceGiveTarget.WorldObject.transform.position, kDefaultAttractForce);
            }
        }
        else if (m_productionEnabled)
        {
            // Enabled with no target, it keeps searching each frame; a null result leaves
            // production on.
            FindResourceGiveTarget();
        }
    }

    protected virtual void FindResourceGiveTarget()
    {
        SetResourceGiveTarget(GameplayResourceGrowthData.GetClosest(m_producedResourceType, transform.position));
    }

    /// <summary>
    /// A non-null target first switches production on, and only then is the target stored. The
    /// order matters because SetProductionEnabled clears m_resourceGiveTarget. A null target leaves
    /// the production state unchanged.
    /// </summary>
    public virtual void SetResourceGiveTarget(GameplayResourceGrowthData target, bool optFocusOnTarget = false)
    {
        // When focus is requested, attraction on the previous target is stopped first.
        if (optFocusOnTarget && m_resourceGiveTarget != null)
        {
            m_resourceGiveTarget.StopAttraction(true);
        }

        if (target != null)
        {
            SetProductionEnabled(true, true);
        }

        m_resourceGiveTarget = target;
        m_focusedOnTarget = optFocusOnTarget;
    }

    protected virtual void OnDestroy()
    {
        Shutdown();
    }

    public virtual void ToggleOnOff()
    {
        SetProductionEnabled(!m_productionEnabled, true);
    }

    public virtual void SetProductionEnabled(bool enabled, bool optShutOffAttractor = true)
    {
        // Sounds play only on an actual state change; the IsPlaying check avoids restarting a
        // sound whose id is still playing.
        if (enabled != m_productionEnabled)
        {
            if (enabled)
            {
                if (m_productioOnAudioEventData != null && !AudioManager.Instance.IsPlaying(m_worldObj.gameObject, m_productionOnAudioId))
                {
                    m_productionOnAudioId = AudioManager.Instance.Play(m_productioOnAudioEventData, m_worldObj.gameObject);
                }
            }
            else if (m_productionOffAudioEventData != null && !AudioManager.Instance.IsPlaying(m_worldObj.gameObject, m_productionOffAudioId))
            {
                m_productionOffAudioId = AudioManager.Instance.Play(m_productionOffAudioEventData, m_worldObj.gameObject);
            }
        }
        m_productionEnabled = enabled;

        // Attraction on the old target is stopped only when turning off with optShutOffAttractor
        // set.
        if (optShutOffAttractor && !m_productionEnabled && m_resourceGiveTarget != null)
        {
            m_resourceGiveTarget.StopAttraction(false);
        }

        // Runs on every call, even with no state change, so SetResourceGiveTarget assigns its
        // target after calling this method.
        m_resourceGiveTarget = null;
        m_focusedOnTarget = false;

        // Observers are notified on every call, including repeated calls with the same value.
        for (int i = 0, o = m_observers.Count; i < o; ++i)
        {
            m_observers[i].OnProductionEnabledChanged(m_productionEnabled);
        }
    }

    /// <summary>
    /// Does nothing here. Update calls it with the target position and kDefaultAttractForce for
    /// derived producers to act on.
    /// </summary>
    public virtual void AimAtTarget(Vector3 pos, float attractForce)
    {
    }
}
