using UnityEngine;
using Tango;

/// <summary>
/// Manages global accessing of tango components
/// </summary>
public class TangoAccessor : MonoBehaviour
{
    private static TangoAccessor s_instance;

    /// <summary>
    /// Access the TangoAccessor instance from anywhere
    /// </summary>
    public static TangoAccessor Instance
    {
        get { return s_instance; }
    }

    private TangoApplication m_tangoApplication;

    /// <summary>
    /// Access the TangoAccessor's TangoApplication instance from anywhere
    /// </summary>
    public TangoApplication TangoApplication
    {
        get { return m_tangoApplication; }
    }

    private TangoDynamicMeshWrapper m_tangoDynamicMesh;

    /// <summary>
    /// Access the TangoAccessor's TangoDynamicMesh instance from anywhere
    /// </summary>
    public TangoDynamicMeshWrapper TangoDynamicMesh
    {
        get { return m_tangoDynamicMesh; }
    }

    private TangoARScreen m_tangoARScreen;

    /// <summary>
    /// Access the TangoAccessor's TangoARScreen instance from anywhere
    /// </summary>
    public TangoARScreen TangoARScreen
    {
        get { return m_tangoARScreen; }
    }

    private ARCameraPostProcess m_tangoARCameraPostProcess;

    /// <summary>
    /// Access the TangoAccessor's ARCameraPostProcess instance from anywhere
    /// </summary>
    public ARCameraPostProcess TangoARCameraPostProcess
    {
        get { return m_tangoARCameraPostProcess; }
    }

    private TangoARPoseController m_tangoARPoseController;

    public TangoARPoseController TangoARPoseController
    {
        get { return m_tangoARPoseController; }
    }

    /// <summary>
    /// The current depth camera rate
    /// </summary>
    [Tooltip("The current depth camera rate")]
    public TangoEnums.TangoDepthCameraRate m_depthCameraRate = TangoEnums.TangoDepthCameraRate.DISABLED;

    /// <summary>
    /// Whether or not to auto shut off the depth sensor and dynamic mesh generation to improve performance during gameplay
    /// </summary>
    [Tooltip("Whether or not to auto shut off the depth sensor and dynamic mesh generation to improve performance during gameplay")]
    public bool m_autoShutoffEnabled = false;

    /// <summary>
    /// Represents the max number of chunks required to move on from initial scan phases of the game
    /// </summary>
    [Tooltip("Represents the max number of chunks required to move on from initial scan phases of the game")]
    public int m_dynamicMeshShutoffChunkThreshold = 256;

    /// <summary>
    /// Number of seconds to wait before while the shutoff condition is met before actually turn off depth sensor and dynamic mesh generation
    /// </summary>
    [Tooltip("Number of seconds to wait before while the shutoff condition is met before actually turn off depth sensor and dynamic mesh generation")]
    public float m_autioShutoffTime = 1;
    private float m_autoShutoffTimer = 0;

    /// <summary>
    /// Setup the static singleton of the TangoAccessor
    /// </summary>
    private void Awake()
    {
        // The most recent Awake wins, and Instance stays null until some accessor has run Awake.
        s_instance = this;
        // The lookups run once. Components created later are never found, and any of these may be
        // null.
        m_tangoApplication = FindObjectOfType<TangoApplication>();
        m_tangoDynamicMesh = FindObjectOfType<TangoDynamicMeshWrapper>();
        m_tangoARScreen = FindObjectOfType<TangoARScreen>();
        m_tangoARCameraPostProcess = FindObjectOfType<ARCameraPostProcess>();
        m_tangoARPoseController = FindObjectOfType<TangoARPoseController>();
    }

    private void Update()
    {
        // Nothing happens until the service connects, and a TangoApplication must exist in the
        // scene.
        if (!m_autoShutoffEnabled || !m_tangoApplication.IsServiceConnected)
            return;

        // The timer runs only while terrain is hit and the sensor is on. It is not cleared when
        // hits stop with the sensor still on, so separate stretches add up toward
        // m_autioShutoffTime.
        if (Game.Instance.HitTerrain)
        {
            // When we hit terrain, tick forward a timer and shutoff the tango stuffs
            // needed for terrain generation
            if (m_depthCameraRate != TangoEnums.TangoDepthCameraRate.DISABLED)
            {
                m_autoShutoffTimer += Time.deltaTime;
                if (m_autoShutoffTimer >= m_autioShutoffTime)
                {
                    m_autoShutoffTimer = 0;                    
                    SetDepthCameraRate(TangoEnums.TangoDepthCameraRate.DISABLED);
                }
            }
        }
        else
        {
            // Otherwise, we are turning back on scanning
            // need to turn back on the sensor.
            if (m_depthCameraRate == TangoEnums.TangoDepthCameraRate.DISABLED)
            {
                m_autoShutoffTimer = 0;
                // Scanning resumes at MINIMUM, not at the rate used before the shutoff.
                SetDepthCameraRate(TangoEnums.TangoDepthCameraRate.MINIMUM);
            }
        }
    }

    public void SetDepthCameraRate(TangoEnums.TangoDepthCameraRate rate)
    {
        // While disconnected, the call is dropped and m_depthCameraRate keeps its old value.
        if (!m_tangoApplication.IsServiceConnected)
            return;

        m_depthCameraRate = rate;
        m_tangoApplication.SetDepthCameraRate(m_depthCameraRate);

        // DISABLED also turns off 3D reconstruction, and any other rate turns it back on.
        bool shouldEnable = m_depthCameraRate != TangoEnums.TangoDepthCameraRate.DISABLED;
        m_tangoApplication.Set3DReconstructionEnabled(shouldEnable);
        GameplayEventManager.Dispatch(GameplayEventId.TangoDepthSensorRateChanged, this);
    }
}
