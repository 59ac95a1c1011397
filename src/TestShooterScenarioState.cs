/*
 * Keeps up to m_maxEnemies enemies alive, each of a random type from m_enemyTypes. A timer starts
 * at m_initialSpawnTime; when it runs out, enough enemies spawn at once to refill m_enemyActors.
 * Each destroyed enemy, reported through the EnemyDestroyed event, is removed from the list and
 * resets the timer to m_enemySpawnTime. Nothing counts down until the game has started.
 */
using UnityEngine;
using System.Collections.Generic;

/**
 * Test State - Spawn enemies until reaching a max enemy count
 */
public class TestShooterScenarioState : BaseScenarioState
{
	[System.Serializable]
	public class EnemySpawnDescription
	{
		public enum PlacementMethod
		{
			RandomInRoom,
			RandomOnGround,
			RandomOnSurfaces
		}

		public GameObject m_prefab;
		public PlacementMethod m_placementMethod;
	}

	public EnemySpawnDescription[] m_enemyTypes;

	protected float m_spawnTimer;
	public int m_maxEnemies = 10;
	public float m_initialSpawnTime = 1f;
	public float m_enemySpawnTime = 5f;

	protected List<BaseEnemy> m_enemyActors = new List<BaseEnemy>();
	
	public override void Init(ScenarioManager manager)
	{
		base.Init(manager);

		m_enemyActors.Clear();

		GameplayEventManager.Register(GameplayEventId.EnemyDestroyed, OnEnemyDestroyed);

		m_spawnTimer = m_initialSpawnTime;
	}
	
	public override BaseScenarioState UpdateState()
	{
		if (!Game.Instance.GameStarted)
		{
			return this;
		}
		
		if (m_spawnTimer > 0f)
		{
			m_spawnTimer -= Time.deltaTime;
			if (m_spawnTimer <= 0f)
			{
				// With m_maxEnemies at 10 and 7 tracked, 3 spawn in one frame. The timer is left
				// at or below zero, so nothing else spawns until a kill resets it.
				int numToSpawn = m_maxEnemies - m_enemyActors.Count;
				for (int i = 0; i < numToSpawn; i++)
				{
					SpawnEnemy(m_enemyTypes[Random.Range(0, m_enemyTypes.Length)]);
				}
			}
		}
		
		return base.UpdateState();
	}
	
	public override void OnStateEnd()
	{
		base.OnStateEnd();
		
		GameplayEventManager.Unregister(GameplayEventId.EnemyDestroyed, OnEnemyDestroyed);
	}

	public void SpawnEnemy(EnemySpawnDescription description)
	{
		switch (description.m_placementMethod)
		{
			case EnemySpawnDescription.PlacementMethod.RandomInRoom:
				SpawnEnemy(description.m_prefab, Utils.GetRandomPositionInWorldBounds(0.5f));
				break;
			case EnemySpawnDescription.PlacementMethod.RandomOnGround:
				SpawnEnemyAlongRay(description.m_prefab, Utils.GetRandomGroundRayInWorldBounds(), Utils.kTerrainAndWorldBoundsLayerMask, float.PositiveInfinity);
				break;
			case EnemySpawnDescription.PlacementMethod.RandomOnSurfaces:
				// A ray from the centre of the world bounds in a random direction puts the enemy
				// on the first terrain or bounds surface it hits.
				SpawnEnemyAlongRay(description.m_prefab, new Ray(Game.Instance.m_worldBounds.center, Random.onUnitSphere), Utils.kTerrainAndWorldBoundsLayerMask, float.PositiveInfinity);
				break;
		}
	}

	protected BaseEnemy SpawnEnemyAlongRay(GameObject prefab, Ray ray, float dist = float.PositiveInfinity)
	{
		return SpawnEnemyAlongRay(prefab, ray, Utils.kDefaultLayerMask, dist);
	}

	protected BaseEnemy SpawnEnemyAlongRay(GameObject prefab, Ray ray, int layerMask, float dist)
	{
		// With no hit, the enemy appears at the ray origin, oriented to the reverse of the ray
		// direction.
		Vector3 point = ray.origin;
		Vector3 normal = -ray.direction;

		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, dist, layerMask))
		{
			point = hit.point;
			normal = hit.normal;
		}

		return SpawnEnemy(prefab, point, Utils.GetOrientTowardCameraRotation(normal));
	}
	
	protected BaseEnemy SpawnEnemy(GameObject prefab, Vector3 pos)
	{
		return SpawnEnemy(prefab, pos, Quaternion.identity);
	}
	
	protected BaseEnemy SpawnEnemy(GameObject prefab, Vector3 pos, Quaternion rotation)
	{
		GameObject newEnemy = PrefabManager.Instance.SpawnPrefab(prefab, pos, rotation);
		BaseEnemy enemyComp = newEnemy.GetComponent<BaseEnemy>();
		m_enemyActors.Add(enemyComp);
		return enemyComp;
	}
	
	protected void OnEnemyDestroyed(object data)
	{
		BaseEnemy enemy = data as BaseEnemy;
		if (enemy == null)
		{
			return;
		}
		
		m_enemyActors.Remove(enemy);

		if (m_enemyActors.Count >= m_maxEnemies)
		{
			return;
		}
		
		// Each kill restarts the full delay. With a 5 second timer and kills 2 seconds apart, the
		// refill comes 5 seconds after the last kill.
		m_spawnTimer = m_enemySpawnTime;
	}
}
