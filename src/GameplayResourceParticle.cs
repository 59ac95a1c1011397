/*
 * Hands a fixed amount of one resource to whatever receiver a particle from the linked system
 * collides with.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameplayResourceParticle : MonoBehaviour
{
	[Tooltip("The particle system that produces the used particles")]
	public ParticleSystem m_particleSystem;

	[Tooltip("The type of resource to give")]
	public GameplayResourceType m_resourceType;

	[Tooltip("The number of resource units to give per collision")]
	public int m_resourceAmount = 1;

	private void Awake()
	{
		if (m_particleSystem == null)
		{
			m_particleSystem = GetComponent<ParticleSystem>();
		}
	}

	private void OnParticleCollision(GameObject other) 
	{
		// Only the first collision event is read, so one callback awards the amount once even when
		// several particles hit.
		List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>();
		m_particleSystem.GetCollisionEvents(other, collisionEvents);

		if (collisionEvents.Count <= 0)
		{
			return;
		}

		// Looks for a receiver on the hit collider's object and its parents.
		IGameplayResourceReceiver receiver = collisionEvents[0].colliderComponent.GetComponentInParent<IGameplayResourceReceiver>();
		if (receiver != null)
		{
			receiver.ReceiveResource(m_resourceType, m_resourceAmount);
		}
	}
}
