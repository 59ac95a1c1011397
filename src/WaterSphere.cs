/*
 * A droplet that shrinks linearly to zero over m_lifetime seconds and is destroyed at that moment.
 * It plays a bounce sound on collision, with a cooldown shared by all droplets.
 */
using UnityEngine;

public class WaterSphere : BaseWorldObject {
    [Tooltip("Time in seconds before the droplet is automatically deleted")]
	public float m_lifetime = 6.0f;
    [Tooltip("Audio event to play when the drop bounces")]
	public AudioEventData m_bounceAudioEvent;

	protected Vector3 m_initialScale;
	
	protected void Start() {
		m_initialScale = transform.localScale;
		Destroy(gameObject, m_lifetime);
	}

	protected float m_lifeTimer = 0.0f;
	
	protected void Update() {
		m_lifeTimer += Time.deltaTime;
		// For example, with a lifetime of 6, after 3 seconds the scale is half its initial size.
		// The clamp holds it at zero until destruction.
		transform.localScale = Vector3.Lerp(m_initialScale, Vector3.zero, Mathf.Clamp01(m_lifeTimer / m_lifetime));
    }

    /// <summary>
    /// Static, so one timestamp throttles bounce audio across every droplet to at most one play per
    /// 0.1 seconds.
    /// </summary>
    protected static float s_lastAudioTime = 0;
    protected const float s_minTimeBetweenAudio = 0.1f;

    protected void OnCollisionEnter(Collision collision)
    {
        if (m_bounceAudioEvent != null && Time.time - s_lastAudioTime > s_minTimeBetweenAudio)
        {
            AudioManager.Instance.Play(m_bounceAudioEvent, gameObject, false, -1);
            s_lastAudioTime = Time.time;
        }
    }
}
