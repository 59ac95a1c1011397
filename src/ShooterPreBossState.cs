/*
 * Runs the pre-boss wave. Init resets the defeat count and starts a coroutine that opens the
 * portal if needed, spawns every configured enemy one after another, and then makes the portal
 * dormant. Each description spawns m_numToSpawn copies in array order, and each copy is placed by
 * one of three methods. The state completes from OnEnemyDestroyed once m_numEnemiesToDefeat kills
 * are counted, whether or not spawning has finished.
 */
using UnityEngine;
using System.Collections;

public class ShooterPreBossState : BaseShooterState
{
	[System.Serializable]
	public class EnemySpawnDescription
	{
		public enum PlacementMethod
		{
			RandomInRoom,
			RandomCameraRayFloating,
			RandomCameraRayGround,
		}

		public GameObject m_prefab;
		public PlacementMethod m_placementMethod;
		public int m_numToSpawn = 1;
		public float m_spawnTransitionTime = 2f;
	}

	public EnemySpawnDescription[] m_enemyTypes;
	public float m_timeBetweenSpawns = 0.5f;
	public int m_numEnemiesToDefeat = 10;
	protected int m_numEnemiesDefeated = 0;

	public override void Init(ScenarioManager manager)
	{
		base.Init(manager);

		m_numEnemiesDefeated = 0;

		StartCoroutine(HandleEnemySpawning());
	}

	protected IEnumerator HandleEnemySpawning()
	{
		m_portal = FindOrCreatePortal();

		// A closed or dormant portal adds 1.5 seconds before the first spawn: 1 second before
		// opening and 0.5 seconds after.
		if (!m_portal.m_isOpen || m_portal.m_isDormant)
		{
			yield return new WaitForSeconds(1f);

			m_portal.Open();

			yield return new WaitForSeconds(0.5f);
		}

		int length = m_enemyTypes.Length;
		for (int i = 0; i < length; i++)
		{
			EnemySpawnDescription description = m_enemyTypes[i];
			int numToSpawn = description.m_numToSpawn;
			for (int j = 0; j < numToSpawn; j++)
			{
				SpawnEnemy(description);
				// The wait follows every spawn, including the last one, so the 2 second pause
				// below comes on top of it.
				yield return new WaitForSeconds(m_timeBetweenSpawns);
			}
		}

		yield return new WaitForSeconds(2f);

		m_portal.BecomeDormant();
	}

	public BaseEnemy SpawnEnemy(EnemySpawnDescription description)
	{
		switch (description.m_placementMethod)
		{
			case EnemySpawnDescription.PlacementMethod.RandomInRoom:
				return SpawnEnemy(description.m_prefab, description.m_spawnTransitionTime, Utils.GetRandomPositionInWorldBounds(0.5f), Vector3.up);
			case EnemySpawnDescription.PlacementMethod.RandomCameraRayFloating:
				Ray ray = Utils.GetRandomRayFromCamera(0.25f, 0.75f, 0.25f, 0.75f);

				RaycastHit hit;
				if (Physics.SphereCast(ray, 0.05f, out hit, float.PositiveInfinity, Utils.kTerrainAndWorldBoundsLayerMask))
				{
					// A floating enemy goes at a random distance along the ray, up to 0.2 short of
					// the hit. A hit at 3 gives 0.5 to 2.8, and a hit at 0.6 gives exactly 0.4.
					// With no hit, the enemy sits 0.5 along the ray.
					return SpawnEnemy(description.m_prefab, description.m_spawnTransitionTime, ray.GetPoint(Random.Range(Mathf.Min(0.5f, hit.distance - 0.2f), hit.distance - 0.2f)), Vector3.up);
				}
				else
				{
					return SpawnEnemy(description.m_prefab, description.m_spawnTransitionTime, ray.GetPoint(0.5f), Vector3.up);
				}
			case EnemySpawnDescription.PlacementMethod.RandomCameraRayGround:
				ray = Utils.GetRandomRayFromCamera(0.25f, 0.75f, 0.25f, 0.75f);
				if (Physics.SphereCast(ray, 0.05f, out hit, float.PositiveInfinity, Utils.kTerrainAndWorldBoundsLayerMask))
				{
					// A ground enemy takes the hit point, and passes the surface normal where the
					// other methods pass Vector3.up.
					return SpawnEnemy(description.m_prefab, description.m_spawnTransitionTime, hit.point, hit.normal);
				}
				else
				{
					return SpawnEnemy(description.m_prefab, description.m_spawnTransitionTime, ray.GetPoint(0.5f), Vector3.up);
				}
		}

		// Reached only for a placement value outside the enum.
		return null;
	}

	protected override void OnEnemyDestroyed(BaseEnemy enemy)
	{
		base.OnEnemyDestroyed(enemy);

		m_numEnemiesDefeated++;

		// The check uses >=, so kills beyond the target still reach Complete.
		if (m_numEnemiesDefeated >= m_numEnemiesToDefeat)
		{
			Complete(null);
		}
	}
}
