/*
 * Emits resources as particles and steers them by turning a pivot. AimAtTarget zeroes the gravity
 * modifier and points the pivot's up axis at the target. SetProductionEnabled restores the gravity
 * modifier cached in Awake, and it and a cleared give-target point the pivot down when
 * m_autoAimDown is set.
 */
using UnityEngine;

public class ParticleResourceProducer : BaseGameplayResourceProducer 
{
	[Tooltip("Particle system used to create resources")]
	public ParticleSystem														m_particleSystem;
	[Tooltip("Transform used to aim the particle system")]
	public Transform															m_pivot;
	[Tooltip("Whether or not to automatically focus the particle emitting downward if it doesn't have a target")]
	public bool																m_autoAimDown = true;

	private float																m_originalGravityModifier;

	protected override void Awake()
	{
		base.Awake();

		if (m_particleSystem == null)
		{
			m_particleSystem = GetComponentInChildren<ParticleSystem>();
		}

		if (m_pivot == null) 
		{
			m_pivot = this.transform;
		}

		var main = m_particleSystem.main;
		// Cached so SetProductionEnabled can undo the zeroing done in AimAtTarget.
		m_originalGravityModifier = main.gravityModifierMultiplier;
	}

	public override void SetProductionEnabled(bool enabled, bool optShutOffAttractor = true)
	{
		// Points the pivot down whether production is being enabled or disabled.
		if (m_autoAimDown) 
		{
			m_pivot.transform.up = Vector3.down;
		}

		var main = m_particleSystem.main;
		main.gravityModifierMultiplier = m_originalGravityModifier;
	
		var emission = m_particleSystem.emission;
		emission.enabled = enabled;

		base.SetProductionEnabled(enabled, optShutOffAttractor);
	}

	public override void SetResourceGiveTarget(GameplayResourceGrowthData target, bool optFocusOnTarget = false)
	{
		base.SetResourceGiveTarget(target, optFocusOnTarget);

		if(target == null && m_autoAimDown)
		{
			m_pivot.transform.up = Vector3.down;
		}
	}

	public override void AimAtTarget(Vector3 pos, float attractForce)
	{
		base.AimAtTarget(pos, attractForce);

		var main = m_particleSystem.main;
		// With no gravity the particles travel straight toward the target instead of falling.
		main.gravityModifierMultiplier = 0;

		Vector3 direction = pos - m_pivot.position;
		direction.Normalize();
		m_pivot.up = direction;

		// Pushes the owning object along the aim direction. Acceleration mode ignores mass, and
		// the force is scaled by Time.deltaTime on each call.
		if(m_worldObj != null && m_worldObj.m_rigidbody != null)
		{
			m_worldObj.m_rigidbody.AddForce(direction * attractForce * Time.deltaTime, ForceMode.Acceleration);
		}
	}
}
