/*
 * Moves a fired projectile with its rigidbody and resolves what it hits. Fire sets the side and
 * the velocity and schedules removal after m_lifeTime. OnCollisionEnter turns gravity on, lets
 * DealDamage decide the effect, then destroys the projectile on impact when configured.
 * DestroySelf is guarded by m_isMarkedForDeletion, so the several paths that call it in one
 * collision spawn the impact effect and destroy the object only once.
 */
using UnityEngine;

public class BaseProjectile : BaseWorldObject 
{
    [Tooltip("Speed in meters per second the projectile should move as it leaves the gun")]
    public float m_speed = 10f;

    [Tooltip("Time in seconds that a projectile should exist")]
    public float m_lifeTime = 2f;

    public int m_damagePower = 1;
    public bool m_destroyOnImpact = true;
    public GameObject m_deathVFX;

    /// <summary>
    /// Keeps a projectile that survives impact from damaging the same enemy again on its next
    /// contact; hitting a different enemy replaces it.
    /// </summary>
    protected BaseEnemy m_lastHitEnemy;
    protected bool m_isEnemyProjectile;

    public void Fire(Vector3 dir, bool isEnemyProjectile = false)
    {
        m_isEnemyProjectile = isEnemyProjectile;
        m_rigidbody.useGravity = false;
        m_rigidbody.velocity = dir * m_speed;
        Destroy(gameObject, m_lifeTime);
    }
    
    protected virtual void OnCollisionEnter(Collision c)
    {
        m_rigidbody.useGravity = true;
        DealDamage(c.gameObject, c);

        if (m_destroyOnImpact && !m_isMarkedForDeletion)
            DestroySelf(c);
    }

    protected virtual void DealDamage(GameObject target, Collision c)
    {
        if (m_isEnemyProjectile)
        {
            // Enemy projectiles hurt only objects tagged Player, through a dispatched event
            // carrying m_damagePower, and are then removed even when m_destroyOnImpact is false.
            if (c.gameObject.CompareTag("Player"))
            {
                GameplayEventManager.Dispatch(GameplayEventId.PlayerDamaged, m_damagePower);
                DestroySelf(c);
            }
        }
        else
        {
            BaseEnemy thisEnemy = target.GetComponentInParent<BaseEnemy>();
            if (thisEnemy != null && m_lastHitEnemy != thisEnemy)
            {
                m_lastHitEnemy = thisEnemy;
                thisEnemy.TakeDamage(m_damagePower, c);
            }
            else
            {
                BaseProjectile otherProj = target.GetComponentInParent<BaseProjectile>();
                if (otherProj != null && otherProj.m_isEnemyProjectile)
                    DestroySelf(c);
            }
        }
    }

    public void DestroySelf(Collision c, bool spawnVFX = true)
    {
        if (m_isMarkedForDeletion)
            return;

        m_isMarkedForDeletion = true;

        if (spawnVFX && m_deathVFX != null)
        {
            GameObject vfx = Instantiate(m_deathVFX, c.contacts[0].point, Utils.GetOrientTowardCameraRotation(c.contacts[0].normal));
            // The effect is placed at the first contact point, turned by that contact's normal,
            // and shrunk to a tenth of the prefab's scale.
            vfx.transform.localScale *= 0.1f;
        }

        Destroy(this.gameObject);
    }
}
