/*
 * Registers the object for wind handling through gameplay events from Start until OnDestroy, and
 * passes forces on to its Rigidbody, which is looked up once and then cached. Without a Rigidbody,
 * forces are dropped.
 */
using UnityEngine;

public class AffectedByWind : MonoBehaviour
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
	
	void Start()
	{
		GameplayEventManager.Dispatch(GameplayEventId.WindAffectedObjectAdded, this);
	}
	
	void OnDestroy()
	{
		GameplayEventManager.Dispatch(GameplayEventId.WindAffectedObjectRemoved, this);
	}
	
	public void ApplyForce(Vector3 force, ForceMode mode)
	{
		if (m_rigidbody == null)
		{
			return;
		}
		
		m_rigidbody.AddForce(force, mode);
	}
}
