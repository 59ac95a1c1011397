/*
 * Base node of the scenario state machine: ScenarioManager calls Init on activation, UpdateState
 * every frame and OnStateEnd when switching away. Once Complete sets the flag, UpdateState counts
 * the completion delay down. It then has the manager instantiate the next prefab and returns that
 * state in place of itself, or null when no prefab is set.
 */
using UnityEngine;

public class BaseScenarioState : MonoBehaviour
{
  [Tooltip("Whether or not to save this scenario state when saving the game")]
  public bool m_isSaveCheckPoint = false;

  [Tooltip("Prefab for the next scenario state to create after this one is completed")]
  public GameObject m_onCompleteStatePrefab = null;

  [Tooltip("Delay in seconds before spawning the next scenario state")]
  public float m_completionDelay = 0f;

  protected bool m_completed = false;
  protected ScenarioManager m_manager = null;

  public virtual void Init (ScenarioManager manager)
  {
    m_manager = manager;
    m_completed = false;
  }

  public virtual BaseScenarioState UpdateState ()
  {
    if (m_completed)
    {
      // Check if the completion delay has passed to spawn the next state
      m_completionDelay -= Time.deltaTime;
      if (m_completionDelay <= 0f)
      {
        return SpawnNextScenarioState();
      }
    }

    return this;
  }

  public virtual void Complete(object data = null)
  {
    m_completed = true;
  }

  public virtual void OnStateEnd ()
  {
    // The manager calls this before it overwrites its reference, so the old state's object is
    // destroyed as the new one takes over.
    Destroy(gameObject);
  }

  public virtual BaseScenarioState SpawnNextScenarioState()
  {
    return SpawnScenerioState(m_onCompleteStatePrefab);
  }

  public BaseScenarioState SpawnScenerioState(GameObject prefab)
  {
    return m_manager.SpawnScenarioState(prefab);
  }
}
