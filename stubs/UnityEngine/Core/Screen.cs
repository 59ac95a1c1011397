// Stand-in for UnityEngine.Screen, ScreenOrientation and SleepTimeout (Unity engine, not available here): a 1920x1080
// landscape screen by default; the host turns the device with HostSetOrientation (width and height swap).
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        Landscape = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public sealed class Screen
    {
        private static int s_long = 1920;
        private static int s_short = 1080;
        private static ScreenOrientation s_orientation = ScreenOrientation.LandscapeLeft;
        private static ScreenOrientation s_deviceOrientation = ScreenOrientation.LandscapeLeft;
        private static bool s_autoRotate = true;

        public static int width { get { return IsPortrait(s_orientation) ? s_short : s_long; } }
        public static int height { get { return IsPortrait(s_orientation) ? s_long : s_short; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        /// <summary>The shown orientation. Setting a fixed one locks it; AutoRotation follows the device again.</summary>
        public static ScreenOrientation orientation
        {
            get { return s_orientation; }
            set
            {
                if (value == ScreenOrientation.AutoRotation || value == ScreenOrientation.Unknown)
                {
                    s_autoRotate = true;
                    s_orientation = s_deviceOrientation;
                }
                else
                {
                    s_autoRotate = false;
                    s_orientation = value;
                }
            }
        }

        /// <summary>The host owns the screen size, so this does nothing.</summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) { }

        /// <summary>Host: the device is turned; the screen follows unless the game locked the orientation.</summary>
        public static void HostSetOrientation(ScreenOrientation o)
        {
            s_deviceOrientation = o;
            if (s_autoRotate) s_orientation = o;
        }

        /// <summary>Host: the screen size in pixels, given as landscape (width, height); portrait swaps them.</summary>
        public static void HostSetSize(int landscapeWidth, int landscapeHeight)
        {
            s_long = landscapeWidth;
            s_short = landscapeHeight;
        }

        internal static void ResetState()
        {
            s_long = 1920; s_short = 1080;
            s_orientation = s_deviceOrientation = ScreenOrientation.LandscapeLeft;
            s_autoRotate = true;
            sleepTimeout = SleepTimeout.SystemSetting;
        }

        private static bool IsPortrait(ScreenOrientation o)
        {
            return o == ScreenOrientation.Portrait || o == ScreenOrientation.PortraitUpsideDown;
        }
    }
}
