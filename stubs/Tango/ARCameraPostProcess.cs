// Stand-in for Tango.ARCameraPostProcess (Google Tango Unity SDK, a phone AR service not available here): the camera
// image post-process (lens distortion). Blank: the game only finds it.
using UnityEngine;

namespace Tango
{
    public class ARCameraPostProcess : MonoBehaviour
    {
    }
}
