// Stand-in for UnityEngine.Gizmos (Unity engine, not available here): editor debug drawing; keeps the color, draws nothing.
namespace UnityEngine
{
    public sealed class Gizmos
    {
        private static Color s_color = Color.white;

        public static Color color
        {
            get { return s_color; }
            set { s_color = value; }
        }

        public static void DrawRay(Vector3 from, Vector3 direction) { }

        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
