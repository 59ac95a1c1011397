/*
 * Runs a fridge boss as a timed phase loop driven from Update. Wait counts m_activityTimer down
 * and GoToNextPhase then switches to m_nextPhase. Opening holds until the spawned snowmen are gone
 * or the timer runs out. Attack opens the doors, fans out spawn directions and spawns one snowman
 * per timer expiry at raycast targets, and Closing shuts the doors and waits before Opening again.
 * Snowmen are tracked in a list kept current through their destroy callbacks, grow stronger with
 * m_snowmanLevel after each attack, and are destroyed with the boss.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossFridge : BaseBoss 
{
    public enum BossPhase
    {
        Inactive,
        Wait,
        Opening,
        Attack,
        Closing
    }

    public Collider m_damageZone;
    public Transform m_particleSystemPivot;

    public GameObject m_snowmanPrefab;
    public GameObject m_snowCloudPrefab;

    public int m_maxSnowmen = 30;
    public int m_maxSnowmanLevel = 5;
    public float m_snowmanSizeStep = 0.1f;
    public float m_snowmanAttackTimeStep = 0.1f;
    public float m_minSnowmanAttackTime = 0.5f;
    public float m_maxTimeBetweenSpawns = 5f;

    public AudioEventData m_noDamageImpactAudioEventData;
    public AudioEventData m_attackAudioEvent;

    /// <summary>
    /// Filled by SetupSnowmanSpawnSet; entries are consumed in order, with m_numSnowmanToSpawn
    /// serving as the countdown that picks the index.
    /// </summary>
    protected List<Vector3> m_snowmanSpawnDirections = new List<Vector3>();
    protected List<BaseEnemy> m_spawnedSnowmen = new List<BaseEnemy>();
    protected BossPhase m_currentPhase;
    protected BossPhase m_nextPhase;
    protected bool m_isAttacking;
    protected int m_numSnowmanToSpawn;
    protected int m_numCloudsToSpawn;
    protected Vector3 m_snowmanSpawnPos;
    protected Vector3 m_snowmanSpawnNormal;
    /// <summary>
    /// Raised by one after each completed attack set, capped at m_maxSnowmanLevel, and used to
    /// scale each new snowman's size, health and attack rate.
    /// </summary>
    protected int m_snowmanLevel;

    public override void Activate()
    {
        base.Activate();

        m_actor.MoveTo(transform.position, Vector3.up);
        // With rotation frozen on all axes, physics contacts cannot tip or turn the fridge.
        m_actor.m_rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationY;

        // The first cycle begins after one second, going through Wait into Opening.
        Wait(1f, BossPhase.Opening);
    }

    protected override void Update()
    {
        base.Update();

        if (!m_isActive || m_actor.m_isMarkedForDeletion)
            return;

        // While attacking, the boss turns toward the spawn target instead, in the Attack case.
        if (!m_isAttacking)
            LookTowardPlayer();

        switch (m_currentPhase)
        {
            case BossPhase.Wait:
                m_activityTimer -= Time.deltaTime;
                if (m_activityTimer > 0)
                    return;

                GoToNextPhase();
                break;

            case BossPhase.Opening:
                // At the snowman cap the boss stays in Opening without counting down, so no new
                // attack starts until some snowmen are destroyed.
                if (m_spawnedSnowmen.Count >= m_maxSnowmen)
                    return;

                m_activityTimer -= Time.deltaTime;
                // Proceeds as soon as no snowmen remain, or otherwise when the
                // m_maxTimeBetweenSpawns countdown set by GoToNextPhase expires.
                if (m_spawnedSnowmen.Count > 0 && m_activityTimer > 0)
                    return;

                // Wait after opening
                Wait(1f, BossPhase.Attack);
                break;

            case BossPhase.Attack:
                {
                    // Rotate towards spawn target
                    LookToward(Utils.GetOrientTowardsDirectionRotation((m_snowmanSpawnPos - transform.position).normalized, Vector3.up));
                    AimParticlePivot(m_snowmanSpawnPos);
                    m_activityTimer -= Time.deltaTime;
                    if (m_activityTimer <= 0)
                    {
                        // Clouds come first, with a two second gap, then snowmen one per
                        // m_timeBetweenAttacks; once both counts reach zero the attack ends.
                        if (m_numCloudsToSpawn > 0)
                        {
                            m_activityTimer = 2f;
                            HandleCloudSpawning();
                        }
                        else if (m_numSnowmanToSpawn > 0)
                        {
                            m_particleSystemPivot.gameObject.SetActive(true);
                            m_activityTimer = m_timeBetweenAttacks;
                            HandleSnowmanSpawning();
                        }
                        else
                        {
                            m_activityTimer = m_maxTimeBetweenSpawns;
                            // Each finished set makes later snowmen stronger; with
                            // m_maxSnowmanLevel at 5 the level stops rising after five sets.
                            m_snowmanLevel++;
                            if (m_snowmanLevel > m_maxSnowmanLevel)
                                m_snowmanLevel = m_maxSnowmanLevel;

                            m_isAttacking = false;
                            m_particleSystemPivot.gameObject.SetActive(false);
                            Wait(1f, BossPhase.Closing);    // Wait after attack phase
                        }
                    }
                }
                break;

            case BossPhase.Closing:
                m_isAttacking = false;
                SetOpenState(false);
                // The doors are closed once, then Wait hands control back to Opening after
                // m_timeBetweenAttacks.
                Wait(m_timeBetweenAttacks, BossPhase.Opening);
                break;
        }
    }

    public void SetOpenState(bool isOpen)
    {
        // Both animator bools are driven together so the fridge and freezer doors open and close
        // as one.
        m_actor.m_animator.SetBool("Open", isOpen);
        m_actor.m_animator.SetBool("OpenFreezer", isOpen);
    }

    protected override void OnDestroy()
    {
        // Removes this boss's handler from every tracked snowman so snowmen destroyed later no
        // longer call into it.
        for (int i = 0, size = m_spawnedSnowmen.Count; i < size; ++i)
            m_spawnedSnowmen[i].m_onDestroyCallback -= OnEnemyDeath;

        base.OnDestroy();
    }

    protected void OnEnemyDeath(BaseEnemy enemy)
    {
        m_spawnedSnowmen.Remove(enemy);
    }

    public void AimParticlePivot(Vector3 target, bool instant = false)
    {
        if (instant)
            m_particleSystemPivot.LookAt(target);
        else
        {
            Vector3 dir = target - m_particleSystemPivot.position;
            dir.Normalize();
            // Turns smoothly toward the target at a rate scaled by m_lookSpeed and frame time; the
            // instant branch snaps instead and is used when a new spawn set is aimed.
            m_particleSystemPivot.rotation = Quaternion.Slerp(m_particleSystemPivot.rotation, Quaternion.LookRotation(dir), Time.deltaTime * m_lookSpeed);
        }
    }

    /// <summary>
    /// Every phase change in the loop passes through Wait, so GoToNextPhase reads m_nextPhase only
    /// after the given time has counted down.
    /// </summary>
    protected void Wait(float time, BossPhase nextPhase)
    {
        m_activityTimer = time;
        m_currentPhase = BossPhase.Wait;
        m_nextPhase = nextPhase;
    }

    protected void GoToNextPhase()
    {
        switch (m_nextPhase)
        {
            case BossPhase.Opening:
                // Opening starts its countdown here, because the Opening case only decrements it.
                m_activityTimer = m_maxTimeBetweenSpawns;   // the next attack comes once the snowmen are gone, or after this time
                break;

            case BossPhase.Attack:
                SetOpenState(true);
                m_activityTimer = 2f;

                // Below half health the boss spawns five snowmen per attack instead of three; with
                // m_maxHealth at 20, a health of 9 gives five.
                if (m_health < m_maxHealth * 0.5f)
                    SetupSnowmanSpawnSet(5);
                else
                    SetupSnowmanSpawnSet(3);

                m_particleSystemPivot.gameObject.SetActive(true);   // Enable the particle system on the pivot

                m_isAttacking = true;

                break;
        }

        m_currentPhase = m_nextPhase;
    }

    protected void SetupSnowmanSpawnSet(int numSnowmanToSpawn)
    {
        m_numSnowmanToSpawn = numSnowmanToSpawn;
        m_snowmanSpawnDirections.Clear();
        // Entries left null by destroyed snowmen are dropped before the new set is counted against
        // m_maxSnowmen.
        m_spawnedSnowmen.RemoveAll(snowman => snowman == null);

        // Spread spawn directions over a 60 degree arc
        float dstFov = 60f * Mathf.Deg2Rad;
        // Angles start at +30 degrees and step down evenly; for three snowmen the step is -20
        // degrees, giving 30, 10 and -10 degrees.
        float step = -dstFov / numSnowmanToSpawn;
        float rad = dstFov * 0.5f;
        for (int i = 0; i < m_numSnowmanToSpawn; ++i)
        {
            float t = rad + step * i;
            // Each direction points 45 degrees downward and is turned by t about the vertical from
            // the boss's forward axis, then converted to world space.
            Vector3 dir = transform.TransformDirection(Mathf.Sin(t), -1f, Mathf.Cos(t));
            dir.Normalize();
            m_snowmanSpawnDirections.Add(dir);
        }        

        if (m_attackAudioEvent != null)
            AudioManager.Instance.Play(m_attackAudioEvent);

        // Determine where to spawn
        SelectSnowmanSpawnTarget();
        AimParticlePivot(m_snowmanSpawnPos, true);
    }

    protected void SelectSnowmanSpawnTarget()
    {
        // Determine where to spawn
        RaycastHit hit;
        Vector3 pos = transform.position + Vector3.up * m_particleSystemPivot.localPosition.y;
        // The index counts up through the list as m_numSnowmanToSpawn counts down, so three
        // directions are used at indices 0, 1 and 2. If the ray hits nothing, the previous spawn
        // position and normal are kept.
        Ray ray = new Ray(pos, m_snowmanSpawnDirections[m_snowmanSpawnDirections.Count - m_numSnowmanToSpawn]);
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, Utils.kTerrainAndWorldBoundsLayerMask))
        {
            m_snowmanSpawnPos = hit.point;
            m_snowmanSpawnNormal = hit.normal;
        }
    }

    protected void HandleCloudSpawning()
    {
        // SpawnClouds is handed to Pulse as its callback rather than being called here.
        Pulse(Vector3.one * 1.25f, 0.15f, SpawnClouds);
    }

    protected void SpawnClouds()
    {
        for (int i = 0; i < m_numCloudsToSpawn; ++i)
            SpawnEnemy(m_snowCloudPrefab, Utils.GetRandomPositionInWorldBounds(0.5f));

        // Zeroing the count ends the cloud step, so the next Attack timer expiry moves on to
        // snowmen.
        m_numCloudsToSpawn = 0;
    }

    protected void HandleSnowmanSpawning()
    {
        BaseEnemy enemy = SpawnEnemy(m_snowmanPrefab, m_snowmanSpawnPos, Utils.GetOrientTowardCameraRotation(m_snowmanSpawnNormal));
        // At level 2 with a 0.1 size step, the scale grows by 0.2 on each axis and health becomes
        // three times m_maxHealth. With a 0.1 attack step, the time between attacks drops by 0.2
        // but never below m_minSnowmanAttackTime.
        enemy.transform.localScale += Vector3.one * m_snowmanSizeStep * m_snowmanLevel;
        enemy.SetHealth(enemy.m_maxHealth + enemy.m_maxHealth * m_snowmanLevel);
        enemy.m_actor.CircleObject(Camera.main.transform, 0.5f);
        enemy.m_timeBetweenAttacks = Mathf.Max(m_minSnowmanAttackTime, enemy.m_timeBetweenAttacks - m_snowmanAttackTimeStep * m_snowmanLevel);
        enemy.m_onDestroyCallback += OnEnemyDeath;
        m_spawnedSnowmen.Add(enemy);
        m_numSnowmanToSpawn--;

        if (m_numSnowmanToSpawn > 0)
            SelectSnowmanSpawnTarget();
    }

    public override bool TakeDamage(int amount, Collision collision)
    {
        // Hits on any other collider play the no-damage sound and report that no damage was taken.
        if (collision.collider != m_damageZone)
        {
            if (m_noDamageImpactAudioEventData != null)
                AudioManager.Instance.Play(m_noDamageImpactAudioEventData);

            return false;
        }

        return base.TakeDamage(amount, collision);
    }

    #region Destroying

    public override void DestroySelf(float delay = 0)
    {
        SetOpenState(false);
        // The boss's death also destroys every snowman it spawned that is still tracked.
        for (int i = 0, size = m_spawnedSnowmen.Count; i < size; ++i)
            m_spawnedSnowmen[i].DestroySelf();    // Boss is dead, kill all snowmen
        
        base.DestroySelf(delay);
    }

    #endregion
}
