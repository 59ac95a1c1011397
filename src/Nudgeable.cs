/*
 * Responds to a tap by pushing the object's rigidbody along the camera ray through the tap point,
 * once the linked world object allows manipulation.
 */
using UnityEngine;

public class Nudgeable : MonoBehaviour, ITappable
{
	[Tooltip("The world object this script affects")]
	public BaseWorldObject m_worldObj;

	[Tooltip("The amount of force to apply to this object when it is nudged")]
	public float kNudgeForce = 50f;

	[Tooltip("Whether or not this object should unparent from whatever it is attached to upon getting nudged")]
	public bool m_unparentOnNudge = true;

	private Rigidbody m_cachedRigidbody;

	/// <summary>
	/// Prefers the world object's rigidbody and falls back to a cached lookup on this object only
	/// when no world object is set.
	/// </summary>
	public Rigidbody m_rigidbody
	{
		get
		{
			if (m_worldObj != null)
			{
				return m_worldObj.m_rigidbody;
			}

			if (m_cachedRigidbody == null)
			{
				m_cachedRigidbody = GetComponent<Rigidbody>();
			}
			return m_cachedRigidbody;
		}
	}

	private void Awake()
	{
		if (m_worldObj == null)
		{
			m_worldObj = GetComponent<BaseWorldObject>();
		}
	}

	public void OnTap(Vector3 inputPos)
	{
		if (m_worldObj != null)
		{
			if (!m_worldObj.m_canBeManipulated)
			{
				return;
			}

			m_worldObj.RestoreRigidbody();
		}

		if (enabled && m_rigidbody != null)
		{
			Utils.Nudge(m_rigidbody, Camera.main.ScreenPointToRay(inputPos), kNudgeForce, m_unparentOnNudge);
		}
	}
}
