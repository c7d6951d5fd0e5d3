// Stand-in for the Chartboost Unity SDK (ChartboostSDK): caching and showing report through the SDK's static events, no network.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartboostSDK
{
    /// <summary>
    /// didFailToLoadRewardedVideo, which carries this error, is never raised by this stub. The SDK
    /// raises it when a video fails to load.
    /// </summary>
    public enum CBImpressionError
    {
        Internal,
        NoAdFound,
        NetworkFailure
    }

    public class CBLocation
    {
        static readonly Dictionary<string, CBLocation> s_locations = new Dictionary<string, CBLocation>();
        readonly string _name;

        CBLocation(string name) { _name = name; }

        public static readonly CBLocation Default = locationFromName("Default");

        public static CBLocation locationFromName(string name)
        {
            CBLocation location;
            if (!s_locations.TryGetValue(name, out location))
            {
                location = new CBLocation(name);
                s_locations[name] = location;
            }
            return location;
        }

        public override string ToString() { return _name; }
    }

    public class CBSettings
    {
        static CBSettings s_instance;
        public string androidAppId;
        public string androidAppSecret;

        public static CBSettings Instance
        {
            get
            {
                if (s_instance == null) s_instance = new CBSettings();
                return s_instance;
            }
        }

        public void SetAndroidAppId(string id) { androidAppId = id; }
        public void SetAndroidAppSecret(string secret) { androidAppSecret = secret; }
    }

    public class Chartboost : MonoBehaviour
    {
        public static event Action<CBLocation> didDisplayRewardedVideo;
        public static event Action<CBLocation, int> didCompleteRewardedVideo;
        public static event Action<CBLocation> didDismissRewardedVideo;
        public static event Action<CBLocation> didCloseRewardedVideo;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;

        internal static void RewardedVideoWatched(CBLocation location)
        {
            if (didDisplayRewardedVideo != null) didDisplayRewardedVideo(location);
            if (didCompleteRewardedVideo != null) didCompleteRewardedVideo(location, 1);
            if (didDismissRewardedVideo != null) didDismissRewardedVideo(location);
            if (didCloseRewardedVideo != null) didCloseRewardedVideo(location);
        }
    }

    public static class CBExternal
    {
        static readonly HashSet<string> s_interstitials = new HashSet<string>();
        static readonly HashSet<string> s_rewardedVideos = new HashSet<string>();
        static readonly HashSet<string> s_moreApps = new HashSet<string>();
        static bool s_prefetchVideo;

        public static void setShouldPrefetchVideoContent(bool shouldPrefetch) { s_prefetchVideo = shouldPrefetch; }

        /// <summary>
        /// Caching here only records the location name, with no network request, so hasInterstitial
        /// is true at once. The SDK fetches the ad from its servers.
        /// </summary>
        public static void cacheInterstitial(CBLocation location) { s_interstitials.Add(location.ToString()); }
        public static bool hasInterstitial(CBLocation location) { return s_interstitials.Contains(location.ToString()); }
        public static void showInterstitial(CBLocation location)
        {
            s_interstitials.Remove(location.ToString());
            Debug.Log("Chartboost: showInterstitial " + location);
        }

        public static void cacheRewardedVideo(CBLocation location) { s_rewardedVideos.Add(location.ToString()); }
        public static bool hasRewardedVideo(CBLocation location) { return s_rewardedVideos.Contains(location.ToString()); }
        /// <summary>
        /// Reports a finished view at once, with a fixed reward of 1, even when nothing was cached
        /// for the location. The SDK shows the ad and raises these events only as the user watches
        /// and closes it.
        /// </summary>
        public static void showRewardedVideo(CBLocation location)
        {
            s_rewardedVideos.Remove(location.ToString());
            Debug.Log("Chartboost: showRewardedVideo " + location);
            Chartboost.RewardedVideoWatched(location);
        }

        public static void cacheMoreApps(CBLocation location) { s_moreApps.Add(location.ToString()); }
        public static bool hasMoreApps(CBLocation location) { return s_moreApps.Contains(location.ToString()); }
        public static void showMoreApps(CBLocation location)
        {
            s_moreApps.Remove(location.ToString());
            Debug.Log("Chartboost: showMoreApps " + location);
        }
    }
}
