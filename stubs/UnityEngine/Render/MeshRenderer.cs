// Stand-in for UnityEngine.MeshRenderer (Unity engine, not available here): a Renderer that draws nothing.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
