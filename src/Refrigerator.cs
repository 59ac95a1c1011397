/*
 * Forwards on/off toggles to its particle producer and observes it to drive an "Open" animation.
 * While production is on and there is a target object, the refrigerator turns toward that object
 * around its own up axis.
 */
using UnityEngine;

public class Refrigerator : BaseWorldObject, IResourceProducerObserver
{
	[Tooltip("Reference this resource producer used to produce cold particles")]
	public ParticleResourceProducer 											m_resourceProducer;
	[Tooltip("Degrees per second that the refrigerator can rotate to look at target point")]
	public float																m_turnSpeed = 360.0f;

	protected override void Awake()
	{
		base.Awake();

		// Registered in Awake and unregistered in OnDestroy, so callbacks stop once this object is
		// gone.
		m_resourceProducer.RegisterObserver(this);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		m_resourceProducer.UnregisterObserver(this);
	}

	public void Update()
	{
		// if there's a target, look towards them while cooling resources
		if(m_resourceProducer.ProductionEnabled && m_resourceProducer.ResourceGiveTarget != null && m_resourceProducer.ResourceGiveTarget.WorldObject != null)
		{
			Vector3 lookVec = m_resourceProducer.ResourceGiveTarget.WorldObject.transform.position - transform.position;
			lookVec.Normalize();
			// Zeroes the look direction along the up axis. For up = (0,1,0) the scale is (1,0,1),
			// which flattens the vector onto the horizontal plane.
			lookVec.Scale(Vector3.one - new Vector3(Mathf.Abs(transform.up.x), Mathf.Abs(transform.up.y), Mathf.Abs(transform.up.z)));

			// Turns by at most m_turnSpeed * deltaTime degrees per frame, for example 360 × 1/60 =
			// 6 degrees at 60 fps.
			transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(lookVec, transform.up), m_turnSpeed * Time.deltaTime);
		}
	}
	
	public void ToggleOnOff()
	{
		m_resourceProducer.ToggleOnOff();
	}

	/// <summary>
	/// Called as the producer's observer whenever production is switched.
	/// </summary>
	public void OnProductionEnabledChanged(bool enabled)
	{
		m_animator.SetBool("Open", enabled);
	}
}
