/*
 * Grows or shrinks the world object that a particle from the linked system hits, spawning success
 * or failure effects at the contact point. Only the first collision event per callback counts, and
 * the size changes only after the target confirms it is allowed.
 */
using UnityEngine;
using System.Collections.Generic;

public class SizeModifyingParticle : MonoBehaviour
{
	[Tooltip("The particle system that produces the used particles")]
	public ParticleSystem m_particleSystem;

	[Tooltip("Additional particles to create upon successfully modifying an object's size")]
	public GameObject m_successParticlesPrefab;

	[Tooltip("Additional particles to create upon failing to modify an object's size")]
	public GameObject m_failParticlePrefabs;

	[Tooltip("How much to scale an object per collision, can be negative for shrinking")]
	public float m_deltaScale = 0.1f;

	private void Awake()
	{
		if (m_particleSystem == null)
		{
			m_particleSystem = GetComponent<ParticleSystem>();
		}
	}

	private void OnParticleCollision(GameObject other) 
	{
		List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>();
		m_particleSystem.GetCollisionEvents(other, collisionEvents);

		if (collisionEvents.Count <= 0)
		{
			return;
		}

		// The first event supplies the hit collider, the contact point and the surface normal used
		// to orient the spawned effects.
		ParticleCollisionEvent collisionInfo = collisionEvents[0];
		BaseWorldObject targetObject = collisionInfo.colliderComponent.GetComponentInParent<BaseWorldObject>();
		if (targetObject != null && targetObject.CanModifySize(m_deltaScale))
		{
			if (m_successParticlesPrefab != null)
			{
				Instantiate(m_successParticlesPrefab, collisionInfo.intersection, Utils.GetOrientTowardCameraRotation(collisionInfo.normal));
			}
			targetObject.ModifySize(m_deltaScale);
		}
		else
		{
			// Reached both when no world object was hit and when the target refuses the size
			// change.
			if (m_failParticlePrefabs != null)
			{
				Instantiate(m_failParticlePrefabs, collisionInfo.intersection, Utils.GetOrientTowardCameraRotation(collisionInfo.normal));
			}
		}
	}
}
