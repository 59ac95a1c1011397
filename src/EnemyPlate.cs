/*
 * Plate enemy that, once its first attack starts, spins its model about the local X axis at
 * m_rotateSpeed degrees per second and keeps spinning.
 */
using UnityEngine;

public class EnemyPlate : BaseEnemy
{
    public float m_rotateSpeed = 360.0f;
    public bool m_attackBegan = false;

    protected Vector3 m_rotationLocalAxis = Vector3.right;

    public override void StartAttack(System.Action onAttackStarted)
    {
        base.StartAttack(onAttackStarted);
        m_attackBegan = true;
    }

    protected override void Update()
    {
        base.Update();
        
        if(m_attackBegan)
        {
            m_model.Rotate(m_rotationLocalAxis, m_rotateSpeed * Time.deltaTime, Space.Self);
        }
    }
}
