// Stand-in for UnityEngine.CollisionDetectionMode (Unity engine, not available here): stored on Rigidbody as data only
// (the stand-in's step is always swept).
namespace UnityEngine
{
    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2
    }
}
