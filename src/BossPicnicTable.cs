/*
 * Boss that flies at camera height and cycles between waiting, moving along a curved path and
 * summoning flying minions. Activate moves it to the UFO layer without gravity, starts the Fly
 * animation and enters the Attack phase after a two-second wait. Update drives a phase machine:
 * Wait counts m_activityTimer down, then GoToNextPhase. Move runs along a three-point curve for
 * m_moveTime, then either attacks, if the spawn cooldown has elapsed, or waits one second and
 * moves again. Attack spawns all queued minions in one burst, then waits and moves on.
 * m_spawnTimer counts down only outside Attack, so it limits how often Move leads into Attack.
 */
using UnityEngine;

public class BossPicnicTable : BaseBoss
{
    public enum BossPhase
    {
        Inactive,
        Wait,
        Move,
        Attack
    }
    public GameObject m_flyingMinionPrefab;
    public Transform m_flyingMinionSpawnPos;
    public Transform[] m_spawnMoveToPositions;
    public float m_desiredDistanceFromPlayer = 0.5f;
    public float m_moveTime = 2.0f;
    public float m_timeBetweenSpawns = 5.0f;
    public float m_minionScale = 2.0f;
    public AudioEventData m_summonAudioEvent;

    /// <summary>
    /// Set in Start; the phase code uses it without a check, so the actor must be a
    /// BaseFloatingActor.
    /// </summary>
    protected BaseFloatingActor m_floatingActor;
    protected BossPhase m_currentPhase = BossPhase.Inactive;
    protected BossPhase m_nextPhase = BossPhase.Inactive;
    /// <summary>
    /// Control points of the current move curve; Activate sets all three to the start point.
    /// </summary>
    protected Vector3 m_moveStartPoint;
    protected Vector3 m_moveMidPoint;
    protected Vector3 m_moveEndPoint;
    /// <summary>
    /// Minions still queued for this attack; SpawnFlyingMinion decrements it and uses the new value
    /// as an index into m_spawnMoveToPositions.
    /// </summary>
    protected int m_numFlyingMinionsToSpawn = 0;
    protected float m_spawnTimer = 0.0f;

    protected override void Start()
    {
        base.Start();
        m_floatingActor = m_actor as BaseFloatingActor;
    }

    public override void Activate()
    {
        base.Activate();

        Utils.SetLayerRecursively(gameObject, Utils.kUFOLayerIndex);
        m_floatingActor.m_rigidbody.useGravity = false;

        Vector3 startPoint = transform.position;
        // Keeps the horizontal position but lifts the boss to the camera's height.
        startPoint.y = Camera.main.transform.position.y;

        m_moveStartPoint = startPoint;
        m_moveMidPoint = startPoint;
        m_moveEndPoint = startPoint;

        m_floatingActor.SetDesiredPos(startPoint, Vector3.up);

        m_actor.m_animator.SetBool("Fly", true);
        Wait(2.0f, BossPhase.Attack);
    }

