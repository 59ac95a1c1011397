/*
 * Base for shooter states that bring enemies in through a portal. Init clears the tracked enemy
 * list and reuses any Portal already in the scene or spawns one in front of the camera, then
 * tweens it to the configured scale over 0.5 s. SpawnEnemy creates each enemy at the portal's end
 * point, adds it to the list and subscribes to its destroy callback so the list drops it.
 * OnStateEnd unsubscribes every tracked enemy and clears the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BaseShooterState : BaseScenarioState
{
  public GameObject m_portalPrefab = null;
  public Portal m_portal = null;
  public float m_portalScale = 1f;

  public List<BaseEnemy> m_spawnedEnemies = new List<BaseEnemy>();

  protected void OnDestroy()
  {
    StopAllCoroutines();
  }

  public override void Init(ScenarioManager manager)
  {
    base.Init(manager);

    m_spawnedEnemies.Clear();

    // Setup
    m_portal = FindOrCreatePortal();
  }

  public override void OnStateEnd()
  {
    base.OnStateEnd();

    int count = m_spawnedEnemies.Count;
    for (int i = 0; i < count; ++i)
    {
      // Removing the handler stops enemies that outlive this state from calling back into it after
      // its object is destroyed.
      m_spawnedEnemies[i].m_onDestroyCallback -= OnEnemyDestroyed;
    }

    m_spawnedEnemies.Clear();
  }

  public Portal FindOrCreatePortal()
  {
    Portal portal = FindObjectOfType<Portal>();

    if (portal == null)
    {
      GameObject portalObj;

      RaycastHit hit;
      // The camera forward is flattened onto the horizontal plane, so the cast runs level even
      // when the camera looks up or down.
      Vector3 dir = Vector3.ProjectOnPlane(Camera.main.transform.forward, Vector3.up);
      dir.Normalize();
      Ray ray = new Ray(Camera.main.transform.position, dir);
      // A 5 cm sphere cast with no distance limit against the terrain and world-bounds layers
      // finds the nearest surface straight ahead.
      if (Physics.SphereCast(ray, 0.05f, out hit, float.PositiveInfinity, Utils.kTerrainAndWorldBoundsLayerMask))
      {
        // Spawn portal on wall, facing up pointing towards camera forward direction
        portalObj = PrefabManager.Instance.SpawnPrefab(m_portalPrefab, hit.point, true);
        // The portal's up axis becomes the hit normal with its vertical part removed, so the
        // portal faces horizontally out of the wall.
        portalObj.transform.up = Vector3.ProjectOnPlane(hit.normal, Vector3.up).normalized;
      }
      else
      {
        // Spawn portal in the air
        portalObj = PrefabManager.Instance.SpawnPrefab(m_portalPrefab, ray.GetPoint(2f), true);
        // With no hit, the portal floats 2 m ahead and its up axis points back toward the camera.
        portalObj.transform.up = -dir;
      }

      portal = portalObj.GetComponent<Portal>();
    }

    // Animate the portals size
    LeanTween.scale(portal.gameObject, Vector3.one * m_portalScale, 0.5f).setEase(LeanTweenType.easeInOutSine);

    return portal;
  }

  // Spawn an enemy from the portal and notify it once done.
  public BaseEnemy SpawnEnemy (GameObject enemyPrefab, float time, Vector3 dest, Vector3 normal)
  {
    GameObject enemyObj = PrefabManager.Instance.SpawnPrefab(enemyPrefab, m_portal.m_endPoint.position, true);
    BaseEnemy enemy = enemyObj.GetComponent<BaseEnemy>();

    m_spawnedEnemies.Add(enemy);
    enemy.m_onDestroyCallback += OnEnemyDestroyed;

    // The portal carries the enemy to dest. The callback then tells the enemy's actor that it has
    // been placed.
    m_portal.SpawnEnemy(enemy.transform, time, dest, normal, () =>
    {
      // Let enemy know it has been placed onto a surface
      enemy.m_actor.OnPlaced();
    });

    return enemy;
  }

  protected virtual void OnEnemyDestroyed (BaseEnemy enemy)
  {
    m_spawnedEnemies.Remove(enemy);
  }
}
