/*
 * The lid of a UFO, and an object-bubble spawner. Outside sandbox mode, tapping a closed lid plays
 * the opening animation and then hands out a bubble. After collection it marks itself Collected
 * and closes when auto-close is on. States move through Closed, Opening, Opened, Collected and
 * CollectedClosed. Other taps go to the base handler and are also forwarded to the parent UFO.
 * Outside sandbox mode, dragging is disabled at Awake and enabled once collection completes or a
 * saucer scenario starts.
 */
using UnityEngine;

public class UFOTop : ObjectBubbleSpawner
{
	public enum UFOTopState
	{
		Closed,
		Opening,
		Opened,
		Collected,
		CollectedClosed
	}
	
	[Tooltip("The root UFO this top is a part of")]
	public UFO m_ufo;
	[Tooltip("Nudgeable script that affects this world object")]
	public Nudgeable m_nudgeable;
	[Tooltip("The current animation state of the top")]
	public UFOTopState m_currentState;
	[Tooltip("Audio event to play when the top is opened")]
	public AudioEventData m_openAudioEventData;
	[Tooltip("Audio event to play when the top is closed")]
	public AudioEventData m_closeAudioEventData;
	[Tooltip("Whether or not this top should spawn a world object")]
	public bool m_shouldSpawnObjectBubble = true;
	[Tooltip("Whether or not the top should close automatically after the player has collected the object ")]
	public bool m_autoClose = true;
	
	protected override void Awake()
	{
		base.Awake();
		
		if (m_nudgeable == null)
			m_nudgeable = GetComponent<Nudgeable>();
		
		if (!Game.Instance.IsSandboxMode)
		{
			m_nudgeable.enabled = false;
			UpdateSparkleState();
		}
	}
	
	public override void OnTap(Vector3 inputPos)
	{
		if (!Game.Instance.IsSandboxMode && m_currentState == UFOTopState.Closed)
		{
			m_currentState = UFOTopState.Opening;
			
			UIManager.Instance.CloseContextMenuOnObject(this);
			
			// Waits for layer 1 to reach "UFO Opened State", then 0.5 s more. With no bubble to
			// spawn, completion is simulated with a null bubble so the state still reaches
			// Collected.
			TriggerAnimation("Open", "UFO Opened State", () => {
				m_currentState = UFOTopState.Opened;
				
				if (m_shouldSpawnObjectBubble)
					SpawnRandomObjectBubble();
				else
					OnObjectBubbleCollectAnimationCompleted(null);
			}, 1, 0.5f);
			
			if (m_openAudioEventData != null)
				AudioManager.Instance.Play(m_openAudioEventData, gameObject, true);
			
			HideSparkles();
		}
		else
		{
			base.OnTap(inputPos);
			m_ufo.OnTap(inputPos);
		}
	}
	
	public override bool CanCollect()
	{
		// A closed lid also counts as collectable, in addition to the base class's rule.
		return m_currentState == UFOTopState.Closed || base.CanCollect();
	}
	
	public override void OnObjectBubbleCollectAnimationCompleted(ObjectBubble bubble)
	{
		base.OnObjectBubbleCollectAnimationCompleted(bubble);
		
		// we can drag and throw it to trigger the next scenario
		m_nudgeable.enabled = true;
		
		m_currentState = UFOTopState.Collected;
		
		if (m_autoClose)
			Close();
	}
	
	public void Close()
	{
		// Only an Opened or Collected lid closes, so repeated calls, or calls while Closed or
		// Opening, play no animation or audio.
		if (m_currentState == UFOTopState.Opened || m_currentState == UFOTopState.Collected)
		{
			m_currentState = UFOTopState.CollectedClosed;
			
			// Closing fires the same "Open" trigger used for opening; the animator controller
			// decides which state follows.
			TriggerAnimation("Open");
			
			if (m_closeAudioEventData != null)
				AudioManager.Instance.Play(m_closeAudioEventData, gameObject, true);
		}
	}
}
