// Stand-in for UnityEngine.TextureFormat (Unity engine, not available here): the pixel formats, Unity's values.
namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7
    }
}
