/*
 * Drives a UFO through one of two scripted scenarios, a pyramid or a saucer, and saves which
 * scenario and target it is in so it can resume after loading. Starting a scenario records its
 * state in m_metaData, turns off manipulation, selection and the top's auto-close, heads for the
 * target and switches the lighting to night. The pyramid scenario listens for collected objects;
 * once the top's category is fully collected it calls Exit. Exit's coroutine closes the top, shows
 * a farewell bubble, drops attachments, rises and destroys the UFO. Metadata is saved as JSON, and
 * OnLoadComplete restarts the scenario against the target found by its saved id.
 */
using UnityEngine;
using System.Collections;

public class UFO : BaseFloatingActor
{
	public enum ScenarioState
	{
		None,
		Pyramid,
		Saucer
	}
	
	[System.Serializable]
	public class UFOMetaData
	{
		public ScenarioState m_scenarioState;
		public int m_scenarioId;
		/// <summary>
		/// Id of the pyramid or saucer, resolved through FindWithId in OnLoadComplete.
		/// </summary>
		public int m_targetId;
	}
	
	[Tooltip("The top of the UFO, handles spawning an object bubble")]
	public UFOTop m_ufoTop;
	[Tooltip("The text bubble this UFO controls")]
	public TextBubble m_textBubble;
	[Tooltip("Additional meta data used to store UFO state for saving and loading")]
	public UFOMetaData m_metaData = new UFOMetaData();
	[Tooltip("Audio event to play when this UFO arrives at the pyramid during the pyramid scenario")]
	public AudioEventData m_arrivedAtPyramidAudioEventData;
	[Tooltip("Audio event to play when this UFO arrives at the saucer during the saucer scenario")]
	public AudioEventData m_arrivedAtSaucerAudioEventData;
	
	protected bool m_arrivedAtCirclingTarget;
	
	[Tooltip("Texture to show when the UFO leaves")]
	public Texture m_byeTextBubbleTexture;
	[Tooltip("Localization term for the bye texture")]
	public string m_byeLocalizationTerm;
	[Tooltip("Audio event to play when the bye texture is shown")]
	public AudioEventData m_byeAudioEventData;
	[Tooltip("Time in seconds before showing the bye texture")]
	public float m_exitInitialDelay = 0.33f;
	[Tooltip("Time in seconds between showing the bye texture and flying off")]
	public float m_exitDelay = 1.0f;
	[Tooltip("Time to wait after flying away to remove from the environment")]
	public float m_exitDeleteDelay = 5.0f;
	[Tooltip("Audio to play when the UFO flies away")]
	public AudioEventData m_exitAudioEventData;
	[Tooltip("Data for which world object to give in its object bubble during the pyramid scenario")]
	public ObjectMenuEntryData m_pyramidScenarioCollectionObjectMenuEntryData;
	
	protected override void OnDestroy()
	{
		// Removes the callback added by StartPyramidScenario, so that a UFO destroyed mid-scenario
		// no longer receives collection events.
		GameplayEventManager.Unregister(GameplayEventId.WorldObjectCollected, OnPyramidScenarioComplete);
		base.OnDestroy();
	}
	
	public void StartPyramidScenario(int scenarioId, Pyramid pyramid)
	{
		m_metaData.m_scenarioState = ScenarioState.Pyramid;
		m_metaData.m_scenarioId = scenarioId;
		m_metaData.m_targetId = pyramid.Id;
		m_arrivedAtCirclingTarget = false;
		
		GameplayEventManager.Register(GameplayEventId.WorldObjectCollected, OnPyramidScenarioComplete);
		
		// If this scenario's bubble was already collected, the top will not spawn it again; when
		// opened it goes straight to the collected state instead.
		if (Game.Instance.ObjectBubbleCategoryIndexCollected(m_ufoTop.m_category, m_metaData.m_scenarioId))
			m_ufoTop.m_shouldSpawnObjectBubble = false;
		
		BecomeNoninteractive();
		
		// Only scenario 0 lifts the pyramid; OnPyramidScenarioComplete lowers it again for the
		// same id.
		if (m_metaData.m_scenarioId == 0)
			pyramid.SetFloating(true);
		
		InteractWith(pyramid, Camera.main.WorldToScreenPoint(pyramid.transform.position));
		
		GameplayEventManager.Dispatch(GameplayEventId.LightingChangedToNight, null);
	}
	
	public void StartSaucerScenario(int scenarioId, Saucer saucer)
	{
		m_metaData.m_scenarioState = ScenarioState.Saucer;
		m_metaData.m_scenarioId = scenarioId;
		m_metaData.m_targetId = saucer.Id;
		m_arrivedAtCirclingTarget = false;
		
		BecomeNoninteractive();
		
		m_ufoTop.m_currentState = UFOTop.UFOTopState.CollectedClosed;
		m_ufoTop.m_nudgeable.enabled = true;
		
		CircleObject(saucer.transform, 0.5f);
		// OnCirclingStart reads this to tell the saucer that the UFO has arrived.
		m_circlingTargetWorldObj = saucer;
		
		GameplayEventManager.Dispatch(GameplayEventId.LightingChangedToNight, null);
	}
	
	void BecomeNoninteractive()
	{
		m_canBeManipulated = false;
		m_canBeSelected = false;
		m_ufoTop.m_autoClose = false;
	}
	
