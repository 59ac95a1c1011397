/*
 * Places the text bubble over a target, found first by world object id and then by prefab type,
 * optionally limited to bubble spawners that can still collect. A found target gets the bubble at
 * its offset and rotation, and the bubble can follow it. With no target configured, the offset is
 * used as a world position. The translation term is set in every case, and the state completes
 * inside Init without waiting for the bubble's show or hide delays.
 */
using UnityEngine;
using System.Collections.Generic;

/**
 * Scenario State - Show the text bubble in 3D space over a specific object
 */
public class ShowTextBubbleState : BaseScenarioState
{
	[Tooltip("The world object id of the object to attach the text bubble to")]
	public int m_targetObjectId = 0;
	
	[Tooltip("The ObjectMenuEntryData for the type of object to attach the text bubble to")]
	public ObjectMenuEntryData m_targetObjectType;
	
	[Tooltip("Whether or not the text bubble should move with the target object")]
	public bool m_followTarget = true;
	
	[Tooltip("Local offset of the textbubble from the object that it should be on, if no object is found then the text bubble will show at this location in space")]
	public Vector3 m_textBubbleOffset = Vector3.zero;

	[Tooltip("Whether or not the text bubble should intercept tap input and transfer it to the target object")]
	public bool m_allowCollision = true;

	[Tooltip("The material containing to use on the text bubble")]
	public Material m_textBubbleMaterial;
	
	[Tooltip("Translation term to use for the textbubble's subtitle")]
	public string m_textBubbleTranslationTerm;
	
	[Tooltip("Time in seconds to delay showing the text bubble")]
	public float m_textBubbleShowDelay;
	
	[Tooltip("Time in seconds the text bubble should be displayed for, if 0 it will display indefinitely ")]
	public float m_textBubbleHideDelay = 0f;
	
	[Tooltip("If the target object is an object bubble spawner, require that it has things to spawn in order to show the text bubble")]
	public bool m_requireCanCollect = false;

	public override void Init(ScenarioManager manager)
	{
		base.Init(manager);
		
		Transform objTransform = null;

		// find world object by id
		BaseWorldObject worldObjectById;
		// An id of 0 means there is no id target. A nonzero id that is not found falls through to
		// the type search.
		if (m_targetObjectId != 0 && BaseWorldObject.FindWithId(m_targetObjectId, out worldObjectById))
		{
			objTransform = worldObjectById.transform;
		}

		// find world object by entry data prefab id
		if (objTransform == null && m_targetObjectType != null)
		{
			List<BaseWorldObject> worldObjects = BaseWorldObject.FindObjectsWithPrefabId(m_targetObjectType.m_prefabId);

			// The first match that is a bubble spawner whose CanCollect returns true wins. Other
			// world objects are skipped, and if none qualify, no bubble is shown.
			if (m_requireCanCollect)
			{
				int length = worldObjects.Count;
				for (int i = 0; i < length; i++)
				{
					ObjectBubbleSpawner bubbleSpawner = worldObjects[i] as ObjectBubbleSpawner;
					if (bubbleSpawner != null && bubbleSpawner.CanCollect())
					{
						objTransform = bubbleSpawner.transform;
						break;
					}
				}
			}
			else
			{
				if (worldObjects.Count > 0)
				{
					objTransform = worldObjects[0].transform;
				}
			}

		}
		
		if (objTransform != null)
		{
			// The offset is rotated and scaled by the target but added to its position. An offset
			// of (0,1,0) on a target scaled by 2 lands 2 units along its up axis.
			UIManager.Instance.ShowTextBubble(m_textBubbleMaterial, objTransform.transform.position + objTransform.transform.TransformVector(m_textBubbleOffset), objTransform.transform.rotation, m_textBubbleShowDelay, m_textBubbleHideDelay, m_allowCollision);
			if (m_followTarget)
			{
				UIManager.Instance.m_textBubble.FollowTarget(objTransform, m_textBubbleOffset);
			}
		}
		else if (m_targetObjectType == null && m_targetObjectId == 0)
		{
			// The offset becomes a world position only when neither an id nor a type was set. A
			// configured target that cannot be found shows no bubble.
			UIManager.Instance.ShowTextBubble(m_textBubbleMaterial, m_textBubbleOffset, Quaternion.identity, m_textBubbleShowDelay, m_textBubbleHideDelay, m_allowCollision);
		}

		// translation
		UIManager.Instance.m_textBubble.SetTranslation(m_textBubbleTranslationTerm);

		Complete(null);
	}
}
