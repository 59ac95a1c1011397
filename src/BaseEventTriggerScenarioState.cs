/*
 * Completes this scenario state when a gameplay event fires. Init registers a handler for each
 * event id that is not None, and Complete removes them. The primary event leads to the normal next
 * state. The alternative event sets a flag, so SpawnNextScenarioState branches to the alternative
 * prefab when one is set and otherwise follows the normal chain.
 */
using UnityEngine;

public class BaseEventTriggerScenarioState : BaseScenarioState
{
  [Tooltip("The gameplay event that will complete this scenario state")]
  public GameplayEventId m_completionEventId = GameplayEventId.None;

  [Tooltip("An alternative gameplay event that can complete this scenario state")]
  public GameplayEventId m_altCompletionEventId = GameplayEventId.None;

  [Tooltip("Optional branching state that will be transitioned to if the altCompletionEventId is triggered")]
  public GameObject m_altOnCompleteStatePrefab = null;

  /// <summary>
  /// Set by the event handlers just before Complete. It is read later, when the manager asks for
  /// the next state once the completion delay has run out.
  /// </summary>
  protected bool m_altEventCompleted = false;

  public override void Init(ScenarioManager manager)
  {
    base.Init(manager);

    if (m_completionEventId != GameplayEventId.None)
    {
      GameplayEventManager.Register(m_completionEventId, OnEventIdTriggered);
    }
    if (m_altCompletionEventId != GameplayEventId.None)
    {
      GameplayEventManager.Register(m_altCompletionEventId, OnAltEventIdTriggered);
    }
  }

  public override void Complete(object data = null)
  {
    base.Complete(data);

    if (m_completionEventId != GameplayEventId.None)
    {
      GameplayEventManager.Unregister(m_completionEventId, OnEventIdTriggered);
    }
    if (m_altCompletionEventId != GameplayEventId.None)
    {
      GameplayEventManager.Unregister(m_altCompletionEventId, OnAltEventIdTriggered);
    }
  }

  public override BaseScenarioState SpawnNextScenarioState()
  {
    // If no alternative prefab is set, the alternative event still completes the state but
    // continues with the normal next prefab.
    if (m_altOnCompleteStatePrefab != null && m_altEventCompleted)
    {
      return SpawnScenerioState(m_altOnCompleteStatePrefab);
    }

    return base.SpawnNextScenarioState();
  }

  public virtual void OnEventIdTriggered(object data = null)
  {
    m_altEventCompleted = false;

    Complete(data);
  }

  public virtual void OnAltEventIdTriggered(object data = null)
  {
    m_altEventCompleted = true;

    Complete(data);
  }
}
