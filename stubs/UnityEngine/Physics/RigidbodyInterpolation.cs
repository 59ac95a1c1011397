// Stand-in for UnityEngine.RigidbodyInterpolation (Unity engine, not available here): stored on Rigidbody as data only.
namespace UnityEngine
{
    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }
}
