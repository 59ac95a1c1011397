/*
 * Simulates one global water level that rises while water sources are on and falls while drains
 * are on. Sources and drains are counted through gameplay events registered in Awake. After the
 * game starts, Update applies the net rate each frame. UpdateWaterGraphic then moves the water
 * plane and dispatches entered or exited events when the camera crosses the surface.
 */
using UnityEngine;

public class WaterLevelManager : MonoBehaviour
{
	static WaterLevelManager sInstance;

	[Tooltip("The gameobject used to visualize the water level")]
	public GameObject m_water;
	[Tooltip("How fast the water level should rise per water producer in meters per second")]
	public float m_waterLevelRiseRate = 0.05f;
	[Tooltip("How fast the water level should decrease per water drainer in meters per second")]
	public float m_waterLevelDrainRate = 0.05f;
	[Tooltip("How fast the water level should rise per water producer in meters per second during shooter mode")]
	public float m_shooterWaterLevelRiseRate = 0.01f;
	[Tooltip("How fast the water level should decrease per water drainer in meters per second during shooter mode")]
	public float m_shooterWaterLevelDrainRate = 0.05f;

	protected bool m_isInWater;
	float m_waterBottom;
	/// <summary>
	/// Depth above m_waterBottom, kept at zero or above by Update. WaterLevel adds the two to get
	/// the world height.
	/// </summary>
	float m_currentWaterLevel;
	int m_numWatersOn;
	int m_numDrainsOn;

	public static WaterLevelManager Instance
	{
		get
		{
			return sInstance;
		}
	}

	public float WaterLevelRiseRate
	{
		get
		{
			if (Game.Instance.m_currentGameMode == Game.GameMode.Shooter)
			{
				return m_shooterWaterLevelRiseRate;
			}
			return m_waterLevelRiseRate;
		}
	}

	public float WaterLevelDrainRate
	{
		get
		{
			if (Game.Instance.m_currentGameMode == Game.GameMode.Shooter)
			{
				return m_shooterWaterLevelDrainRate;
			}
			return m_waterLevelDrainRate;
		}
	}

	public float WaterBottom
	{
		get
		{
			return m_waterBottom;
		}
	}

	public float WaterLevel
	{
		get
		{
			return m_waterBottom + m_currentWaterLevel;
		}
	}

	public bool WaterExists
	{
		get
		{
			return m_currentWaterLevel > 0f;
		}
	}

	void Awake()
	{
		sInstance = this;
		GameplayEventManager.Register(GameplayEventId.WaterOn, OnWaterOn);
		GameplayEventManager.Register(GameplayEventId.WaterOff, OnWaterOff);
		GameplayEventManager.Register(GameplayEventId.SinkOn, OnSinkOn);
		GameplayEventManager.Register(GameplayEventId.SinkOff, OnSinkOff);
	}

	void OnDestroy()
	{
		GameplayEventManager.Unregister(GameplayEventId.WaterOn, OnWaterOn);
		GameplayEventManager.Unregister(GameplayEventId.WaterOff, OnWaterOff);
		GameplayEventManager.Unregister(GameplayEventId.SinkOn, OnSinkOn);
		GameplayEventManager.Unregister(GameplayEventId.SinkOff, OnSinkOff);
	}

	/// <summary>
	/// Empties the water and restores the fog end distance to 100. It sends ExitedWater whether or
	/// not the camera was underwater.
	/// </summary>
	public void Reset()
	{
		m_waterBottom = 0f;
		m_currentWaterLevel = 0f;
		m_numWatersOn = 0;
		m_numDrainsOn = 0;
		m_isInWater = false;
		m_water.SetActive(false);
		RenderSettings.fogEndDistance = 100f;
		GameplayEventManager.Dispatch(GameplayEventId.ExitedWater, null);
	}

	void Update()
	{
		if (!Game.Instance.GameStarted)
		{
			return;
		}

		// The bottom only ever moves down, following the lowest negative world bound seen since
		// the last Reset.
		if (Game.Instance.m_yNegativeWorldBounds.position.y < m_waterBottom)
		{
			m_waterBottom = Game.Instance.m_yNegativeWorldBounds.position.y;
		}

		// change level
		if (m_numWatersOn > 0)
		{
			m_currentWaterLevel += (m_numWatersOn * WaterLevelRiseRate) * Time.deltaTime;
		}
		if (m_numDrainsOn > 0)
		{
			m_currentWaterLevel -= (m_numDrainsOn * WaterLevelDrainRate) * Time.deltaTime;
		}

		// clamp
		m_currentWaterLevel = Mathf.Max(0f, m_currentWaterLevel);

		// graphic
		UpdateWaterGraphic();
	}

	protected void UpdateWaterGraphic()
	{
		// water graphics
		m_water.SetActive(m_currentWaterLevel > 0f);
		// The plane follows the camera horizontally and sits at the surface height.
		Vector3 waterPos = Camera.main.transform.position;
		waterPos.y = WaterLevel;
		m_water.transform.position = waterPos;

		// dispatch events when animations state changes
		if (Camera.main.transform.position.y < WaterLevel && !m_isInWater)
		{
			m_isInWater = true;
			GameplayEventManager.Dispatch(GameplayEventId.EnteredWater, null);
		}
		else if (Camera.main.transform.position.y >= WaterLevel && m_isInWater)
		{
			m_isInWater = false;
			GameplayEventManager.Dispatch(GameplayEventId.ExitedWater, null);
		}
	}

	void OnWaterOff(object obj)
	{
		m_numWatersOn--;
	}

	void OnWaterOn(object obj)
	{
		m_numWatersOn++;
	}

	void OnSinkOff(object obj)
	{
		m_numDrainsOn--;
	}

	void OnSinkOn(object obj)
	{
		m_numDrainsOn++;
	}

	/// <summary>
	/// Sets the depth above the bottom, not an absolute height.
	/// </summary>
	public void LoadWaterLevel(float waterLevel)
	{
		m_currentWaterLevel = waterLevel;
	}
}
