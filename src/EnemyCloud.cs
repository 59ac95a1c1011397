/*
 * Cloud enemy that, when removed from play, splits into m_numMiniEnemiesToSpawn smaller enemies
 * spread evenly around a circle in its local XY plane, starting at a random angle. Each mini
 * spawns a quarter of the radius out, is placed, shares the cloud's destroy callback, and then
 * moves out to the full radius.
 */
using UnityEngine;

public class EnemyCloud : BaseEnemy
{
    public static readonly Vector3[] kSpawnOffsets = new Vector3[]
        {
            Vector3.up,
            Vector3.right + Vector3.down,
            Vector3.left + Vector3.down
        };

    public GameObject m_miniEnemyPrefab;
    public int m_numMiniEnemiesToSpawn = 2;
    public float m_miniEnemySpawnRadius = 0.5f;

    public override void RemoveFromPlay()
    {
        if (m_miniEnemyPrefab != null)
        {
            float angleRange = (Mathf.PI * 2.0f);
            // A negative step walks the circle in the other direction; two minis end up opposite
            // each other, pi apart.
            float angleStep = -angleRange / (float)m_numMiniEnemiesToSpawn;
            float angleOffset = UnityEngine.Random.value * Mathf.PI * 2.0f;
            for (int i = 0; i < m_numMiniEnemiesToSpawn; ++i)
            {
                float angle = angleOffset + angleStep * i;
                Vector3 spawnOffset = transform.TransformDirection(Mathf.Sin(angle), Mathf.Cos(angle), 0.0f);
                spawnOffset.Normalize();

                GameObject enemyGO = PrefabManager.Instance.SpawnPrefab(m_miniEnemyPrefab, transform.position + spawnOffset * m_miniEnemySpawnRadius * 0.25f);
                BaseEnemy enemy = enemyGO.GetComponent<BaseEnemy>();
                enemy.m_onDestroyCallback = m_onDestroyCallback;
                enemy.m_actor.OnPlaced();
                enemy.m_actor.MoveTo(transform.position + spawnOffset * m_miniEnemySpawnRadius);
            }
        }

        base.RemoveFromPlay();
    }
}
