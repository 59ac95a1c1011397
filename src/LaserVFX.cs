/*
 * Emits particles by hand at a set rate while a flag is on, with the system's own emission turned
 * off in Awake; each particle takes the object's current rotation.
 */
using UnityEngine;

public class LaserVFX : MonoBehaviour
{
    [Tooltip("Particle system to control")]
    public ParticleSystem m_particleSystem;

    [Tooltip("Whether or not the particle system should be emitting right now")]
    public bool m_shouldEmit = false;
    protected float m_emissionTimer = 0.0f;

    [Tooltip("Number of particles to emit per second")]
    public int m_emissionRatePerSecond = 10;

    void Awake()
    {
        if (m_particleSystem == null)
        {
            m_particleSystem = GetComponent<ParticleSystem>();
        }

        var em = m_particleSystem.emission;
        // Turned off so only the Emit calls below produce particles.
        em.enabled = false;
    }

    public void Emit(int count)
    {
        // The start rotation is set in radians, so the object's angles in degrees are converted.
        m_particleSystem.startRotation3D = transform.eulerAngles * Mathf.Deg2Rad;
        m_particleSystem.Emit(count);
    }

    private void Update()
    {
        if(m_shouldEmit)
        {
            m_emissionTimer -= Time.deltaTime;
            if(m_emissionTimer <= 0)
            {
                Emit(1);
                // A rate of 10 waits 0.1 seconds; at most one particle comes out per frame.
                m_emissionTimer = 1.0f / m_emissionRatePerSecond;
            }


        }
    }

    public void StartEmitting()
    {
        m_shouldEmit = true;
    }

    public void StopEmitting()
    {
        m_shouldEmit = false;
    }
}
