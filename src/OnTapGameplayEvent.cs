/*
 * Dispatches a fixed gameplay event with no payload whenever the object is tapped.
 */
using UnityEngine;

public class OnTapGameplayEvent : MonoBehaviour, ITappable
{
	[Tooltip("The event id to dispatch, only use events that have null data")]
	public GameplayEventId m_eventId;

	public void OnTap(Vector3 inputPos)
	{
		GameplayEventManager.Dispatch(m_eventId);
	}
}
