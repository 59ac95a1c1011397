/*
 * Boss encounter in shooter mode. Init resets the water level and starts a coroutine that opens a
 * portal if needed and tosses the boss out with colliders and physics off. After 2.5 s it
 * re-enables them, then closes and destroys the portal, heals the player and waits for the
 * player's attention. UpdateState activates the boss once it is in camera view. Destroying the
 * boss destroys every enemy and completes the state, after which the base delay leads to the next
 * state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShooterBossState : BaseShooterState
{
  /// <summary>
  /// Phases of the boss sequence. UpdateState acts only in WaitForPlayerAttention, which the spawn
  /// coroutine sets as its last step.
  /// </summary>
  public enum SequenceState
  {
    SpawningBoss,
    WaitForPlayerAttention,
    Active
  }

  public GameObject m_bossPrefab = null;
  public float m_bossSpawnOffset = 0.25f;

  protected BaseBoss m_boss = null;
  protected SequenceState m_currentState = SequenceState.SpawningBoss;

  public override void Init(ScenarioManager manager)
  {
    base.Init(manager);

    WaterLevelManager.Instance.Reset();

    // Setup boss
    StartCoroutine(SpawnBoss());
  }

  public override BaseScenarioState UpdateState()
  {
    if (!m_completed)
    {
      switch (m_currentState)
      {
        case SequenceState.WaitForPlayerAttention:
          // Wait until the player looks at the boss to fully activate it
          if (Utils.IsInCameraView(m_boss.transform.position, 0.75f) )
          {
            ActivateBoss();
          }
          break;
      }
    }

    return base.UpdateState();
  }

  // Called when the boss is defeated
  protected void OnBossDestroyed (BaseEnemy boss)
  {
    BaseEnemy[] enemies = FindObjectsOfType<BaseEnemy>();
    for (int i = 0, count = enemies.Length; i < count; ++i)
    {
      enemies[i].DestroySelf(0f);
    }

    Complete();
  }

  // Spawn the boss out of the portal.
  public IEnumerator SpawnBoss ()
  {
    m_currentState = SequenceState.SpawningBoss;

    // Setup portal
    m_portal = FindOrCreatePortal();

    // A portal that is already open and not dormant is used right away. Otherwise it is opened
    // after a 1 s lead-in, followed by a 0.5 s pause.
    if (!m_portal.m_isOpen || m_portal.m_isDormant)
    {
      yield return new WaitForSeconds(1f);

      m_portal.Open();

      yield return new WaitForSeconds(0.5f);
    }

    // Start spawning boss
    GameObject bossObj = PrefabManager.Instance.SpawnPrefab(m_bossPrefab, m_portal.m_endPoint.position, true);

    m_boss = bossObj.GetComponent<BaseBoss>();
    m_boss.m_onDestroyCallback += OnBossDestroyed;
    // The boss is kinematic with colliders off, so the portal toss moves it without physics
    // interfering until it wakes.
    m_boss.m_actor.m_rigidbody.isKinematic = true;

    Utils.SetCollidersEnabled(bossObj, false);

    m_portal.TossOut(bossObj.transform, m_bossSpawnOffset, 2f, false);

    yield return new WaitForSeconds(2.5f);

    // Boss wakes up (is set active)
    Utils.SetCollidersEnabled(bossObj, true);
    m_boss.m_actor.m_rigidbody.isKinematic = false;
    m_boss.m_actor.m_rigidbody.useGravity = true;

    // Close portal
    Utils.SetLayerRecursively(bossObj, 0, true, true);

    m_portal.Close();

    yield return new WaitForSeconds(1f);

    // Destroy portal
    Destroy(m_portal.gameObject);

    GameplayEventManager.Dispatch(GameplayEventId.PlayerHealed, 10);

    yield return new WaitForSeconds(1f);

    // This happens about 4.5 s after the toss, or 6 s if the portal had to be opened; from then on
    // UpdateState checks whether the boss is in view.
    m_currentState = SequenceState.WaitForPlayerAttention;
  }

  // Have the boss go active and suit up
  public void ActivateBoss ()
  {
    m_boss.Activate();

    m_currentState = SequenceState.Active;
  }
}
