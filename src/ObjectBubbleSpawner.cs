/*
 * Spawns and tracks one object bubble for this world object. SpawnRandomObjectBubble asks Game for
 * a bubble from m_category at m_objectSpawnPos and hands over the two virtual collection hooks as
 * callbacks. Sparkles mark a spawner that can still yield a bubble: they appear on placement
 * outside sandbox mode while the category isn't fully spawned and this spawner hasn't spawned yet,
 * and they are hidden when a bubble spawns. Taps reach the spawned bubble after the base tap
 * handling.
 */
using UnityEngine;

public class ObjectBubbleSpawner : BaseWorldObject 
{
	[Tooltip("Category that this spawner looks at when spawning an object bubble")]
	public ObjectBubbleSpawnOrderData.Category 								m_category;
	[Tooltip("Transform used to position the spawned object bubble")]
	public Transform															m_objectSpawnPos;
	[Tooltip("Audio event to play when an object bubble spawns")]
	public AudioEventData														m_objectBubbleSpawnAudioEventData;

	/// <summary>
	/// Assigned by SpawnRandomObjectBubble; CanCollect and tap forwarding both depend on it being
	/// non-null.
	/// </summary>
	protected ObjectBubble														m_spawnedObjectBubble;
	/// <summary>
	/// Set once a bubble has spawned, after which UpdateSparkleState no longer shows sparkles for
	/// this spawner.
	/// </summary>
	protected bool																m_bObjectBubbleSpawned;

	public override void OnTap(Vector3 inputPos)
	{
		base.OnTap(inputPos);

		if (m_spawnedObjectBubble != null) 
		{
			m_spawnedObjectBubble.OnTap(inputPos);
		}
	}

	public override void OnPlaced()
	{
		base.OnPlaced();

		UpdateSparkleState();
	}

	public virtual void UpdateSparkleState() 
	{
		if (Game.Instance.IsSandboxMode)
			return;

		if (!Game.Instance.ObjectBubbleCategoryFullySpawned(m_category) && !m_bObjectBubbleSpawned)
		{
			// create some sparkles on the body if they don't exist yet
			if(m_sparkles == null)
			{
				GameObject obj = GameObject.Instantiate(Game.Instance.m_defaultSparklesPrefab, m_pinnedObjectAttachPos.position, m_pinnedObjectAttachPos.rotation);
				obj.transform.SetParent(m_pinnedObjectAttachPos);
				m_sparkles = obj;
			}

			ShowSparkles();
		}
	}

	public virtual bool CanCollect()
	{
		return m_spawnedObjectBubble != null;
	}

	public ObjectBubble SpawnRandomObjectBubble() 
	{
		HideSparkles();

		if (m_objectBubbleSpawnAudioEventData != null) 
		{
			AudioManager.Instance.Play(m_objectBubbleSpawnAudioEventData, m_objectSpawnPos.gameObject);
		}

		// Subclasses hear about collection through the overridable hooks passed here as callbacks.
		m_spawnedObjectBubble = Game.Instance.SpawnObjectBubble(m_category, 
			                                		  			m_objectSpawnPos.position, 
															  	m_objectSpawnPos.rotation,
                                                              	m_objectSpawnPos,
			                                          		  	OnObjectBubbleCollected,
			                                          		  	OnObjectBubbleCollectAnimationCompleted);
		m_bObjectBubbleSpawned = true;

		return m_spawnedObjectBubble;
	}

	/// <summary>
	/// Empty by default so subclasses can react to collection without calling base.
	/// </summary>
	public virtual void OnObjectBubbleCollected(ObjectBubble bubble) {}

	public virtual void OnObjectBubbleCollectAnimationCompleted(ObjectBubble bubble) 
	{
		GameplayEventManager.Dispatch(GameplayEventId.ObjectBubbleSpawnerObjectBubbleCollected, this);
	}
}