    protected override void Update()
    {
        base.Update();

        if(!m_isActive || m_actor.m_isMarkedForDeletion)
        {
            return;
        }

        // The spawn cooldown pauses while attacking, so it only runs down during waits and moves.
        if(m_currentPhase != BossPhase.Attack)
        {
            m_spawnTimer -= Time.deltaTime;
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

                m_floatingActor.m_animator.SetBool("Shoot", false);
                GoToNextPhase();
            }
            break;
            case BossPhase.Move:
            {
                m_activityTimer += Time.deltaTime;
                // Progress is elapsed over m_moveTime; 1 s into a 2 s move gives 0.5.
                transform.position = Utils.ThreePointLerp(m_moveStartPoint, m_moveMidPoint, m_moveEndPoint, m_activityTimer / m_moveTime);

                if(m_activityTimer >= m_moveTime)
                {
                    // Hands the end point to the floating actor so it holds there after the
                    // scripted move.
                    m_floatingActor.SetDesiredPos(m_moveEndPoint, Vector3.up);

                    if(m_spawnTimer <= 0.0f)
                    {
                        Attack();
                    }
                    else
                    {
                        Wait(1.0f, BossPhase.Move);
                    }
                }
            }
            break;
            case BossPhase.Attack:
            {
                m_activityTimer -= Time.deltaTime;
                if(m_activityTimer <= 0.0f)
                {
                    // When minions are queued they all spawn here at once; on the next expiry the
                    // queue is empty, so the boss waits 2 s and then moves.
                    m_activityTimer = m_timeBetweenAttacks;

                    if (m_numFlyingMinionsToSpawn > 0)
                    {
                        if(m_summonAudioEvent != null)
                        {
                            AudioManager.Instance.Play(m_summonAudioEvent);
                        }

                        // The count is captured first because SpawnFlyingMinion decrements the
                        // field during the loop.
                        for (int i = 0, count = m_numFlyingMinionsToSpawn; i < count; ++i)
                        {
                            SpawnFlyingMinion();
                        }
                    }
                    else
                    {
                        Wait(2.0f, BossPhase.Move);
                    }
                }
            }
            break;
        }
    }

    protected void GoToNextPhase()
    {
        // Only Move needs setup (a new curve and a zeroed progress timer); other phases are
        // entered as they are.
        switch(m_nextPhase)
        {
            case BossPhase.Move:
            {
                DetermineNewMoveData();
                m_activityTimer = 0.0f;
            }
            break;
        }
        m_currentPhase = m_nextPhase;
    }

    /// <summary>
    /// Queues minions by health and restarts the spawn cooldown. Below 75% of max health, five are
    /// queued; otherwise three. With a max of 20, health 14 queues five and health 15 queues three.
    /// </summary>
    protected void Attack()
    {
        m_currentPhase = BossPhase.Attack;
        m_activityTimer = 0.0f;

        if (m_health < m_maxHealth * 0.75f)
        {
            m_numFlyingMinionsToSpawn = 5;
        }
        else if (m_health < m_maxHealth * 0.5f)
        {
            m_numFlyingMinionsToSpawn = 3;
        }
        else
        {
            m_numFlyingMinionsToSpawn = 3;
        }

        m_floatingActor.m_animator.SetBool("Shoot", true);
        m_spawnTimer = m_timeBetweenSpawns;
    }


    protected void SpawnFlyingMinion()
    {
        // The decrement comes first, so five queued minions take indices 4 down to 0 and get extra
        // first-attack delays of 4 down to 0 seconds.
        --m_numFlyingMinionsToSpawn;

        BaseEnemy enemy = SpawnEnemy(m_flyingMinionPrefab, m_flyingMinionSpawnPos.position, transform.rotation);
        enemy.m_initialAttackTime += m_numFlyingMinionsToSpawn;
        enemy.m_actor.OnPlaced();

        // m_spawnMoveToPositions needs at least as many entries as the largest queue.
        Vector3 target = m_spawnMoveToPositions[m_numFlyingMinionsToSpawn].position;

        enemy.m_actor.MoveTo(target);
        // Each minion starts tiny and grows to m_minionScale over 0.5 s while moving to its
        // target.
        enemy.gameObject.transform.localScale = Vector3.one * 0.01f;
        LeanTween.scale(enemy.gameObject, Vector3.one * m_minionScale, 0.5f);
    }

    protected void Wait(float waitTime, BossPhase nextPhase)
    {
        m_activityTimer = waitTime;
        m_currentPhase = BossPhase.Wait;
        m_nextPhase = nextPhase;
    }

	protected void DetermineNewMoveData()
	{
		m_moveStartPoint = transform.position;
		m_moveEndPoint = GetRandomPointFromCamera(m_desiredDistanceFromPlayer, 0.25f);
		// The midpoint sits a quarter of the way along and half a unit lower than the straight
		// line.
		m_moveMidPoint = Vector3.Lerp(m_moveStartPoint, m_moveEndPoint, 0.25f) + Vector3.down * 0.5f;
	}

    protected Vector3 GetRandomPointFromCamera(float dist, float hitOffset = 0.0f)
    {
        const float kLowerBoundOffset = 0.25f;
        const float kUpperBoundOffset = 0.75f;
        
        RaycastHit hit;
        // The random ray stays between the 0.25 and 0.75 bounds passed to Utils. If it hits
        // terrain or world bounds within dist, the point stops hitOffset short of the hit;
        // otherwise it lies at dist.
        Ray baseRay = Utils.GetRandomRayFromCamera(kLowerBoundOffset, kUpperBoundOffset, kLowerBoundOffset, kUpperBoundOffset);
        if (Physics.Raycast(baseRay, out hit, dist, Utils.kTerrainAndWorldBoundsLayerMask))
        {
            return baseRay.GetPoint(hit.distance - hitOffset);
        }
        else
        {
            return baseRay.GetPoint(dist);
        }
    }
    
    public override void DestroySelf(float delay = 0.0f)
    {
        // The flying animation is turned off before the base death handling.
        m_actor.m_animator.SetBool("Fly", false);
        base.DestroySelf(delay);
    }
}
