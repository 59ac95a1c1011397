// Stand-in for UnityEngine.RenderSettings (Unity engine, not available here): the scene's fog settings, kept, not drawn.
namespace UnityEngine
{
    public sealed class RenderSettings : Object
    {
        private static bool s_fog;
        private static float s_fogStartDistance;
        private static float s_fogEndDistance = 300f;

        public static bool fog
        {
            get { return s_fog; }
            set { s_fog = value; }
        }

        public static float fogStartDistance
        {
            get { return s_fogStartDistance; }
            set { s_fogStartDistance = value; }
        }

        public static float fogEndDistance
        {
            get { return s_fogEndDistance; }
            set { s_fogEndDistance = value; }
        }

        /// <summary>
        /// HostReset has no Unity counterpart: it puts the fog back to these field defaults.
        /// </summary>
        internal static void HostReset()
        {
            s_fog = false;
            s_fogStartDistance = 0f;
            s_fogEndDistance = 300f;
        }
    }
}
