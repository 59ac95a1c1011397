/*
 * Boss that stays in place, floats above any water and turns toward the camera. Its phases run in
 * order: wait, open with a sound, turn the water on, then summon UFO minions in rings. While the
 * camera is below the water level, the player takes one damage per full second. Each Attack round
 * spreads directions evenly around the toilet, casts one ray per UFO to find its landing point,
 * and spawns one UFO per interval; when a round runs out, it waits five seconds and starts a new
 * one. Spawned UFOs are tracked through their destroy callbacks, so on death the boss destroys
 * them, turns the water off and the sink on.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossToilet : BaseBoss
{
	public enum BossPhase
	{
		Inactive,
		Wait,
		Opening,
		WaterStart,
		Attack,
		Closing
	}
	
	public GameObject m_ufoPrefab;
	
	public Transform m_spawnStart;
	public float m_ufoSpawnDist = 0.75f;
	
	public AudioEventData m_openAudioEvent;
	public AudioEventData m_ufoSpawnAudioEvent;
	
	protected BossPhase m_currentPhase = BossPhase.Inactive;
	protected BossPhase m_nextPhase = BossPhase.Inactive;
	
	/// <summary>
	/// UFOs left in the current round; also counts back from the end of m_ufoSpawnDirections to
	/// pick the next direction.
	/// </summary>
	protected int m_numUFOsTOSpawn = 0;
	
	protected List<Vector3> m_ufoSpawnDirections = new List<Vector3>();
	protected List<BaseEnemy> m_spawnedUFOs = new List<BaseEnemy>();
	protected Vector3 m_ufoSpawnPos;
	
	protected float m_waterDamageTimer;
	
	public override void Activate()
	{
		base.Activate();
		
		m_actor.MoveTo(transform.position);
		m_actor.m_rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
		
		Wait(2.0f, BossPhase.Opening);
	}

	protected override void Update()
	{
		base.Update();

		if(!m_isActive || m_actor.m_isMarkedForDeletion)
		{
			return;
		}
		
		LookTowardPlayer();

		// Handle damage from water.
		if(Camera.main.transform.position.y < WaterLevelManager.Instance.WaterLevel)
		{
			m_waterDamageTimer += Time.deltaTime;
			// The timer resets after each damage tick and whenever the camera is above water, so
			// only a full second underwater costs one health.
			if(m_waterDamageTimer > 1.0f)
			{
				m_waterDamageTimer = 0.0f;
				GameplayEventManager.Dispatch(GameplayEventId.PlayerDamaged, 1);
			}
		}
		else
		{
			m_waterDamageTimer = 0.0f;
		}

		// Keep toilet up out of water.
		if (WaterLevelManager.Instance.WaterExists)
		{
			Vector3 newPos = transform.position;
			// Clamps the height to at least the water level, so the toilet rises with the water
			// but never sinks below it.
			newPos.y = Mathf.Max(newPos.y, WaterLevelManager.Instance.WaterLevel);
			transform.position = newPos;
		}

		switch(m_currentPhase)
		{
			case BossPhase.Wait:
			{
				m_activityTimer -= Time.deltaTime;
				if(m_activityTimer > 0.0f)
				{
					return;
				}
				
				GoToNextPhase();
			}
			break;
			case BossPhase.Opening:
			{
				// Opening lasts a single frame, then a 3 s wait before the water starts.
				m_actor.m_animator.SetBool("Open", true);

				if(m_openAudioEvent != null)
				{
					AudioManager.Instance.Play(m_openAudioEvent);
				}

				Wait(3.0f, BossPhase.WaterStart);
			}
			break;
			case BossPhase.WaterStart:
			{
				GameplayEventManager.Dispatch(GameplayEventId.WaterOn, null);
				Wait(1.0f, BossPhase.Attack);
			}
			break;
			case BossPhase.Attack:
			{
				m_activityTimer -= Time.deltaTime;
				if(m_activityTimer <= 0.0f)
				{
					if(m_numUFOsTOSpawn > 0)
					{
						m_activityTimer = m_timeBetweenAttacks;
						HandleUFOSpawning();
					}
					else
					{
						// Waiting with Attack as the next phase goes back through GoToNextPhase,
						// which sets up a fresh round.
						Wait(5.0f, BossPhase.Attack);
					}
				}
			}
			break;
		}
	}
	
	protected override void OnDestroy()
	{
		for(int i = 0, count = m_spawnedUFOs.Count; i < count; ++i)
		{
			// Unsubscribes from UFOs still listed so they no longer call back into this boss.
			m_spawnedUFOs[i].m_onDestroyCallback -= OnEnemyDeath;
		}
		base.OnDestroy();
	}
	
	protected void OnEnemyDeath(BaseEnemy enemy)
	{
		m_spawnedUFOs.Remove(enemy);
	}
	
	protected void Wait(float time, BossPhase nextPhase)
	{
		m_activityTimer = time;
		m_currentPhase = BossPhase.Wait;
		m_nextPhase = nextPhase;
	}
	
	protected void GoToNextPhase()
	{
		switch(m_nextPhase)
		{
			case BossPhase.Attack:
			{
				m_activityTimer = 2.0f;

				// Below half health, a round is six UFOs with the first after 1.5 s; otherwise it
				// is three UFOs after 2 s. With a max of 10, health 4 gives six.
				if(m_health < m_maxHealth * 0.5f)
				{
					m_activityTimer = 1.5f;
					SetupUFOSpawnSet(6);
				}
				else
				{
					m_activityTimer = 2.0f;
					SetupUFOSpawnSet(3);
				}
			}
			break;
		}
		m_currentPhase = m_nextPhase;
	}
	
	protected void SetupUFOSpawnSet(int numUFOsToSpawn)
	{
		m_numUFOsTOSpawn = numUFOsToSpawn;
		m_ufoSpawnDirections.Clear();
		// Drops entries for UFOs Unity has already destroyed, which compare equal to null.
		m_spawnedUFOs.RemoveAll(ufo => ufo == null);

		// Divides the full circle evenly; three UFOs sit 120 degrees apart.
		float angleStep = (Mathf.PI * 2.0f) / (float)numUFOsToSpawn;
		float desireDist = 3.0f;

		for (int i = 0; i < m_numUFOsTOSpawn; ++i)
		{
			float angle = angleStep * i;
			// A horizontal radius of 3 with one unit up, in the toilet's own frame; after
			// normalizing, each direction rises about 18 degrees.
			Vector3 localDir = transform.TransformDirection(Mathf.Sin(angle) * desireDist, 1.0f, Mathf.Cos(angle) * desireDist);
			localDir.Normalize();
			m_ufoSpawnDirections.Add(localDir);
		}

		SelectUFOSpawnTarget();
	}

	protected void SelectUFOSpawnTarget()
	{
		RaycastHit hit;
		// Count minus remaining walks the directions in order, so the first UFO of a round uses
		// index 0.
		Ray ray = new Ray(m_spawnStart.position, m_ufoSpawnDirections[m_ufoSpawnDirections.Count - m_numUFOsTOSpawn]);
		if(Physics.Raycast(ray, out hit, m_ufoSpawnDist, Utils.kTerrainAndWorldBoundsLayerMask))
		{
			// Stops 0.2 units short of a hit so the UFO lands in front of the surface.
			m_ufoSpawnPos = ray.GetPoint(hit.distance - 0.2f);
		}
		else
		{
			m_ufoSpawnPos = ray.GetPoint(m_ufoSpawnDist);
		}
	}

	protected void HandleUFOSpawning()
	{
		BaseEnemy newUFO = SpawnEnemy(m_ufoPrefab, m_spawnStart.position, Utils.GetOrientTowardCameraRotation());
		newUFO.m_onDestroyCallback += OnEnemyDeath;
		m_spawnedUFOs.Add(newUFO);
		
		newUFO.m_actor.OnPlaced();

		newUFO.m_actor.MoveTo(m_ufoSpawnPos);
		newUFO.gameObject.transform.localScale = Vector3.one * 0.01f;
		
		LeanTween.scale(newUFO.gameObject, Vector3.one, 0.5f);

		if(m_ufoSpawnAudioEvent != null)
		{
			AudioManager.Instance.Play(m_ufoSpawnAudioEvent);
		}
		
		--m_numUFOsTOSpawn;

		if(m_numUFOsTOSpawn > 0)
		{
			SelectUFOSpawnTarget();
		}
	}

	public override void DestroySelf(float delay = 0.0f)
	{
		for(int i = 0, count = m_spawnedUFOs.Count; i < count; ++i)
		{
			// Remaining UFOs are destroyed with no delay before the boss's own death.
			m_spawnedUFOs[i].DestroySelf();
		}
		
		m_actor.m_animator.SetBool("Open", false);
		GameplayEventManager.Dispatch(GameplayEventId.WaterOff, null);
		GameplayEventManager.Dispatch(GameplayEventId.SinkOn, null);
		
		base.DestroySelf(delay);
	}
}
