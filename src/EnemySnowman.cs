/*
 * Snowman that shrinks uniformly by m_damageShrinkStep on every hit TakeDamage accepts.
 */
using UnityEngine;

public class EnemySnowman : BaseEnemy
{
    public float m_damageShrinkStep = 0.5f;

    public override bool TakeDamage(int amount, Collision collision)
    {
        bool tookDmg =  base.TakeDamage(amount, collision);
        if (tookDmg)
        {
            Utils.SetSize(gameObject, transform.lossyScale - Vector3.one * m_damageShrinkStep);
        }
        return tookDmg;
    }
}
