// Stand-in for Tango.ITangoPose (Google Tango Unity SDK, a phone AR service not available here): receives the device
// poses that TangoApplication sends each frame to the objects registered with it.
namespace Tango
{
    public interface ITangoPose
    {
        void OnTangoPoseAvailable(TangoPoseData poseData);
    }
}
