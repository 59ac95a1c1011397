/*
 * Pairs this object with a partner, caching the partner's world-object component at startup and
 * removing the partner when this object is destroyed.
 */
using UnityEngine;

public class LinkedObject : MonoBehaviour
{
	[Tooltip("The object this is linked to")]
	public GameObject m_partner;

	[Tooltip("When grabbing this object whether or not to grab the partner object instead")]
	public bool m_grabPartner;

	protected BaseWorldObject m_cachedPartnerWorldObject;

	[Tooltip("When this object is destroyed whether or not to destroy the partner object as well")]
	public bool m_destroyPartnerOnDestroy = true;

	public BaseWorldObject PartnerWorldObject
	{
		get
		{
			return m_cachedPartnerWorldObject;
		}
	}

	public void Awake()
	{
		if (m_partner != null)
		{
			m_cachedPartnerWorldObject = m_partner.GetComponent<BaseWorldObject>();
		}
	}

	public void OnDestroy()
	{
		if (m_destroyPartnerOnDestroy && m_partner != null)
		{
			// A partner with a world-object component goes through the shared deletion helper; any
			// other partner is destroyed directly.
			if (m_cachedPartnerWorldObject != null)
			{
				Utils.DeleteWorldObject(m_cachedPartnerWorldObject, true);
			}
			else
			{
				Object.Destroy(m_partner);
			}
		}
	}
}
