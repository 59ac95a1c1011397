/*
 * Fires a projectile prefab picked at random from a spawn point. A tap fires once. A hold fires at
 * the start and then again whenever more than m_autoFireTime seconds have passed. The tap and hold
 * animation callbacks turn the ray gun animator's Fire flag on and off. OnTap, OnHoldStart and
 * OnHold each return early while ShieldButton's static flag says the shield is up.
 */
using UnityEngine;

public class ShooterButton : BaseEquipmentActionButton
{
    [Tooltip("Where projectiles should spawn from")]
    public Transform m_projectileSpawnPos;

    [Tooltip("Prefabs of the projectiles to spawn")]
    public GameObject[] m_projectilPrefabs;

    [Tooltip("The animator controlling the ray gun")]
    public Animator m_laserAnimator;

    [Tooltip("Time in seconds between auto firing")]
    public float m_autoFireTime = 0.5f;
    /// <summary>
    /// Time.time of the latest shot, which OnHold compares with m_autoFireTime: with 0.5 and a shot
    /// at 10.0, the next shot fires on the first OnHold after 10.5.
    /// </summary>
    private float m_lastFireTime;

    public void FireProjectile()
    {
        // The int overload of Random.Range excludes the upper bound, so any index from 0 to Length
        // - 1 can be chosen; at least one prefab is needed.
        Utils.FireProjectile(m_projectilPrefabs[ UnityEngine.Random.Range( 0, m_projectilPrefabs.Length ) ], m_projectileSpawnPos.position, m_projectileSpawnPos.rotation, m_projectileSpawnPos.up, false );
        m_lastFireTime = Time.time;
    }

    public override void OnTap( Vector3 inputPos )
    {
        if( ShieldButton.s_isShielded )
        {
            return;
        }

        FireProjectile();

        base.OnTap(inputPos);
    }

    protected override void StartTapAnimation()
    {
        base.StartTapAnimation();

        m_laserAnimator.SetBool( "Fire", true);
    }

    protected override void OnTapAnimationComplete()
    {
        base.OnTapAnimationComplete();

        m_laserAnimator.SetBool( "Fire", false);
    }

    public override void OnHoldStart(Vector3 inputPos)
    {
        if( ShieldButton.s_isShielded )
        {
            return;
        }

        // Fire immediately, that way no rate matching is needed later
        FireProjectile();

        base.OnHoldStart(inputPos);
    }

    protected override void OnHoldAnimationComplete()
    {
        base.OnHoldAnimationComplete();
        m_laserAnimator.SetBool("Fire", true);
    }

    public override void OnHold(Vector3 inputPos)
    {
        if( ShieldButton.s_isShielded )
        {
            return;
        }

        base.OnHold(inputPos);

        // Delay starts after the calls, so spawn first shot in start, and spawn more here if needed
        // This keeps timing between our magic hand's animation and the projectile spawns in-sync.
        if( Time.time - m_lastFireTime > m_autoFireTime )
        {
            FireProjectile();
        }
    }

    public override void EndHoldAnimation()
    {
        m_laserAnimator.SetBool("Fire", false);
        base.EndHoldAnimation();
    }
}
