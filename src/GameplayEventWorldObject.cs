/*
 * Raises a configurable gameplay event when the object is placed, tapped or destroyed, in each
 * case after the base handler has run.
 */
using UnityEngine;

public class GameplayEventWorldObject : BaseWorldObject
{
	[Tooltip("Event to dispatch when this world object is tapped")]
	public GameplayEventId m_onTapGameplayEventId;
	[Tooltip("Event to dispatch when this world object is placed into the environment ")]
	public GameplayEventId m_onPlacedGameplayEventId;
	[Tooltip("Event to dispatch when this world object is destroyed")]
	public GameplayEventId m_onDestroyGameplayEventId;

	#region overrides

	public override void OnPlaced()
	{
		base.OnPlaced();

		// An id of None disables a hook, so any subset of the three events can be configured.
		if (m_onPlacedGameplayEventId != GameplayEventId.None)
		{
			GameplayEventManager.Dispatch(m_onPlacedGameplayEventId);
		}
	}

	public override void OnTap(Vector3 inputPos)
	{
		base.OnTap(inputPos);

		if (m_onTapGameplayEventId != GameplayEventId.None)
		{
			GameplayEventManager.Dispatch(m_onTapGameplayEventId);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (m_onDestroyGameplayEventId != GameplayEventId.None)
		{
			GameplayEventManager.Dispatch(m_onDestroyGameplayEventId);
		}
	}

	#endregion
}
