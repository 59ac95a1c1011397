/*
 * Tracks how much of one resource type a world object still needs, and pulls that resource from
 * the nearest producer. A static registry keyed by resource type holds each consumer that has been
 * initialised. Init must run before anything reads the world object, and Shutdown undoes the
 * registration. While attraction is on, UpdateAttractResources keeps the link to the closest
 * producer, and IncrementResource counts deliveries down. StopAttraction drops the link once the
 * need reaches zero or attraction is switched off.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class GameplayResourceGrowthData
{
	public const float kResourceAttractionForce = 30f;

	[Tooltip("The type of resource required")]
	public GameplayResourceType m_requiredResourceType;
	[Tooltip("The amount of resources needed")]
	public int m_requiredResourceAmount = 10;
	[Tooltip("A set of world objects that could provide this resource, these will pulse in the object menu if none are found in the world")]
	public ObjectMenuEntryData[] m_hintObjectMenuEntryDatas;
	[Tooltip("Texture for the hint used when no resource providers are found")]
	public Texture m_hintTexture;
	[Tooltip("Relative offset of the hint bubble")]
	public Vector3 m_hintOffset = new Vector3(0f, 0.1f, 0f);
	[Tooltip("Audio to play when the required resource is received")]
	public AudioEventData m_growthIncrementAudioEventData;
	[Tooltip("Audio to play when no more resources are required")]
	public AudioEventData m_growthCompleteAudioEventData;

	protected BaseWorldObject m_worldObject;
	protected bool m_bShouldAttractResource;
	protected BaseGameplayResourceProducer m_closestResourceProducer;
	protected int m_currentTweenId;

	public static Dictionary<GameplayResourceType, List<GameplayResourceGrowthData>> m_resourceConsumers = new Dictionary<GameplayResourceType, List<GameplayResourceGrowthData>>();

	/// <summary>
	/// Creates the list for the type on first use. Adding the same consumer twice lists it twice,
	/// and a single Unregister then removes only one copy.
	/// </summary>
	public static void Register(GameplayResourceGrowthData consumer)
	{
		List<GameplayResourceGrowthData> consumers;
		if (!m_resourceConsumers.TryGetValue(consumer.m_requiredResourceType, out consumers) || consumers == null)
		{
			consumers = new List<GameplayResourceGrowthData>();
			m_resourceConsumers[consumer.m_requiredResourceType] = consumers;
		}
		consumers.Add(consumer);
	}

	public static void Unregister(GameplayResourceGrowthData consumer)
	{
		List<GameplayResourceGrowthData> consumers;
		if (m_resourceConsumers.TryGetValue(consumer.m_requiredResourceType, out consumers) && consumers != null)
		{
			consumers.Remove(consumer);
		}
	}

	/// <summary>
	/// Compares squared distances, which rank consumers the same way real distances do. Returns
	/// null when the type has no list or when every entry is null or already satisfied. Each
	/// consumer in the list must have had Init called, so that its world object is set.
	/// </summary>
	public static GameplayResourceGrowthData GetClosest(GameplayResourceType type, Vector3 pos)
	{
		GameplayResourceGrowthData data = null;
		List<GameplayResourceGrowthData> consumers;
		if (m_resourceConsumers.TryGetValue(type, out consumers) && consumers != null)
		{
			float minDistanceSqrd = float.MaxValue;
			for (int dataIndex = 0, dataCount = consumers.Count; dataIndex < dataCount; dataIndex++)
			{
				if (consumers[dataIndex] == null || consumers[dataIndex].m_requiredResourceAmount <= 0)
				{
					continue;
				}
				float distSqrd = Vector3.SqrMagnitude(consumers[dataIndex].m_worldObject.transform.position - pos);
				if (data == null || distSqrd < minDistanceSqrd)
				{
					data = consumers[dataIndex];
					minDistanceSqrd = distSqrd;
				}
			}
		}
		return data;
	}

	public BaseWorldObject WorldObject
	{
		get
		{
			return m_worldObject;
		}
	}

	public void Init(BaseWorldObject worldObject)
	{
		m_worldObject = worldObject;
		Register(this);
	}

	public void Shutdown()
	{
		Unregister(this);
		if (m_bShouldAttractResource)
		{
			StopAttraction();
		}
	}

	/// <summary>
	/// Turning on with a producer available enables that producer and aims its output here. With
	/// none found, the hints are shown and execution falls through to StopAttraction, so the flag
	/// ends up off again. Turning off also lands there.
	/// </summary>
	public void ToggleAttractResource()
	{
		m_bShouldAttractResource = !m_bShouldAttractResource;
		if (m_bShouldAttractResource)
		{
			BaseGameplayResourceProducer closestProducer = BaseGameplayResourceProducer.GetClosest(m_requiredResourceType, m_worldObject.transform.position);
			if (closestProducer != null)
			{
				m_closestResourceProducer = closestProducer;
				m_closestResourceProducer.SetProductionEnabled(true, true);
				m_closestResourceProducer.SetResourceGiveTarget(this);
				return;
			}
			else
			{
				// Let the world know to indicate these objects so the player knows where to get the object they need
				for (int hintObjectIndex = 0, hintObjectCount = m_hintObjectMenuEntryDatas.Length; hintObjectIndex < hintObjectCount; hintObjectIndex++)
				{
					GameplayEventManager.Dispatch(GameplayEventId.WorldObjectNeeded, m_hintObjectMenuEntryDatas[hintObjectIndex]);
				}

				// Show hint bubble
				if (m_hintTexture != null)
				{
					UIManager.Instance.ShowHintBubble(m_hintTexture, m_worldObject.transform, m_hintOffset, 0f, 3f);
				}
			}
		}
		StopAttraction();
	}

	/// <summary>
	/// When a closer producer takes over, the old one is switched off and the new one is enabled
	/// and targeted. The ProductionEnabled check also re-enables the current producer if something
	/// else disabled it.
	/// </summary>
	public void UpdateAttractResources()
	{
		if (!m_bShouldAttractResource)
		{
			return;
		}
		BaseGameplayResourceProducer closestProducer = BaseGameplayResourceProducer.GetClosest(m_requiredResourceType, m_worldObject.transform.position);
		if (closestProducer == null)
		{
			StopAttraction();
			return;
		}
		if (closestProducer != m_closestResourceProducer)
		{
			if (m_closestResourceProducer != null)
			{
				m_closestResourceProducer.SetProductionEnabled(false, false);
			}
			m_closestResourceProducer = closestProducer;
		}
		if (m_closestResourceProducer != null && !m_closestResourceProducer.ProductionEnabled)
		{
			m_closestResourceProducer.SetProductionEnabled(true, true);
			m_closestResourceProducer.SetResourceGiveTarget(this);
		}
	}

	/// <summary>
	/// Returns true only on the call that drops the need to zero or below. Example: with a need of
	/// 10, ten calls with amount 1 make the tenth return true, and one call with 15 leaves -5.
	/// After that, every call returns false.
	/// </summary>
	public bool IncrementResource(GameplayResourceType resourceType, int amount = 1)
	{
		// don't handle this resource type
		if (resourceType != m_requiredResourceType)
		{
			return false;
		}

		// increment
		if (m_requiredResourceAmount > 0)
		{
			// Tween bigger then back smaller
			if (!LeanTween.isTweening(m_currentTweenId))
			{
				if (m_growthIncrementAudioEventData != null)
				{
					AudioManager.Instance.Play(m_growthIncrementAudioEventData, m_worldObject.gameObject);
				}
				m_currentTweenId = LeanTween.scale(m_worldObject.gameObject, m_worldObject.transform.localScale * 1.25f, 0.25f).setLoopPingPong(1).setEase(LeanTweenType.easeInOutSine).uniqueId;
			}
			m_requiredResourceAmount -= amount;
			if (m_requiredResourceAmount <= 0)
			{
				// growth all done
				if (m_growthCompleteAudioEventData != null)
				{
					AudioManager.Instance.Play(m_growthCompleteAudioEventData, m_worldObject.gameObject);
				}
				StopAttraction();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Passing false leaves the producer running but still forgets it.
	/// </summary>
	public void StopAttraction(bool optShutoffProducer = true)
	{
		if (optShutoffProducer && m_closestResourceProducer != null)
		{
			m_closestResourceProducer.SetProductionEnabled(false, true);
		}
		m_bShouldAttractResource = false;
		m_closestResourceProducer = null;
	}
}
