/*
 * Collects object bubbles into a queue, lines them up in front of the main camera, and plays them
 * into the player one at a time. CollectObjectBubbleIntoPlayer prepares a bubble and enqueues it.
 * Update eases each waiting bubble toward its slot in the line. Once the head has settled and the
 * delay has passed, Update starts HandleCollectionAnimation on it. That coroutine holds the bubble
 * in m_activeObjectBubble, runs an engine dialog for engine bubbles, then shrinks the bubble into
 * the camera and dequeues and destroys it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ObjectBubbleManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the last instance to wake is the one returned.
	/// </summary>
	protected static ObjectBubbleManager s_instance;

	[Tooltip("Offset in meters where the object bubbles should start lining up in front of the camera along the camera Z axis")]
	public float m_lineUpStartPos = 0.5f;
	[Tooltip("Space offset in meters between each object bubble along the camera Z axis")]
	public float m_lineUpStep = 0.25f;
	[Tooltip("How quickly the object bubbles move into position in line, higher means faster")]
	public float m_moveToPositionSpeedFactor = 6f;
	[Tooltip("The rotation speed in degrees per second that the object bubbles spin at when they are close to their desired position in line")]
	public float m_minCollectionRotationSpeed = 90f;
	[Tooltip("The rotation speed in degrees per second that object bubbles spin at when they are far from their desired position in line")]
	public float m_maxCollectionRotationSpeed = 1000f;
	[Tooltip("The amount of time in seconds that it takes for the object bubble to lerp into the player after it reaches the front of the line")]
	public float m_collectIntoPlayerTime = 0.75f;
	[Tooltip("The desired scale size of the object bubble when it has lerped into the player")]
	public Vector3 m_collectIntoPlayerSize = new Vector3(0.5f, 0.5f, 0.5f);
	[Tooltip("The amount of time in seconds between shifting the set of object bubbles forward")]
	public float m_activeBubbleSelectionDelay = 1.5f;

	protected Queue<ObjectBubble> m_collectedObjectBubbles = new Queue<ObjectBubble>();
	protected ObjectBubble m_activeObjectBubble = null;
	protected float m_activeBubbleSelectionTimer = 0f;

	public static ObjectBubbleManager Instance
	{
		get
		{
			return s_instance;
		}
	}

	void Awake()
	{
		s_instance = this;
	}

	private void Update()
	{
		if (m_collectedObjectBubbles.Count <= 0)
		{
			return;
		}

		// hold position
		Transform camTrans = Camera.main.transform;

		// other bubbles
		Vector3 dest = camTrans.position + (camTrans.forward * m_lineUpStartPos);

		// logic
		if (m_activeObjectBubble == null)
		{
			// Counts only while no bubble is active, so the delay is measured from the end of the
			// previous collection.
			m_activeBubbleSelectionTimer += Time.deltaTime;
		}

		// update other positions
		int offsetMod = 1;
		foreach (ObjectBubble objBubble in m_collectedObjectBubbles)
		{
			// move towards root
			if (m_activeObjectBubble != objBubble)
			{
				objBubble.transform.position = Vector3.Lerp(objBubble.transform.position, dest, Time.deltaTime * m_moveToPositionSpeedFactor / (float)offsetMod);

				// speed up spin as they get closer
				float dist = Vector3.Distance(objBubble.transform.position, dest);
				// Spin is at its maximum at 0.25 m or more from the slot. At 0.125 m it is
				// halfway, which is 545 degrees per second with the defaults.
				objBubble.m_spin.m_rotationSpeed = Mathf.Lerp(m_minCollectionRotationSpeed, m_maxCollectionRotationSpeed, Mathf.Clamp01(dist / 0.25f));

				// root life
				if (offsetMod == 1 && dist < 0.1f && m_activeObjectBubble == null && m_activeBubbleSelectionTimer >= m_activeBubbleSelectionDelay)
				{
					m_activeBubbleSelectionTimer = 0f;
					StartCoroutine(HandleCollectionAnimation(objBubble));
				}
			}

			// move towards final position
			dest += (camTrans.forward * m_lineUpStep);
			dest -= UIManager.Instance.m_cameraSpaceOrientationSwapper.transform.up * 0.05f;
			offsetMod++;
		}
	}

	private IEnumerator HandleCollectionAnimation(ObjectBubble objectBubble)
	{
		// reset
		m_activeObjectBubble = objectBubble;

		// hold position
		Transform camTrans = Camera.main.transform;

		// transition
		float timer;

		// special case for engines - turn them into pidgie!
		if (m_activeObjectBubble.m_entryData.m_objectBubbleVFX == ObjectBubble.ObjectBubbleVFX.Engine)
		{
			// engine collected analytics
			AnalyticsManager.Instance.LogEngineCollected(m_activeObjectBubble.m_entryData.m_displayName);

			// attach the bubble to the camera
			m_activeObjectBubble.transform.SetParent(camTrans);
			yield return new WaitForSeconds(0.5f);

			// disappear
			Utils.SetRenderersEnabled(m_activeObjectBubble.gameObject, false);
			m_activeObjectBubble.m_spin.m_rotationSpeed = 90f;

			// add to dialog
			UIManager.Instance.DisableInput();
			Transform parentTransform = UIManager.Instance.m_cameraSpaceOrientationSwapper.m_engineDialogParent;
			GameObject newObj = PrefabManager.Instance.SpawnPrefab(m_activeObjectBubble.m_entryData.GetPrefab(), m_activeObjectBubble.transform.position, parentTransform.rotation, true);
			Utils.SetLayerRecursively(newObj, Utils.kRaycastIgnoreLayerIndex, true, true);
			BaseEngine engine = newObj.GetComponent<BaseEngine>();

			// calculate the engine spawn position
			Vector3 engineSpawnPos = parentTransform.TransformPoint(engine.m_engineDialogFlyToPositionOffset);
			engine.transform.position = engineSpawnPos;
			engine.transform.rotation = parentTransform.rotation * Quaternion.Euler(engine.m_engineDialogRotationOffset);

			// offset the engines local offset
			Bounds engineBounds = engine.GetBounds();
			// Shifts the pivot by its gap from the bounds centre, so that if the bounds move with
			// the transform, the centre lands on the target. Example: a target of (0,1,0) with the
			// centre at (0,1.2,0) puts the pivot at (0,0.8,0).
			engineSpawnPos += (engineSpawnPos - engineBounds.center);
			engine.transform.position = engineSpawnPos;
			engine.transform.SetParent(parentTransform);

			// prepare engine
			engine.m_shouldBeSaved = false;
			engine.m_canBeManipulated = false;
			engine.m_canHaveAttachments = false;
			engine.m_isBeingExternallyControlled = true;
			Utils.SetLayerRecursively(engine.gameObject, Utils.kRaycastIgnoreLayerIndex, true, true);
			engine.SetThrustVFXEnabled(true, false);

			// audio
			int thrustAudioId = -1;
			if (engine.m_engineDialogThrustAudioEventData != null)
			{
				thrustAudioId = AudioManager.Instance.Play(engine.m_engineDialogThrustAudioEventData, engine.gameObject, false);
			}
			engine.SetHoveringAnimationEnabled(true);
			if (engine.m_engineDialogStartAudioEventData != null)
			{
				AudioManager.Instance.Play(engine.m_engineDialogStartAudioEventData, engine.gameObject);
			}

			// make growth bigger
			engine.ReturnToOriginalSize();

			// toggle into view
			yield return StartCoroutine(engine.HandleLerpToCameraPosition(engine.m_engineDialogPositionOffset,
				engine.m_engineDialogRotationOffset, engine.m_engineDialogStartDelay));

			// dialog
			yield return StartCoroutine(engine.HandleDialog(engine.m_firstMeetingTextBubbles, engine.m_firstMeetingTranslationTerms));

			// fly back into bubble
			engine.SetHoveringAnimationEnabled(false);
			if (engine.m_engineDialogCompleteAudioEventData != null)
			{
				AudioManager.Instance.Play(engine.m_engineDialogCompleteAudioEventData, gameObject);
			}
			yield return StartCoroutine(engine.HandleLerpToCameraPosition(engine.m_engineDialogFlyToPositionOffset, engine.m_engineDialogRotationOffset, engine.m_engineDialogEndDelay));

			// disappear
			AudioManager.Instance.Stop(engine.gameObject, thrustAudioId);
			if (engine.m_enginePoofAudioEventData != null)
			{
				AudioManager.Instance.Play(engine.m_enginePoofAudioEventData, gameObject, false);
			}
			PrefabManager.Instance.DoDefaultSpawnVFX(engine.GetBounds().center, engine.transform.rotation);
			Utils.DeleteWorldObject(engine, false);
			// Returns the hidden bubble to the first slot before showing it again, so the fall
			// starts from the head of the line.
			m_activeObjectBubble.transform.position = camTrans.position + (camTrans.forward * m_lineUpStartPos);
			Utils.SetRenderersEnabled(m_activeObjectBubble.gameObject, true);
			UIManager.Instance.EnableInput();
			yield return new WaitForSeconds(0.5f);
		}

		// then fall into player
		m_activeObjectBubble.m_spin.m_rotationSpeed = m_maxCollectionRotationSpeed;
		timer = 0f;
		Vector3 startSize = m_activeObjectBubble.transform.localScale;
		Vector3 startPos = m_activeObjectBubble.transform.position;
		while (timer < m_collectIntoPlayerTime)
		{
			yield return new WaitForEndOfFrame();

			// move midway up, then toward camera
			Vector3 mid = camTrans.position + (camTrans.forward * m_lineUpStartPos * 0.5f) - (UIManager.Instance.m_cameraSpaceOrientationSwapper.transform.up * 0.15f);
			Vector3 end = camTrans.position - (UIManager.Instance.m_cameraSpaceOrientationSwapper.transform.up * 0.2f);

			// t
			float t = Mathf.Clamp01(timer / m_collectIntoPlayerTime);
			// An ease-in curve. Halfway through the time, t is 1 - cos(π/4), about 0.29.
			t = 1f - Mathf.Cos(t * Mathf.PI * 0.5f);

			// lerp trip
			m_activeObjectBubble.transform.position = Utils.ThreePointLerp(startPos, mid, end, t);
			m_activeObjectBubble.transform.localScale = Vector3.Lerp(startSize, m_collectIntoPlayerSize, t);

			// tick
			timer += Time.deltaTime;
		}

		// cleanup
		m_collectedObjectBubbles.Dequeue();
		Destroy(m_activeObjectBubble.gameObject);
		m_activeObjectBubble = null;
	}

	/// <summary>
	/// Strips the animator, sets the raycast-ignore layer and detaches the bubble. The text mesh is
	/// halved relative to its current scale, and the bubble itself is reset to unit scale.
	/// </summary>
	public void CollectObjectBubbleIntoPlayer(ObjectBubble objBubble)
	{
		// cleanup
		Destroy(objBubble.m_animator);
		Utils.SetLayerRecursively(objBubble.gameObject, Utils.kRaycastIgnoreLayerIndex, true, true);
		objBubble.transform.SetParent(null);
		objBubble.m_textMesh.transform.localScale /= 2f;
		objBubble.transform.localScale = Vector3.one;

		// pile in
		m_collectedObjectBubbles.Enqueue(objBubble);
	}
}
