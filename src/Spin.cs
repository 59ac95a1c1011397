/*
 * Rotates the object about its own up axis by a set number of degrees per second.
 */
using UnityEngine;

public class Spin : MonoBehaviour
{
	[Tooltip("Number of degrees per second to rotate by")]
	public float m_rotationSpeed = 90f;

	private void Update()
	{
		transform.Rotate(transform.up, m_rotationSpeed * Time.deltaTime, Space.World);
	}
}
