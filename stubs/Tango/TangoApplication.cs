// Stand-in for Tango.TangoApplication (Google Tango Unity SDK, a phone AR service not available here; the device is not
// rebuilt). The service connects at this component's Start (or at Startup): each registered ITangoLifecycle then gets
// OnTangoPermissions(true) and OnTangoServiceConnected(); one registered after that gets them in the frame's Tango update.
// Each frame (EngineLoop update hook, see TangoHooks) registered ITangoPose objects get the device pose, which the host
// sets (START_OF_SERVICE -> DEVICE), and once Startup has been given an area description and the localize delay has
// passed, also AREA_DESCRIPTION -> START_OF_SERVICE, valid (localized). Depth rate and 3D reconstruction are kept;
// TangoDynamicMesh grows while reconstruction is on.
using System.Collections.Generic;
using UnityEngine;

namespace Tango
{
    public class TangoApplication : MonoBehaviour
    {
        /// <summary>Default device pose: standing eye height at the room's centre, looking along +z.</summary>
        public static readonly Vector3 kDefaultHostPosition = new Vector3(0f, 1.5f, 0f);
        public const float kDefaultLocalizeDelay = 1f;

        public static Vector3 s_hostPosition = kDefaultHostPosition;
        public static Quaternion s_hostRotation = Quaternion.identity;
        public static float s_hostLocalizeDelay = kDefaultLocalizeDelay;

        public List<ITangoLifecycle> m_lifecycleListeners = new List<ITangoLifecycle>();
        /// <summary>Lifecycle listeners registered after connecting, told at the next Tango update.</summary>
        public List<ITangoLifecycle> m_pendingConnectListeners = new List<ITangoLifecycle>();
        public List<ITangoPose> m_poseListeners = new List<ITangoPose>();
        public bool m_isServiceConnected;
        public TangoEnums.TangoDepthCameraRate m_depthCameraRate = TangoEnums.TangoDepthCameraRate.DISABLED;
        public bool m_3DReconstructionEnabled;
        public AreaDescription m_areaDescription;
        /// <summary>Seconds since Startup with an area description; localized once it reaches s_hostLocalizeDelay.</summary>
        public float m_localizeTimer;

        public bool IsServiceConnected
        {
            get { return m_isServiceConnected; }
        }

        /// <summary>True once the device has localized against the area description given to Startup.</summary>
        public bool IsLocalized
        {
            get { return m_isServiceConnected && m_areaDescription != null && m_localizeTimer >= s_hostLocalizeDelay; }
        }

        private void Start()
        {
            Connect();
        }

        public void Register(object tangoObject)
        {
            ITangoLifecycle lifecycle = tangoObject as ITangoLifecycle;
            if (lifecycle != null && !m_lifecycleListeners.Contains(lifecycle))
            {
                m_lifecycleListeners.Add(lifecycle);
                if (m_isServiceConnected)
                {
                    m_pendingConnectListeners.Add(lifecycle);
                }
            }
            ITangoPose pose = tangoObject as ITangoPose;
            if (pose != null && !m_poseListeners.Contains(pose))
            {
                m_poseListeners.Add(pose);
            }
        }

        public void Unregister(object tangoObject)
        {
            ITangoLifecycle lifecycle = tangoObject as ITangoLifecycle;
            if (lifecycle != null)
            {
                m_lifecycleListeners.Remove(lifecycle);
                m_pendingConnectListeners.Remove(lifecycle);
            }
            ITangoPose pose = tangoObject as ITangoPose;
            if (pose != null)
            {
                m_poseListeners.Remove(pose);
            }
        }

        public void SetDepthCameraRate(TangoEnums.TangoDepthCameraRate rate)
        {
            m_depthCameraRate = rate;
        }

        public void Set3DReconstructionEnabled(bool enabled)
        {
            m_3DReconstructionEnabled = enabled;
        }

        /// <summary>Connects (if not yet) and, with an area description, starts localizing against it.</summary>
        public void Startup(AreaDescription areaDescription)
        {
            m_areaDescription = areaDescription;
            m_localizeTimer = 0f;
            Connect();
        }

