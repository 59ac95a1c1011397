// Stand-in for Tango.TangoARScreen (Google Tango Unity SDK, a phone AR service not available here): the component that
// drew the colour camera image behind the scene. Blank: the game only finds it.
using UnityEngine;

namespace Tango
{
    public class TangoARScreen : MonoBehaviour
    {
    }
}
