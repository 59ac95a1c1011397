/*
 * Flower enemy that loops through wander, stop, show, shoot and hide, with a Wait state driven by
 * m_activityTimer between each step. While hidden, it moves with its particles on and TakeDamage
 * rejects every hit. It is vulnerable only from Show until Hide, during which it stands kinematic
 * and fires one projectile through StartAttack before hiding again.
 */
using UnityEngine;

public class EnemyFlower : BaseEnemy
{
    public ParticleSystem m_movementParticles;

    public enum BehaviorState
    {
        Wait,
        Wander,
        Stop,
        Show,
        Shoot,
        Hide
    }

    public float m_minWanderTime = 2.0f;
    public float m_maxWanderTime = 3.0f;
    protected BehaviorState m_currentState;
    protected BehaviorState m_nextState;
    protected float m_activityTimer;
    protected ParticleSystem.EmissionModule m_particleEmission;

    protected bool m_isHidden = true;

    protected override void Start()
    {
        base.Start();
        m_particleEmission = m_movementParticles.emission;
        Wait(1.0f, BehaviorState.Wander);
    }

    protected override void Update()
    {
        base.Update();

        if (!m_actor.HasBeenPlaced || m_actor.m_isMarkedForDeletion)
        {
            return;
        }

        switch (m_currentState)
        {
            case BehaviorState.Wait:
            {
                m_activityTimer -= Time.deltaTime;
                if (m_activityTimer > 0.0f)
                {
                    return;
                }

                // The next state only switches here; its action runs on the following frame.
                m_currentState = m_nextState;
            }
            break;
            case BehaviorState.Wander:
            {
                m_actor.m_rigidbody.isKinematic = false;
                m_actor.StartWandering();
                // Wanders for a random time between the min and max before stopping.
                Wait(UnityEngine.Random.Range(m_minWanderTime, m_maxWanderTime), BehaviorState.Stop);
            }
            break;
            case BehaviorState.Stop:
            {
                m_actor.Stop();
                m_actor.m_rigidbody.isKinematic = true;
                Wait(1.0f, BehaviorState.Show);
            }
            break;
            case BehaviorState.Show:
            {
                m_isHidden = false;
                // Movement particles are switched off while the flower is shown and standing
                // still.
                m_particleEmission.enabled = false;
                m_actor.m_animator.SetBool("Hidden", false);
                Wait(2.0f, BehaviorState.Shoot);
            }
            break;
            case BehaviorState.Shoot:
            {
                StartAttack(FireProjectileAtPlayer);
                Wait(2.0f, BehaviorState.Hide);
            }
            break;
            case BehaviorState.Hide:
            {
                m_particleEmission.enabled = true;
                m_actor.m_animator.SetBool("Hidden", true);
                m_isHidden = true;
                Wait(1.0f, BehaviorState.Wander);
            }
            break;
        }
    }

    public void Wait(float time, BehaviorState nextState)
    {
        m_activityTimer = time;
        m_currentState = BehaviorState.Wait;
        m_nextState = nextState;
    }
    
    public override bool TakeDamage(int amount, Collision collision)
    {
        // Hidden flowers return false, so they lose no health and spawn no hit effects.
        if (m_isHidden)
        {
            return false;
        }
        
        return base.TakeDamage(amount, collision);
    }
}
