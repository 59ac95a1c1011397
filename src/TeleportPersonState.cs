/*
 * Moves the available person to an offset from the first world object of the configured type after
 * m_teleportDelay seconds, unless they are already within m_shouldTeleportThreshold of it. The
 * destination is dropped onto terrain by a ray cast from one unit above it along the target's down
 * axis. The person's gravity and rotation then follow that surface.
 */
using UnityEngine;
using System.Collections.Generic;

/**
 * Teleport Person to a world object position
 */
public class TeleportPersonState : BaseScenarioState
{
	[Tooltip("The ObjectMenuEntryData for the type of object person should teleport to")]
	public ObjectMenuEntryData m_targetObjectData;
	
	[Tooltip("The local positional offset from the target object where person will teleport to")]
	public Vector3 m_offset;
	
	[Tooltip("Delay in seconds before person teleports")]
	public float m_teleportDelay = 2.0f;
	
	[Tooltip("Distance in meters from the teleport position, if person is within this radius then he will just walk to position instead of teleport")]
	public float m_shouldTeleportThreshold = 0.5f;
	
	public override void Init(ScenarioManager manager)
	{
		base.Init(manager);
		
		// find person
		BasePerson person = BasePerson.GetAvailablePerson();
		
		// find world object
		List<BaseWorldObject> worldObjs = BaseWorldObject.FindObjectsWithPrefabId(m_targetObjectData.GetGameplayPrefabID());
		
		if (person != null && worldObjs.Count > 0)
		{
			BaseWorldObject target = worldObjs[0];

			// Distance is measured to the target's origin, not to the offset destination.
			if (Vector3.Distance(target.transform.position, person.transform.position) > m_shouldTeleportThreshold)
			{
				Vector3 dest = target.transform.TransformPoint(m_offset);
				Vector3 destNormal = target.transform.up;

				// cast down to ground to teleport person
				Ray ray = new Ray(dest + destNormal, -destNormal);
				RaycastHit hit;
				// With no hit, the raw offset point and the target's up axis are used.
				if (Physics.Raycast(ray, out hit, float.PositiveInfinity, Utils.kTerrainAndWorldBoundsLayerMask))
				{
					dest = hit.point;
					destNormal = hit.normal;
				}

				// The teleport delay is added to m_completionDelay before Complete is called at
				// the end of Init.
				m_completionDelay += m_teleportDelay;
				LeanTween.delayedCall(m_teleportDelay, () =>
				{
					// teleport person
					person.TeleportTo(dest);
					person.m_gravityDirection = -destNormal;
					person.transform.rotation = Utils.GetOrientTowardCameraRotation(destNormal);
					person.SetInterest(target);
				});
			}
		}
		
		Complete(null);
	}
}
