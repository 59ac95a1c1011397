/*
 * Gives a set amount of one resource to any receiver found on a colliding object or its parents,
 * once per collision entry.
 */
using UnityEngine;

public class ResourceGiveOnCollision : MonoBehaviour
{
	[Tooltip("The resource type to give")]
	public GameplayResourceType m_resourceToGive;

	[Tooltip("How many units of the resource to give per collision")]
	public int m_amount = 1;

	public void OnCollisionEnter(Collision c)
	{
		IGameplayResourceReceiver receiver = c.gameObject.GetComponentInParent<IGameplayResourceReceiver>();
		if (receiver != null)
		{
			receiver.ReceiveResource(m_resourceToGive, m_amount);
		}
	}
}
