/*
 * UFO enemy that starts wandering each time it attacks.
 */
using UnityEngine;

public class EnemyUFO : BaseEnemy
{
    public override void StartAttack(System.Action onAttackStarted)
    {
        base.StartAttack(onAttackStarted);
        m_actor.StartWandering();
    }
}
