/*
 * Turns the object each physics step to face along its rigidbody's velocity.
 */
using UnityEngine;

public class LookAtVelocityDirection : MonoBehaviour
{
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
		if (m_rigidbody != null)
		{
			Vector3 velocity = m_rigidbody.velocity;
			// Squared speed above 0.1, about 0.32 units per second, keeps the last facing when
			// nearly still.
			if (velocity.sqrMagnitude > 0.1f)
			{
				transform.forward = velocity.normalized;
			}
		}
	}
}
