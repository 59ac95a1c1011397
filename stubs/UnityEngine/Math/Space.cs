// Stand-in for UnityEngine.Space (Unity engine, not available here): coordinate space for Transform.Rotate/Translate.
namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }
}
