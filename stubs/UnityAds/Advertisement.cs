// Stand-in for Unity Ads (UnityEngine.Advertisements): ready once initialised; Show reports the ad watched to the end.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public bool pause;
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool allowPrecache;
        static bool s_initialized;

        public static void Initialize(string appId, bool testMode)
        {
            s_initialized = true;
        }

        public static bool isReady(string zoneId) { return s_initialized; }

        /// <summary>
        /// This calls back at once with Finished; real Unity Ads calls back after the ad closes.
        /// </summary>
        public static void Show(string zoneId, ShowOptions options)
        {
            Debug.Log("UnityAds: Show " + (zoneId ?? "default"));
            ShowResult result = s_initialized ? ShowResult.Finished : ShowResult.Failed;
            if (options != null && options.resultCallback != null) options.resultCallback(result);
        }
    }
}
