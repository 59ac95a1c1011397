using UnityEngine;

/// <summary>
/// Grows from a bud by receiving resources. Once grown, a tap flips the top open and spawns an
/// object bubble, and collecting that bubble ends in Collected.
/// </summary>
public class Mushroom : ObjectBubbleSpawner, IGameplayResourceReceiver
{
	public enum MushroomState
	{
		Bud,
		Grown,
		Opening,
		Opened,
		Collected
	}

	[Tooltip("Data that describes the resources need to grow the mushroom")]
	public GameplayResourceGrowthData										m_growthData;
	[Tooltip("Current state the mushroom is in")]
	public MushroomState													m_currentState;
	[Tooltip("Audio event to play while the mushroom is growing")]
	public AudioEventData													m_growAudioEventData;
	[Tooltip("Audio event to play when the mushroom is tapped and the top flips to show an object bubble")]
	public AudioEventData 													m_flipOpenAudioEventData;
	[Tooltip("Audio event to play when the mushroom top flips back to its normal state")]
	public AudioEventData 													m_flipCloseAudioEventData;

	protected override void Awake()
	{
		base.Awake();
		// The growth data is bound to this receiver here, before FixedUpdate starts attracting
		// resources.
		m_growthData.Init(this);
	}

	protected override void OnDestroy()
	{
		// Mirrors the Init in Awake.
		m_growthData.Shutdown();

		base.OnDestroy();
	}

	private void FixedUpdate() 
	{
		// The mushroom can attract the resources for it's growth whenever it's in the bud state
		if (m_currentState == MushroomState.Bud) 
		{
			m_growthData.UpdateAttractResources();
		}
	}

	public override void OnTap(Vector3 inputPos)
	{
		// Do nothing while the flap animations are taking place
		if (m_currentState == MushroomState.Opening) 
		{
			// The open animation's callback is the only place that spawns the bubble, so ignoring
			// taps here keeps it to one spawn per flip.
			return;
		}

		// If the mushroom hasn't grown enough to flip open, use the default ObjectBubbleSpawner tap response
		// which spawns an object bubble
		if (m_currentState != MushroomState.Grown) 
		{
			// Bud, Opened and Collected fall through to the base, which passes the tap on to a
			// spawned bubble if there is one.
			base.OnTap(inputPos);
			return;
		}

		// Otherwise, mushroom can be opened
		m_currentState = MushroomState.Opening;

		UIManager.Instance.CloseContextMenuOnObject(this);

		GameplayEventManager.Dispatch(GameplayEventId.WorldObjectTapped, this);

		TriggerAnimation("Open", "Mushroom_Open", 
			delegate() 
			{ 
				// This runs from the callback given to TriggerAnimation, not right away.
				m_currentState = MushroomState.Opened;
				SpawnRandomObjectBubble();
			}
		);

		if (m_flipOpenAudioEventData != null) 
		{
			AudioManager.Instance.Play(m_flipOpenAudioEventData, this.gameObject);
		}
		HideSparkles();
	}

	// Allow collecting the mushroom whenever the object bubble spawns (instead of after the mushroom has flipped open).
	public override bool CanCollect()
	{
		// Grown counts as collectable even though no bubble exists yet.
		return  m_currentState == MushroomState.Grown || base.CanCollect();
	}

	public override void OnObjectBubbleCollected(ObjectBubble bubble)
	{
		base.OnObjectBubbleCollected(bubble);
		m_objectMenuEntryData.m_useRefundData = true;
		Game.Instance.RegisterObjectCollected(m_objectMenuEntryData);

		GameplayEventManager.Dispatch(GameplayEventId.WorldObjectCompleted, this);
	}

	public override void OnObjectBubbleCollectAnimationCompleted(ObjectBubble bubble)
	{
		base.OnObjectBubbleCollectAnimationCompleted(bubble);

		m_animator.SetTrigger("Close");
		if (m_flipCloseAudioEventData != null) 
		{
			AudioManager.Instance.Play(m_flipCloseAudioEventData, this.gameObject);
		}

		// Set last, after the close trigger. From here on, taps go to the base response.
		m_currentState = MushroomState.Collected;
	}

	// Just in this implementation, once the mushroom had grown enough, play the flap/opening animation before the
	// object bubble spawns.
	public void ReceiveResource(GameplayResourceType type, int amount)
	{
		// Only a true result advances the mushroom. Any other amount just accumulates in the
		// growth data.
		if (m_growthData.IncrementResource(type, amount)) 
		{
			m_contextMenuEntries[0].m_enabled = false;

			TriggerAnimation("Grow");

			if (m_growAudioEventData != null) 
			{
				AudioManager.Instance.Play(m_growAudioEventData, this.gameObject);
			}

			// if sandbox mode, skip the calculations and just move straight to the collected state.
			if (Game.Instance.IsSandboxMode || Game.Instance.ObjectBubbleCategoryFullySpawned(m_category)) 
			{
				m_currentState = MushroomState.Collected;
				m_objectMenuEntryData.m_useRefundData = true;
			}
			else 
			{
				m_currentState = MushroomState.Grown;
				UpdateSparkleState();
			}

			// WorldObjectCompleted is sent here on growth and again when the bubble is collected.
			GameplayEventManager.Dispatch(GameplayEventId.WorldObjectCompleted, this);
		}
	}

	public void ToggleAttractResource()
	{
		m_growthData.ToggleAttractResource();
	}
}