	protected override void OnCirclingStart()
	{
		base.OnCirclingStart();
		
		// Circling may start more than once. The saucer is notified every time, but
		// m_arrivedAtCirclingTarget limits the arrival audio to the first time after each scenario
		// start.
		switch (m_metaData.m_scenarioState)
		{
		case ScenarioState.Pyramid:
			if (!m_arrivedAtCirclingTarget)
			{
				m_arrivedAtCirclingTarget = true;
				if (m_arrivedAtPyramidAudioEventData != null)
					 AudioManager.Instance.Play(m_arrivedAtPyramidAudioEventData, gameObject, true);
			}
			break;
		case ScenarioState.Saucer:
			if (m_circlingTargetWorldObj != null)
			{
				Saucer saucer = m_circlingTargetWorldObj as Saucer;
				
				if (saucer != null)
					saucer.OnUFOArrived(this);
			}
			
			if (!m_arrivedAtCirclingTarget)
			{
				m_arrivedAtCirclingTarget = true;
				if (m_arrivedAtSaucerAudioEventData != null)
					 AudioManager.Instance.Play(m_arrivedAtSaucerAudioEventData, gameObject, true);
			}
			break;
		}
	}
	
	public override Bounds GetBounds()
	{
		return m_ufoTop.GetBounds();
	}
	
	void OnPyramidScenarioComplete(object obj)
	{
		// Runs for every collected object and does nothing until the top's whole category is
		// collected.
		if (!Game.Instance.ObjectBubbleCategoryFullyCollected(m_ufoTop.m_category))
			return;
		
		GameplayEventManager.Unregister(GameplayEventId.WorldObjectCollected, OnPyramidScenarioComplete);
		
		// The pyramid is lowered only in scenario 0 and only while the UFO is still circling
		// something other than the camera.
		if (m_metaData.m_scenarioId == 0 && m_circlingTarget != null && m_circlingTarget != Camera.main.transform)
		{
			Pyramid pyramid = m_circlingTarget.GetComponent<Pyramid>();
			
			if (pyramid != null)
				pyramid.SetFloating(false);
		}
		
		Exit();
	}
	
	public void Exit()
	{
		// Turning off saving keeps a departing UFO out of save data, and the attachment flags stop
		// objects from being parented to it while it leaves.
		m_shouldBeSaved = false;
		m_canHaveAttachments = false;
		m_ufoTop.m_canHaveAttachments = false;
		
		StartCoroutine(HandleExit());
	}
	
	IEnumerator HandleExit()
	{
		// The first wait grows with the scenario id: with m_exitDelay 1.0, m_exitInitialDelay 0.33
		// and scenario 2, it lasts 1.66 s.
		yield return new WaitForSeconds(m_exitDelay + m_exitInitialDelay * m_metaData.m_scenarioId);
		
		m_ufoTop.Close();
		
		yield return new WaitForSeconds(m_exitDelay);
		
		m_textBubble.SetTexture(m_byeTextBubbleTexture);
		m_textBubble.SetTranslation(m_byeLocalizationTerm);
		m_textBubble.Show(0.0f, 0.0f, 0.0f, null, null, null);
		
		if (m_byeAudioEventData != null)
			AudioManager.Instance.Play(m_byeAudioEventData, gameObject, false);
		
		yield return new WaitForSeconds(m_exitDelay);
		
		SetDesiredPos(transform.position, Vector3.up, MovementMode.Default);
		
		yield return new WaitForSeconds(m_exitDelay);
		
		// Children of both the body and the top are detached and pushed off before the colliders
		// are turned off and the UFO climbs 15 units.
		DetachAllChildren();
		m_ufoTop.DetachAllChildren();
		
		SetColliderEnabled(false);
		m_ufoTop.SetColliderEnabled(false);
		
		SetDesiredPos(transform.position + Vector3.up * 15.0f, Vector3.up, MovementMode.Default);
		
		GameplayEventManager.Dispatch(GameplayEventId.LightingChangedToDefault, null);
		
		if (m_exitAudioEventData != null)
			AudioManager.Instance.Play(m_exitAudioEventData, gameObject, false);
		
		yield return new WaitForSeconds(m_exitDeleteDelay);
		
		Destroy(gameObject);
	}
	
	public override string GenerateMetaData()
	{
		// With no scenario the string is empty, so LoadMetaData keeps the default state.
		return m_metaData.m_scenarioState == ScenarioState.None ? base.GenerateMetaData() : JsonUtility.ToJson(m_metaData);
	}
	
	public override void LoadMetaData(string metaDataString)
	{
		// An empty or null string keeps the current metadata, which defaults to
		// ScenarioState.None.
		if (!string.IsNullOrEmpty(metaDataString))
			m_metaData = JsonUtility.FromJson<UFOMetaData>(metaDataString);
	}
	
	public override void OnLoadComplete()
	{
		base.OnLoadComplete();
		
		// Targets must already be restored and registered. If the id is missing or belongs to a
		// different type, no scenario restarts.
		switch (m_metaData.m_scenarioState)
		{
		case ScenarioState.Pyramid:
			BaseWorldObject pyramidWorldObj;
			if (FindWithId(m_metaData.m_targetId, out pyramidWorldObj) && pyramidWorldObj is Pyramid)
				StartPyramidScenario(m_metaData.m_scenarioId, pyramidWorldObj as Pyramid);
			break;
		case ScenarioState.Saucer:
			BaseWorldObject saucerWorldObj;
			if (FindWithId(m_metaData.m_targetId, out saucerWorldObj) && saucerWorldObj is Saucer)
				StartSaucerScenario(m_metaData.m_scenarioId, saucerWorldObj as Saucer);
			break;
		}
	}
}
