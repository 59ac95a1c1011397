using UnityEngine;

/**
 * Scenario State - Trigger any gameplay event. You should not use events the require event data.
 */
public class TriggerGameplayEventState : BaseScenarioState
{
	[Tooltip("The Gameplay event that should be dispatched, only use events with null data")]
	public GameplayEventId m_gameplayEventId;

	public override void Init(ScenarioManager manager)
	{
		base.Init(manager);

		// Always dispatched with null data, so events whose handlers expect data receive none.
		GameplayEventManager.Dispatch(m_gameplayEventId, null);

		Complete(null);
	}
}
