// Stand-in for UnityEngine.Screen (a 1280x720 landscape device) and UnityEngine.SystemInfo.
using System;

namespace UnityEngine
{
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

    public static class Screen
    {
        internal static int s_width = 1280, s_height = 720;
        public static int width { get { return s_width; } }
        public static int height { get { return s_height; } }
        /// <summary>
        /// This stub always reports 320, whereas Unity reports the device's own value.
        /// </summary>
        public static float dpi { get { return 320f; } }
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
        public static void SetResolution(int width, int height, bool fullscreen) { s_width = width; s_height = height; }
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) { SetResolution(width, height, fullscreen); }
        internal static void Reset() { s_width = 1280; s_height = 720; orientation = ScreenOrientation.LandscapeLeft; }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in Android Device"; } }
        public static string deviceUniqueIdentifier { get { return "standin-0123456789abcdef"; } }
        public static string operatingSystem { get { return "Android OS 4.4.2 / API-19"; } }
    }
}
