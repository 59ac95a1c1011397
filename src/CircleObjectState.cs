/*
 * Sends an available person to a world object, then completes at once. The target is found by
 * explicit id first and otherwise by the first object whose prefab id matches the configured menu
 * entry type. With interest display on, the person runs its interest handling for that object;
 * otherwise it circles the object's transform at the given radius. If no target or no person is
 * found, nothing happens beyond completing.
 */
using System.Collections.Generic;
using UnityEngine;

public class CircleObjectState : BaseScenarioState
{
  [Tooltip("Id of the world object that person should circle")]
  public int m_targetObjectId = 0;

  [Tooltip("ObjectMenuEntry data for the type of object person should circle")]
  public ObjectMenuEntryData m_targetObjectType = null;

  [Tooltip("How big of a radius in meters should person circle around the object")]
  public float m_circlingRadius = 0.15f;

  [Tooltip("Whether or not person should show his intereste textbubbles for the circled object")]
  public bool m_showInterest = true;

  public override void Init(ScenarioManager manager)
  {
    base.Init(manager);

    Transform targetObjTransform = null;
    BaseWorldObject targetObj = null;

    // An id of 0 means no explicit target, so the lookup falls through to the type search.
    if (m_targetObjectId != 0 && BaseWorldObject.FindWithId(m_targetObjectId, out targetObj))
    {
      targetObjTransform = targetObj.transform;
    }

    if (targetObjTransform == null && m_targetObjectType != null)
    {
      List<BaseWorldObject> objects = BaseWorldObject.FindObjectsWithPrefabId(m_targetObjectType.m_prefabId);

      if (objects.Count > 0)
      {
        targetObj = objects[0];
        targetObjTransform = targetObj.transform;
      }
    }

    if (targetObjTransform != null)
    {
      BasePerson person = BasePerson.GetAvailablePerson();

      if (person != null)
      {
        if (m_showInterest && targetObj != null)
        {
          person.HandleInterestDetection(targetObj);
        }
        else
        {
          person.CircleObject(targetObjTransform, m_circlingRadius);
        }
      }
    }

    // Completion is unconditional, so the chain moves on even when no target or person was found.
    Complete();
  }
}
