/*
 * Runs a scripted eating sequence. Eat picks an available person and starts the HandleEating
 * coroutine; when no person is free, it shows a hint and raises WorldObjectNeeded instead. The
 * coroutine pins the person beside the donut and removes the segments one bite at a time, turning
 * the model to present the next one. It then releases the person and deletes the donut once it has
 * been placed. While eating, m_metaData records the flag and the eater's id, so after loading a
 * mid-sequence save the coroutine restarts from the first segment for that person, and size
 * changes are refused.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// World object that allows a person to take bites out of it when combined
/// </summary>
public class Donut : BaseWorldObject
{
	[Tooltip("Transform used to position person during the eat scenario")]
	public Transform m_personTeleportPos;
	[Tooltip("Transform used to position the eatVFX")]
	public Transform m_eatVFXSpawnPos;
	[Tooltip("Prefab to spawn whenever person takes a bite")]
	public GameObject m_eatVFXPrefab;
	[Tooltip("Root transform contain the donut segments")]
	public Transform m_model;
	[Tooltip("list of segments in order of when they will be eaten by person")]
	public GameObject[] m_segments;
	[Tooltip("Time in seconds it takes to rotate the donut so that person can take another bite")]
	public float m_segmentTransitionTime = 0.5f;
	[Tooltip("Texture to show when person is now available for starting the eating scenario")]
	public Texture m_personHintTexture;
	[Tooltip("Data used to scroll to person in the player's object menu")]
	public ObjectMenuEntryData m_personHintObjectMenuEntryData;
	[Tooltip("Additional meta data used to store donut's state for saving and loading")]
	public DonutMetaData m_metaData = new DonutMetaData();

	#region meta data
	[Serializable]
	public class DonutMetaData
	{
		[Tooltip("Whether or not the eating scenario is currently playing")]
		public bool m_isEating;
		[Tooltip("World object id of the person that is eating")]
		public int m_personId;
	}
	#endregion

	protected float m_rotationStep;

	protected override void Awake()
	{
		base.Awake();
		// Degrees the model turns per bite. With 8 segments each bite rotates it 45 degrees, so
		// after the last bite it has turned a full circle.
		m_rotationStep = 360f / m_segments.Length;
	}

	public void Eat()
	{
		var person = BasePerson.GetAvailablePerson();
		if (person != null)
		{
			StartCoroutine(HandleEating(person));
		}
		else
		{
			UIManager.Instance.ShowHintBubble(m_personHintTexture, transform, Vector3.up * 0.1f, 0, 3);
			GameplayEventManager.Dispatch(GameplayEventId.WorldObjectNeeded, m_personHintObjectMenuEntryData);
		}
	}

	private IEnumerator HandleEating(BasePerson person)
	{
		// This state is set before the first yield so that a save taken at any point of the
		// sequence records it. Deletion and the first context menu entry stay disabled, since the
		// donut is deleted at the end.
		m_metaData.m_isEating = true;
		m_metaData.m_personId = person.Id;
		m_contextMenuEntries[0].m_enabled = false;
		m_canBeDeleted = false;
		// If the donut is carried under the person's hierarchy, it is unparented first so that
		// moving the person does not drag it along.
		if (transform.root == person.transform)
		{
			transform.SetParent(null);
		}

		m_canHaveAttachments = false;
		DetachAllChildren();

		// World scale is captured before the person is set to unit size, so it can be restored on
		// release.
		var personOriginalScale = person.transform.lossyScale;
		Utils.SetSize(person.gameObject, Vector3.one);
		person.EnterExternalControlMode();
		person.TeleportTo(m_personTeleportPos.position);
		person.LookTowards((transform.position - m_personTeleportPos.position).normalized, true, transform.up);
		person.transform.SetParent(m_pinnedObjectAttachPos);

		// Target for the flying segments, computed once in the donut's local space before the
		// loop.
		var personCenter = transform.InverseTransformPoint(person.GetBounds().center);

		// With an m_eatTime of 2, the person waits 2 seconds before the first bite. Each bite then
		// takes 1 second for DoEat and 1 second for the segment tween, followed by the rotation.
		var waitTime = person.m_eatTime * 0.5f;
		yield return new WaitForSeconds(person.m_eatTime);

		var rotation = 0f;
		for (int i = 0, n = m_segments.Length; i < n; ++i)
		{
			person.DoEat();
			yield return new WaitForSeconds(waitTime);

			person.IncreaseFatness();

			if (m_eatVFXPrefab != null)
			{
				var vfx = Instantiate(m_eatVFXPrefab, m_eatVFXSpawnPos.position, m_eatVFXSpawnPos.rotation);
				vfx.transform.SetParent(m_eatVFXSpawnPos);
				vfx.transform.localScale = Vector3.one;
			}

			// The segment shrinks over the first quarter of the wait while it flies toward the
			// person over three quarters of it.
			LeanTween.scale(m_segments[i], Vector3.zero, waitTime * 0.25f);
			m_segments[i].transform.SetParent(m_pinnedObjectAttachPos);
			LeanTween.moveLocal(m_segments[i], personCenter, waitTime * 0.75f).setEase(LeanTweenType.easeSpring);
			yield return new WaitForSeconds(waitTime);

			//rotate the model
			var rotationTimer = 0f;
			// The target angle accumulates. With 4 segments the targets are -90, -180, -270 and
			// -360 degrees.
			rotation -= m_rotationStep;
			var startRotation = m_model.localRotation;
			var endRotation = Quaternion.AngleAxis(rotation, Vector3.up);
			while (rotationTimer < m_segmentTransitionTime)
			{
				var t = Mathf.Clamp01(rotationTimer / m_segmentTransitionTime);
				m_model.localRotation = Quaternion.Lerp(startRotation, endRotation, t);

				yield return new WaitForEndOfFrame();
				rotationTimer += Time.deltaTime;
			}

			// Snaps to the exact target, since the loop can end with t below 1. With zero
			// transition time the loop is skipped and only this line applies.
			m_model.localRotation = endRotation;
		}

		person.ActivatePooping();
		yield return new WaitForSeconds(waitTime);
		person.ExitExternalControlMode();
		person.transform.SetParent(null);
		person.DoGreet();
		Utils.SetSize(person.gameObject, personOriginalScale);

		// Deletion waits until the donut has been placed.
		while (!HasBeenPlaced)
		{
			yield return new WaitForEndOfFrame();
		}

		Utils.DeleteWorldObject(this);
	}

	#region overrides

	public override bool CanModifySize(float deltaScale)
	{
		if (m_metaData.m_isEating)
		{
			return false;
		}

		return base.CanModifySize(deltaScale);
	}

	public override string GenerateMetaData()
	{
		if (m_metaData.m_isEating)
		{
			return JsonUtility.ToJson(m_metaData);
		}

		return base.GenerateMetaData();
	}

	public override void LoadMetaData(string metaDataString)
	{
		if (string.IsNullOrEmpty(metaDataString))
		{
			return;
		}

		m_metaData = JsonUtility.FromJson<DonutMetaData>(metaDataString);
	}

	public override void OnLoadComplete()
	{
		base.OnLoadComplete();

		if (m_metaData.m_isEating)
		{
			BaseWorldObject worldObject;
			if (FindWithId(m_metaData.m_personId, out worldObject) && worldObject is BasePerson)
			{
				StartCoroutine(HandleEating(worldObject as BasePerson));
			}
		}
	}

	#endregion
}
