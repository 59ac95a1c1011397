/*
 * Skips the intro battle: it announces the mech start, equips both hands through the UI manager,
 * and completes within Init.
 */
using UnityEngine;

/**
 * Test State - Bypass intro battle
 */
public class ShooterTestingBypassState : BaseScenarioState
{
	public override void Init(ScenarioManager manager)
	{
		base.Init(manager);

		GameplayEventManager.Dispatch(GameplayEventId.PlayerMechStarted, null);
		
		UIManager.Instance.m_rightGrabButton.m_magicHand.EquipSelf(null);
		UIManager.Instance.m_leftGrabButton.m_magicHand.EquipSelf(null);

		Complete(null);
	}
}
