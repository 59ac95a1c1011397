/*
 * Applies one shared, time-varying wind force to each registered wind-affected object on every
 * physics step. Objects join and leave through gameplay events. FixedUpdate blends a cosine wave
 * and a sine wave into one factor that scales the base force.
 */
using UnityEngine;
using System.Collections.Generic;

public class WindManager : MonoBehaviour
{
	[Tooltip("The average force of wind")]
	public Vector3 m_windForce = new Vector3(0f, 10f, 0f);
	[Tooltip("Time in seconds between wind force modulation")]
	public float m_modulationTimeScale = 3f;
	[Tooltip("The frequency of the cos component of the modulation calculation")]
	public float m_cosModulationFactor = 0.5f;
	[Tooltip("Offset start position of the cos component")]
    public float m_cosModulationOffset = 0f;
	[Tooltip("The amplitude of the cos component of the modulation calculation")]
	public float m_costModulationScale = 1f;
	[Tooltip("The frequency of the sin component of the modulation calculation")]
	public float m_sinModulationFactor = 0.25f;
	[Tooltip("Offset start position of the sin component")]
    public float m_sinModulationOffset = Mathf.PI * 0.5f;
	[Tooltip("The amplitude of the sin component of the modulation calculation")]
	public float m_sinModulationScale = 2f;

	private List<AffectedByWind> m_windAffectedObjects = new List<AffectedByWind>();
	private float m_t = 0.0f;

	private void Awake()
	{
		GameplayEventManager.Register(GameplayEventId.WindAffectedObjectAdded, OnWindAffectedObjectAdded);
		GameplayEventManager.Register(GameplayEventId.WindAffectedObjectRemoved, OnWindAffectedObjectRemoved);
	}

	private void OnDestroy()
	{
		GameplayEventManager.Unregister(GameplayEventId.WindAffectedObjectAdded, OnWindAffectedObjectAdded);
		GameplayEventManager.Unregister(GameplayEventId.WindAffectedObjectRemoved, OnWindAffectedObjectRemoved);
	}

	private void OnWindAffectedObjectRemoved(object obj)
	{
		AffectedByWind windAffectedObject = obj as AffectedByWind;
		if (windAffectedObject != null)
		{
			m_windAffectedObjects.Remove(windAffectedObject);
		}
	}

	/// <summary>
	/// Payloads that are not AffectedByWind are ignored. Adding the same object twice lists it
	/// twice, so it receives the force twice per step.
	/// </summary>
	private void OnWindAffectedObjectAdded(object obj)
	{
		AffectedByWind windAffectedObject = obj as AffectedByWind;
		if (windAffectedObject != null)
		{
			m_windAffectedObjects.Add(windAffectedObject);
		}
	}

	public void FixedUpdate()
	{
		m_t += Time.deltaTime;
		// The time scale speeds up both waves. With the defaults at t = 0, cos(0)·1 = 1 and
		// sin(π/2)·2 = 2, so the factor is 0.5·3 = 1.5. The factor ranges from −1.5 to 1.5, so the
		// wind can point against m_windForce.
		float curT = m_t * m_modulationTimeScale;
		float cosTerm = Mathf.Cos(curT * m_cosModulationFactor + m_cosModulationOffset) * m_costModulationScale;
		float sinTerm = Mathf.Sin(curT * m_sinModulationFactor + m_sinModulationOffset) * m_sinModulationScale;
		float modulationValue = 0.5f * (cosTerm + sinTerm);

		// Inside FixedUpdate, Time.deltaTime returns the fixed step, so the force is scaled by the
		// physics step length before it is passed on.
		Vector3 thisWindForce = m_windForce * modulationValue * Time.deltaTime;
		// Apply this wind force to all the wind affected objects
		for (int windAffectObjectIndex = 0, windAffectObjectCount = m_windAffectedObjects.Count; windAffectObjectIndex < windAffectObjectCount; windAffectObjectIndex++)
		{
			m_windAffectedObjects[windAffectObjectIndex].ApplyForce(thisWindForce, ForceMode.Force);
		}
	}
}
