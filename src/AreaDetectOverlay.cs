using UnityEngine;
using UnityEngine.UI;
using Tango;

/// <summary>
/// Overlay for attempting to localize against an existing area description for the remembered Illuminate Woorld mode.
/// </summary>
public class AreaDetectOverlay : SequenceOverlay, ITangoPose
{
    [Tooltip("Text component that shows debug status information about the current area description data")]
    public Text m_debugText;

    /// <summary>
    /// Connects to the area description file and waits for pose callbacks to determine when the device has been localized.
    /// </summary>
    public override void Show(bool optInstant = false, float optDelay = 0.0f)
    {
        // Startup tango service with requested UUID.
        TangoAccessor.Instance.TangoApplication.Register(this);
        // The lookup result is passed to the save manager even when it is null.
        AreaDescription areaDescription = AreaDescription.ForUUID(TangoWoorldSaveManager.Instance.SaveData.m_areaDescriptionUUID);
        TangoWoorldSaveManager.Instance.SetAreaDescription(areaDescription);

        if (areaDescription != null)
        {
            TangoAccessor.Instance.TangoApplication.Startup(areaDescription);
        }
        else
        {
            // The service is still started without an area description. The missing one is only
            // logged, and the flow goes on.
            TangoAccessor.Instance.TangoApplication.Startup(null);
            Debug.LogError("No area desecription loaded");
        }
        
        // Reset depth camera to minimum
        TangoAccessor.Instance.SetDepthCameraRate(TangoEnums.TangoDepthCameraRate.MINIMUM);

        // The status text stays hidden during the show transition and appears in OnShown.
        m_debugText.gameObject.SetActive(false);

        base.Show(optInstant, optDelay);
    }

    protected override void OnShown()
    {
        base.OnShown();
        m_debugText.text = "...Attempting to localize...\n...Please look around...";
        m_debugText.gameObject.SetActive(true);

        // Skip in editor mode.
        if (Application.isEditor)
        {
            // The editor does not wait for a localized pose and moves on as soon as the overlay is
            // shown.
            TransitionToNextOverlay();
        }
    }

    /// <summary>
    /// Called when overlay is hidden.
    /// </summary>
    public override void Hide(bool optInstant = false)
    {
        // Unregistering first stops pose callbacks from reaching this overlay once it is leaving.
        TangoAccessor.Instance.TangoApplication.Unregister(this);
        
        base.Hide(optInstant);
    }

    /// <summary>
    /// If successful at localization, we will move on to main game by loading tango world save data.
    /// </summary>
    public override void TransitionToNextOverlay()
    {
        // Load TangoWorld save data if it exists.
        TangoWoorldSaveManager.Instance.Load(false);

        // Auto shutoff is turned on when moving forward into the game and turned off again when
        // going back.
        TangoAccessor.Instance.m_autoShutoffEnabled = true;
        base.TransitionToNextOverlay();
    }

    /// <summary>
    /// The back path skips loading the save, unlike the forward path.
    /// </summary>
    public override void TransitionToPreviousOverlay()
    {
        TangoAccessor.Instance.m_autoShutoffEnabled = false;
        base.TransitionToPreviousOverlay();
    }
    #region Interface Methods
    /// <summary>
    /// Called on main thread whenever latest pose info is updated.  Used to transition to game overlay when localized.
    /// </summary>
    /// <param name="poseData">Data.</param>
    public void OnTangoPoseAvailable(TangoPoseData poseData)
    {
        // If we are localized and detecting the devices movement, move on to the next overlay State.
        if (poseData.framePair.baseFrame == TangoEnums.TangoCoordinateFrameType.TANGO_COORDINATE_FRAME_AREA_DESCRIPTION &&
            poseData.framePair.targetFrame == TangoEnums.TangoCoordinateFrameType.TANGO_COORDINATE_FRAME_START_OF_SERVICE &&
            poseData.status_code == TangoEnums.TangoPoseStatusType.TANGO_POSE_VALID)
        {
            // Only a valid pose of start of service relative to the area description counts. Every
            // other frame pair or status is ignored.
            m_debugText.text = "Localization successful!";
            TransitionToNextOverlay();
        }
    }
    #endregion // Interface Methods
}
