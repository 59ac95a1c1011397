// Stand-in for Tango.TangoPoseData (Google Tango Unity SDK, a phone AR service not available here): one pose of the
// target frame in the base frame. Here poses are already in Unity's world axes (the host's pose), so ToMatrix4x4 is the
// plain TRS of translation and orientation (x, y, z, w).
using UnityEngine;

namespace Tango
{
    public class TangoPoseData
    {
        public TangoEnums.TangoPoseStatusType status_code = TangoEnums.TangoPoseStatusType.TANGO_POSE_INVALID;
        public TangoCoordinateFramePair framePair;
        public double timestamp;
        public double[] translation = new double[] { 0.0, 0.0, 0.0 };
        public double[] orientation = new double[] { 0.0, 0.0, 0.0, 1.0 };

        public TangoPoseData()
        {
        }

        public Matrix4x4 ToMatrix4x4()
        {
            Vector3 position = new Vector3((float)translation[0], (float)translation[1], (float)translation[2]);
            Quaternion rotation = new Quaternion((float)orientation[0], (float)orientation[1], (float)orientation[2], (float)orientation[3]);
            return Matrix4x4.TRS(position, rotation, Vector3.one);
        }

        /// <summary>Fills the pose from a Unity position and rotation.</summary>
        public void HostSet(TangoCoordinateFramePair pair, TangoEnums.TangoPoseStatusType status, double time, Vector3 position, Quaternion rotation)
        {
            framePair = pair;
            status_code = status;
            timestamp = time;
            translation = new double[] { position.x, position.y, position.z };
            orientation = new double[] { rotation.x, rotation.y, rotation.z, rotation.w };
        }
    }
}
