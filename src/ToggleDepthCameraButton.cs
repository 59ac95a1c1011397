using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button that toggles the depth camera on and off and displays its current state
/// </summary>
public class ToggleDepthCameraButton : BaseButton
{
	[Tooltip("Text component to show the current state of the depth camera")]
	public Text m_statusText;

	void Awake()
	{
		// Registered in Awake so the text also updates when the rate is changed elsewhere.
		GameplayEventManager.Register(GameplayEventId.TangoDepthSensorRateChanged, UpdateStatusText );
	}
	
	/// <summary>
	/// This is called when the MonoBehaviour will be destroyed.
	/// </summary>
	void OnDestroy()
	{
		GameplayEventManager.Unregister(GameplayEventId.TangoDepthSensorRateChanged, UpdateStatusText);
	}

	/// <summary>
	/// Enabling this script
	/// </summary>
	void OnEnable() 
	{
		UpdateStatusText();
	}

	/// <summary>
	/// Triggers the toggle depth camera button event.
	/// </summary>
	/// <param name="inputPos"></param>
	public override void OnTap( Vector3 inputPos )
	{
		base.OnTap(inputPos);

		// Toggling by hand turns off the automatic shutoff.
		TangoAccessor.Instance.m_autoShutoffEnabled = false;

		// Any rate other than DISABLED counts as on and is switched off. Turning the camera on
		// always uses MINIMUM.
		if (TangoAccessor.Instance.m_depthCameraRate == Tango.TangoEnums.TangoDepthCameraRate.DISABLED)
		{
			TangoAccessor.Instance.SetDepthCameraRate(Tango.TangoEnums.TangoDepthCameraRate.MINIMUM);
		}
		else
		{
			TangoAccessor.Instance.SetDepthCameraRate(Tango.TangoEnums.TangoDepthCameraRate.DISABLED);
		}
	
		UpdateStatusText ();
	}

	public void UpdateStatusText( object obj = null )
	{
		// Shows the name of the rate enum value, not a true/false state.
		m_statusText.text = string.Format("Enabled: {0}", TangoAccessor.Instance.m_depthCameraRate);
	}
}
