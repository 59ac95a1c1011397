/*
 * Plays the configured audio event when tapped, optionally attaching the spawned source to this
 * object; nothing plays when no event is set.
 */
using UnityEngine;

public class OnTapAudio : MonoBehaviour, ITappable
{
	[Tooltip("The audio event to play")]
	public AudioEventData m_audioEventData;

	[Tooltip("Whether or not the created audio source should attach to this GameObject")]
	public bool m_parentToObject;

	public void OnTap(Vector3 inputPos)
	{
		if (m_audioEventData != null)
		{
			AudioManager.Instance.Play(m_audioEventData, gameObject, m_parentToObject);
		}
	}
}
