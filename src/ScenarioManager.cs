/*
 * Drives the scenario state machine. On Start it spawns the initial state prefab for the current
 * game mode. Each frame it updates the active state and switches whenever UpdateState returns a
 * different object. Switching ends the old state, records the prefab id of checkpoint states and
 * initializes the new one. SpawnScenarioState instantiates states as children of this object, and
 * states also call it to create their successors.
 */
using UnityEngine;

public class ScenarioManager : MonoBehaviour
{
  [Tooltip("Prefab for the starting state in the scenario state machine")]
  public GameObject m_initialStatePrefab;

  [Tooltip("Prefab for the starting state in the shooter scenario state machine")]
  public GameObject m_initialShooterStatePrefab;

  protected BaseScenarioState m_activeScenarioState = null;

  /// <summary>
  /// Prefab id of the most recently activated state that is marked as a save checkpoint. It stays 0
  /// until one is reached, and neither non-checkpoint states nor Reset clear it.
  /// </summary>
  protected int m_checkPointScenarioPrefabId = 0;

  //////////////////////////////
  // Public
  //////////////////////////////

  public BaseScenarioState ActiveScenarioState { get { return m_activeScenarioState; } }

  public int CheckPointScenarioPrefabId { get { return m_checkPointScenarioPrefabId; } }

  //////////////////////////////
  // Unity
  //////////////////////////////

  void Start()
  {
    Reset();
  }

  //////////////////////////////
  // Public
  //////////////////////////////

  // Reset back to the initial scenario state.
  public void Reset ()
  {
    switch(Game.Instance.m_currentGameMode)
    {
      case Game.GameMode.Story:
        SetActiveScenarioState(SpawnScenarioState(m_initialStatePrefab));
        break;
      case Game.GameMode.Shooter:
        SetActiveScenarioState(SpawnScenarioState(m_initialShooterStatePrefab));
        break;
      default:
        // Any other mode leaves no active state, so Update does nothing until a state is set.
        SetActiveScenarioState(null);
        break;
    }
  }

  // Activate the given scenario state.
  public void SetActiveScenarioState(BaseScenarioState state)
  {
    if (m_activeScenarioState != null)
    {
      // The old state is ended while the reference still points to it. A null argument ends the
      // chain, leaving no active state.
      m_activeScenarioState.OnStateEnd();
    }

    m_activeScenarioState = state;

    if (m_activeScenarioState != null)
    {
      // If this scenario state should be saved then remember the prefab id
      if (m_activeScenarioState.m_isSaveCheckPoint)
      {
        PrefabIdentifier prefabComponent = m_activeScenarioState.GetComponent<PrefabIdentifier>();
        // Checkpoint state prefabs must carry a PrefabIdentifier component for this lookup.
        m_checkPointScenarioPrefabId = prefabComponent.m_prefabId;
      }

      // Init new state
      m_activeScenarioState.Init(this);
    }
  }

  //////////////////////////////
  // Private
  //////////////////////////////

  private void Update()
  {
    if (m_activeScenarioState != null)
    {
      BaseScenarioState nextState = m_activeScenarioState.UpdateState();
      // A state stays active by returning itself. Any other value, including null, replaces it.
      if (nextState != m_activeScenarioState)
      {
        // Move to the next state
        SetActiveScenarioState(nextState);
      }
    }
  }

  // Instantiate the given scenario state prefab and return its script
  public BaseScenarioState SpawnScenarioState(GameObject prefab)
  {
    BaseScenarioState spawnedState = null;

    if (prefab != null)
    {
      GameObject go = Instantiate(prefab, transform.position, transform.rotation);
      // Parenting keeps every spawned state under the manager in the hierarchy.
      go.transform.SetParent(transform);

      // The result is null when no prefab is given or when the instance has no BaseScenarioState.
      spawnedState = go.GetComponent<BaseScenarioState>();
    }

    return spawnedState;
  }
}
