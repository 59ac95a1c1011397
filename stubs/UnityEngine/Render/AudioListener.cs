// Stand-in for UnityEngine.AudioListener (Unity engine, not available here): hears nothing; the global volume and pause.
namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
        private static float s_volume = 1f;
        private static bool s_pause;

        public static float volume
        {
            get { return s_volume; }
            set { s_volume = value; }
        }

        /// <summary>While true, AudioSources (except those that ignore listener pause) do not advance.</summary>
        public static bool pause
        {
            get { return s_pause; }
            set { s_pause = value; }
        }

        internal static void HostReset()
        {
            s_volume = 1f;
            s_pause = false;
        }
    }
}
