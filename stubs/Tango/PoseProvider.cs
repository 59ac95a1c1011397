// Stand-in for Tango.PoseProvider (Google Tango Unity SDK, a phone AR service not available here): answers the device
// pose at a past time. The device pose is the host's (TangoApplication.HostSetPose), kept as a history of its changes
// sampled once a frame with Time.time; every frame is AREA_DESCRIPTION = START_OF_SERVICE (no drift), so any pair
// answers that pose. Time 0 (or less) means the latest pose, as the SDK.
using System.Collections.Generic;
using UnityEngine;

namespace Tango
{
    public static class PoseProvider
    {
        /// <summary>A pose and the first frame time it was seen.</summary>
        public struct HostPoseSample
        {
            public double time;
            public Vector3 position;
            public Quaternion rotation;
        }

        private const int kMaxHistory = 4096;
        public static List<HostPoseSample> s_history = new List<HostPoseSample>();

        public static void GetPoseAtTime(TangoPoseData poseData, double timeStamp, TangoCoordinateFramePair framePair)
        {
            Vector3 position = TangoApplication.s_hostPosition;
            Quaternion rotation = TangoApplication.s_hostRotation;
            double time = timeStamp;
            if (timeStamp > 0.0 && s_history.Count > 0)
            {
                // Latest sample at or before the time (1 ms slack: callers keep the time as a float).
                HostPoseSample found = s_history[0];
                for (int i = 0; i < s_history.Count; i++)
                {
                    if (s_history[i].time <= timeStamp + 0.001)
                    {
                        found = s_history[i];
                    }
                    else
                    {
                        break;
                    }
                }
                position = found.position;
                rotation = found.rotation;
            }
            else
            {
                time = Time.time;
            }
            poseData.HostSet(framePair, TangoEnums.TangoPoseStatusType.TANGO_POSE_VALID, time, position, rotation);
        }

        /// <summary>Notes the pose seen at a frame time (called once a frame by the Tango update hook).</summary>
        public static void HostRecordPose(double time, Vector3 position, Quaternion rotation)
        {
            int last = s_history.Count - 1;
            if (last >= 0 && s_history[last].position == position && s_history[last].rotation == rotation)
            {
                return;
            }
            if (last >= 0 && s_history[last].time >= time)
            {
                s_history.RemoveAt(last);
            }
            if (s_history.Count >= kMaxHistory)
            {
                s_history.RemoveAt(0);
            }
            HostPoseSample sample;
            sample.time = time;
            sample.position = position;
            sample.rotation = rotation;
            s_history.Add(sample);
        }

        public static void HostClearHistory()
        {
            s_history.Clear();
        }
    }
}
