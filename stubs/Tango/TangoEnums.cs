// Stand-in for Tango.TangoEnums (Google Tango Unity SDK, a phone AR service not available here): the SDK's enums that
// the game names, with the SDK's values.
namespace Tango
{
    public static class TangoEnums
    {
        public enum TangoCoordinateFrameType
        {
            TANGO_COORDINATE_FRAME_GLOBAL_WGS84 = 0,
            TANGO_COORDINATE_FRAME_AREA_DESCRIPTION = 1,
            TANGO_COORDINATE_FRAME_START_OF_SERVICE = 2,
            TANGO_COORDINATE_FRAME_PREVIOUS_DEVICE_POSE = 3,
            TANGO_COORDINATE_FRAME_DEVICE = 4,
            TANGO_COORDINATE_FRAME_IMU = 5,
            TANGO_COORDINATE_FRAME_DISPLAY = 6,
            TANGO_COORDINATE_FRAME_CAMERA_COLOR = 7,
            TANGO_COORDINATE_FRAME_CAMERA_DEPTH = 8,
            TANGO_COORDINATE_FRAME_CAMERA_FISHEYE = 9,
            TANGO_COORDINATE_FRAME_UUID = 10,
            TANGO_COORDINATE_FRAME_INVALID = 11,
            TANGO_MAX_COORDINATE_FRAME_TYPE = 12,
        }

        public enum TangoDepthCameraRate
        {
            DISABLED,
            MINIMUM,
            MAXIMUM,
        }

        public enum TangoPoseStatusType
        {
            TANGO_POSE_INITIALIZING = 0,
            TANGO_POSE_VALID = 1,
            TANGO_POSE_INVALID = 2,
            TANGO_POSE_UNKNOWN = 3,
        }
    }
}
