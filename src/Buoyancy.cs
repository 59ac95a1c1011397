/*
 * Pushes the object's rigidbody upward each physics step while its pivot sits below the managed
 * water level, with lift growing with depth.
 */
using UnityEngine;

public class Buoyancy : MonoBehaviour
{
	public const float kBuoyancyFactor = 15f;
	private Rigidbody m_cachedRigidbody;

	public Rigidbody m_rigidbody
	{
		get
		{
			if (m_cachedRigidbody == null)
			{
				m_cachedRigidbody = GetComponent<Rigidbody>();
			}
			return m_cachedRigidbody;
		}
	}

	private void FixedUpdate()
	{
		if (!WaterLevelManager.Instance.WaterExists)
		{
			return;
		}

		float heightDelta = WaterLevelManager.Instance.WaterLevel - transform.position.y;
		if (heightDelta > 0.0f)
		{
			// Example: 0.5 deep gives 0.525 × 15, an upward acceleration 7.875 times gravity.
			heightDelta += 0.025f;
			if (m_rigidbody != null)
			{
				m_rigidbody.AddForce(-Physics.gravity * heightDelta * kBuoyancyFactor, ForceMode.Acceleration);
			}
		}
	}
}
