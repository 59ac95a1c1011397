// Stand-in for Tango.TangoCoordinateFramePair (Google Tango Unity SDK, a phone AR service not available here): the
// base and target frames of a pose. Exactly these two fields: src/BaseWorldObject.cs assigns them to an unassigned local.
namespace Tango
{
    public struct TangoCoordinateFramePair
    {
        public TangoEnums.TangoCoordinateFrameType baseFrame;
        public TangoEnums.TangoCoordinateFrameType targetFrame;
    }
}
