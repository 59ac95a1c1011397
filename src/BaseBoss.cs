/*
 * Extends the enemy base with boss behaviour: a health bar that stays hidden until Activate shows
 * it and fills it, helpers that spawn enemy prefabs through PrefabManager, and a drawn-out death.
 * DestroySelf starts a fast spin, plays one death effect and seeds m_activityTimer. Update then
 * reuses that same timer to keep bursting effects at random points of the actor's bounds for as
 * long as the actor stays marked for deletion. RemoveFromPlay adds the final large effect at the
 * bounds centre.
 */
using UnityEngine;

public class BaseBoss : BaseEnemy 
{
    public GameObject m_bossDeathVFXPrefab;
    /// <summary>
    /// Serves both as the subclasses' phase timer while the boss is alive and as the countdown
    /// between death bursts once it is dying.
    /// </summary>
    public float m_activityTimer = 2f;

    public bool m_isActive;

    protected override void Start()
    {
        base.Start();

        m_healthBar.gameObject.SetActive(false);
        m_healthBar.SetDesiredFillPercent(0f, true);
    }

    public virtual void Activate()
    {
        m_healthBar.gameObject.SetActive(true);

        m_healthBar.SetDesiredFillPercent(1f);

        m_actor.OnPlaced();

        m_isActive = true;
    }

    protected override void Update()
    {
        base.Update();

        if (m_actor.m_isMarkedForDeletion)
        {
            m_activityTimer -= Time.deltaTime;

            if (m_activityTimer <= 0f)
            {
                m_activityTimer = Random.Range(0.3f, 1f);

                Bounds bounds = m_actor.GetBounds();
                // Scaling the extents by a point inside the unit sphere keeps each burst inside
                // the bounds box; with extents (1, 2, 1) and a sample of (0.5, -0.5, 0) it lands
                // at the centre plus (0.5, -1, 0).
                PlayDeathVFX(bounds.center + Vector3.Scale(bounds.extents, Random.insideUnitSphere));
            }
        }
    }

    protected virtual BaseEnemy SpawnEnemyAlongRay(GameObject prefab, Ray ray, int layerMask, float dist)
    {
        Vector3 spawnPos = ray.origin;
        // Without a hit the enemy spawns at the ray origin facing back along the ray; a hit within
        // dist on layerMask replaces both with the surface point and normal.
        Vector3 spawnNormal = -ray.direction;

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, dist, layerMask))
        {
            spawnPos = hit.point;
            spawnNormal = hit.normal;
        }

        return SpawnEnemy(prefab, spawnPos, Utils.GetOrientTowardCameraRotation(spawnNormal));
    }

    protected virtual BaseEnemy SpawnEnemy(GameObject prefab, Vector3 pos)
    {
        return SpawnEnemy(prefab, pos, Quaternion.identity);
    }

    protected virtual BaseEnemy SpawnEnemy(GameObject prefab, Vector3 pos, Quaternion rotation)
    {
        GameObject obj = PrefabManager.Instance.SpawnPrefab(prefab, pos, rotation);
        BaseEnemy spawnedEnemy = obj.GetComponent<BaseEnemy>();

        return spawnedEnemy;
    }

    public override void DestroySelf(float delay = 0)
    {
        Spin spin = gameObject.AddComponent<Spin>();
        spin.m_rotationSpeed *= 4f;

        PlayDeathVFX(transform.position);
        m_activityTimer = Random.Range(0.3f, 1f);

        base.DestroySelf(delay);
    }

    public override void RemoveFromPlay()
    {
        if (m_bossDeathVFXPrefab != null)
            Instantiate(m_bossDeathVFXPrefab, m_actor.GetBounds().center, Quaternion.identity);

        base.RemoveFromPlay();
    }
}