        private void Connect()
        {
            if (m_isServiceConnected)
            {
                return;
            }
            m_isServiceConnected = true;
            m_pendingConnectListeners.Clear();
            List<ITangoLifecycle> listeners = new List<ITangoLifecycle>(m_lifecycleListeners);
            for (int i = 0; i < listeners.Count; i++)
            {
                listeners[i].OnTangoPermissions(true);
                listeners[i].OnTangoServiceConnected();
            }
        }

        /// <summary>One frame of the service (called by the Tango update hook).</summary>
        public void HostUpdate(float deltaTime)
        {
            if (!m_isServiceConnected)
            {
                return;
            }

            if (m_pendingConnectListeners.Count > 0)
            {
                List<ITangoLifecycle> pending = new List<ITangoLifecycle>(m_pendingConnectListeners);
                m_pendingConnectListeners.Clear();
                for (int i = 0; i < pending.Count; i++)
                {
                    if (m_lifecycleListeners.Contains(pending[i]))
                    {
                        pending[i].OnTangoPermissions(true);
                        pending[i].OnTangoServiceConnected();
                    }
                }
            }

            if (m_areaDescription != null)
            {
                m_localizeTimer += deltaTime;
            }

            if (m_poseListeners.Count == 0)
            {
                return;
            }
            List<ITangoPose> listeners = new List<ITangoPose>(m_poseListeners);

            TangoCoordinateFramePair devicePair;
            devicePair.baseFrame = TangoEnums.TangoCoordinateFrameType.TANGO_COORDINATE_FRAME_START_OF_SERVICE;
            devicePair.targetFrame = TangoEnums.TangoCoordinateFrameType.TANGO_COORDINATE_FRAME_DEVICE;
            TangoPoseData devicePose = new TangoPoseData();
            devicePose.HostSet(devicePair, TangoEnums.TangoPoseStatusType.TANGO_POSE_VALID, Time.time, s_hostPosition, s_hostRotation);
            for (int i = 0; i < listeners.Count; i++)
            {
                listeners[i].OnTangoPoseAvailable(devicePose);
            }

            if (IsLocalized)
            {
                TangoCoordinateFramePair areaPair;
                areaPair.baseFrame = TangoEnums.TangoCoordinateFrameType.TANGO_COORDINATE_FRAME_AREA_DESCRIPTION;
                areaPair.targetFrame = TangoEnums.TangoCoordinateFrameType.TANGO_COORDINATE_FRAME_START_OF_SERVICE;
                TangoPoseData areaPose = new TangoPoseData();
                areaPose.HostSet(areaPair, TangoEnums.TangoPoseStatusType.TANGO_POSE_VALID, Time.time, Vector3.zero, Quaternion.identity);
                for (int i = 0; i < listeners.Count; i++)
                {
                    if (m_poseListeners.Contains(listeners[i]))
                    {
                        listeners[i].OnTangoPoseAvailable(areaPose);
                    }
                }
            }
        }

        /// <summary>Host: the phone's pose in the world (Unity axes). Applied at once to the TangoARPoseControllers.</summary>
        public static void HostSetPose(Vector3 position, Quaternion rotation)
        {
            s_hostPosition = position;
            s_hostRotation = rotation;
            TangoARPoseController[] controllers = Object.FindObjectsOfType<TangoARPoseController>();
            for (int i = 0; i < controllers.Length; i++)
            {
                if (controllers[i].enabled)
                {
                    controllers[i].ApplyHostPose();
                }
            }
        }

        /// <summary>Host: seconds after Startup(area description) until the device reports itself localized.</summary>
        public static void HostSetLocalizeDelay(float seconds)
        {
            s_hostLocalizeDelay = seconds;
        }

        /// <summary>Back to the default pose and localize delay (EngineLoop reset).</summary>
        public static void HostReset()
        {
            s_hostPosition = kDefaultHostPosition;
            s_hostRotation = Quaternion.identity;
            s_hostLocalizeDelay = kDefaultLocalizeDelay;
        }
    }
}
