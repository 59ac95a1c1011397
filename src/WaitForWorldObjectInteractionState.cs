/*
 * Filters the completion and alternate gameplay events so the base class sees only those that
 * concern the configured target. Both handlers use the same rule. Events flagged as carrying no
 * object pass straight through. Collection events match by the entry data's prefab id. Other
 * events must carry a world object that matches by id or by its entry's gameplay prefab id.
 */
using UnityEngine;

/**
 * Scenario State - Wait until player performs an interaction with the world.
 */
public class WaitForWorldObjectInteractionState : BaseEventTriggerScenarioState
{
	[Tooltip("Whether or not the required gameplay event passes in a world object")]
	public bool m_isNotObjectEvent;

	[Tooltip("Id of the world object that is passed in with the gameplay event")]
	public int m_targetObjectId;
	
	[Tooltip("ObjectMenuEntryData that represents the type of object that would be passed in with the gameplay event")]
	public ObjectMenuEntryData m_targetObjectEntryData;


	[Tooltip("Whether or not the required alternate gameplay event passes in a world object")]
	public bool m_altIsNotObjectEvent;
	
	[Tooltip("Id of the world object that is passed in with the alternate gameplay event")]
	public int m_altTargetObjectId;
	
	[Tooltip("ObjectMenuEntryData that represents the type of object that would be passed in with the alternate gameplay event")]
	public ObjectMenuEntryData m_altTargetObjectEntryData;

	public override void OnEventIdTriggered(object data = null)
	{
		// This does not return, so the checks below still run on the same data.
		if (m_isNotObjectEvent)
		{
			base.OnEventIdTriggered(data);
		}
		
		// For WorldObjectCollected, the data is read as ObjectMenuEntryData rather than as a world
		// object. With no target entry data, the event is ignored.
		if (m_completionEventId == GameplayEventId.WorldObjectCollected)
		{
			if (m_targetObjectEntryData != null)
			{
				ObjectMenuEntryData collectedObjectData = data as ObjectMenuEntryData;
				if (collectedObjectData != null && collectedObjectData.m_prefabId == m_targetObjectEntryData.m_prefabId)
				{
					base.OnEventIdTriggered(data);
				}
			}
			return;
		}
		
		BaseWorldObject worldObj = data as BaseWorldObject;
		if (worldObj != null)
		{
			// An id of 0 disables the id match. The type match is tried only when the id does not
			// match.
			if (m_targetObjectId != 0 && m_targetObjectId == worldObj.Id)
			{
				base.OnEventIdTriggered(data);
			}
			else if (m_targetObjectEntryData != null && worldObj.m_objectMenuEntryData != null)
			{
				// The object's side uses GetGameplayPrefabID, while the target side uses the raw
				// m_prefabId.
				if (worldObj.m_objectMenuEntryData.GetGameplayPrefabID() == m_targetObjectEntryData.m_prefabId)
				{
					base.OnEventIdTriggered(data);
				}
			}
		}
	}
	
	public override void OnAltEventIdTriggered(object data = null)
	{
		// The alternate handler repeats the same rule using the m_alt fields and
		// base.OnAltEventIdTriggered.
		if (m_altIsNotObjectEvent)
		{
			base.OnAltEventIdTriggered(data);
		}
		
		if (m_altCompletionEventId == GameplayEventId.WorldObjectCollected)
		{
			if (m_altTargetObjectEntryData != null)
			{
				ObjectMenuEntryData collectedObjectData = data as ObjectMenuEntryData;
				if (collectedObjectData != null && collectedObjectData.m_prefabId == m_altTargetObjectEntryData.m_prefabId)
				{
					base.OnAltEventIdTriggered(data);
				}
			}
			return;
		}
		
		BaseWorldObject worldObj = data as BaseWorldObject;
		if (worldObj != null)
		{
			if (m_altTargetObjectId != 0 && m_altTargetObjectId == worldObj.Id)
			{
				base.OnAltEventIdTriggered(data);
			}
			else if (m_altTargetObjectEntryData != null && worldObj.m_objectMenuEntryData != null)
			{
				if (worldObj.m_objectMenuEntryData.GetGameplayPrefabID() == m_altTargetObjectEntryData.m_prefabId)
				{
					base.OnAltEventIdTriggered(data);
				}
			}
		}
	}
}
