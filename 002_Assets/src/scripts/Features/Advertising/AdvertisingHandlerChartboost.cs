/*
 * Adapts Chartboost to IAdvertisingHandler for rewarded videos, interstitials and more-games, and
 * also implements IHeyZapMediatableAdvertisingHandler. Setup, once, subscribes the rewarded-video
 * events, builds a CBLocation for every advertising point from its enum name, writes the Android
 * app id and signature into CBSettings and adds a Chartboost component on a new child of the
 * AdvertisingManager object. Videos use CBLocation.Default, while interstitials and more-games use
 * the point's own location. A pending video callback is held in a field and released by the close,
 * dismiss or complete event, which also requests the next video.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ChartboostSDK;
using ZensaLor;

public class AdvertisingHandlerChartboost : IAdvertisingHandler, IHeyZapMediatableAdvertisingHandler
{
    public AdvertisingSystem AdvertisingSystem
    {
        get
        {
            return AdvertisingSystem.Chartboost;
        }
    }

    public bool ShouldLoadHandler
    {
        get
        {
            return true;
        }
    }

    public void Setup()
    {
        if (!_hasInitialized)
        {
            // Set first, so a second call only logs and adds no duplicate event handlers,
            // locations or Chartboost objects.
            _hasInitialized = true;

            Log.Debug(this, "Initializing Chartboost with AppId: {0}", _appId);
            PrepareEventListeners();
            // Must run before any location lookup, since GetCBLocationForAdvertisingPoint indexes
            // the dictionary it fills.
            PreCacheCBLocations();
            CBSettings cbSettings = CBSettings.Instance;
            cbSettings.SetAndroidAppId(_appId);
            cbSettings.SetAndroidAppSecret(_appSignature);
            // Parented under AdvertisingManager.instance, so it is destroyed along with that
            // object; named after the Chartboost type.
            GameObject go = new GameObject()
            {
                transform = { parent = AdvertisingManager.instance.transform },
                name = typeof(Chartboost).Name,
            };
            go.AddComponent<Chartboost>();
        }
        else
        {
            Log.Debug(this, "Already initialized");
        }
     
    }

    public void Teardown()
    {
    }

    /// <summary>
    /// Only the five rewarded-video events are hooked here, once, through the Setup guard.
    /// </summary>
    private void PrepareEventListeners()
    {
        Chartboost.didCompleteRewardedVideo += Chartboost_didCompleteRewardedVideo;
        Chartboost.didDismissRewardedVideo += Chartboost_didDismissRewardedVideo;
        Chartboost.didCloseRewardedVideo += Chartboost_didCloseRewardedVideo;
        Chartboost.didDisplayRewardedVideo += Chartboost_didDisplayRewardedVideo;
        Chartboost.didFailToLoadRewardedVideo += Chartboost_didFailToLoadRewardedVideo;
    }

    #region Interstitials        
        public bool SupportsInterstitals
        {
            get
            {
                return true;
            }
        }
    #endregion

    #region Reward Videos
        public bool SupportsVideos
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Turns on prefetching and requests one rewarded video for the default location, the only
        /// location the video methods use.
        /// </summary>
        public void SetupForVideos()
        {
            CBExternal.setShouldPrefetchVideoContent(true);
            CBExternal.cacheRewardedVideo(CBLocation.Default);
        }

        public bool IsVideoAvailable(AdvertisingPoint advertisingPoint)
        {
            // The advertising point is ignored; availability is that of the default location.
            return CBExternal.hasRewardedVideo(CBLocation.Default);
        }

        public void ShowVideo(AdvertisingPoint advertisingPoint, Action<ShowVideoResult, RewardItem> callback)
        {
            // A later ShowVideo before any event replaces the stored callback.
            _callbackVideo = callback;
            CBExternal.showRewardedVideo(CBLocation.Default);
        }

        /// <summary>
        /// A new video is requested only when a callback was pending, so if complete and close both
        /// arrive for one view, only the first one caches and reports.
        /// </summary>
        private void DoVideoCallbackAndCleanUp(ShowVideoResult showVideoResult)
        {
            if (_callbackVideo != null)
            {
                CBExternal.cacheRewardedVideo(CBLocation.Default);
            }

            Action<ShowVideoResult, RewardItem> callback = _callbackVideo;
            _callbackVideo = null;

            ActionUtils.TryCall(callback, showVideoResult, null);
        }

        private void Chartboost_didDisplayRewardedVideo(CBLocation cbLocation)
        {
            Log.Debug(this, "Chartboost_didDisplayRewardedVideo(cbLocation: {0})", cbLocation);
        }

        private void Chartboost_didCloseRewardedVideo(CBLocation cbLocation)
        {
            Log.Debug(this, "Chartboost_didCloseRewardedVideo(cbLocation: {0})", cbLocation);
            // Close and dismiss both report Cancelled; whichever of these or complete arrives
            // first decides the result.
            DoVideoCallbackAndCleanUp(ShowVideoResult.Cancelled);
        }

        private void Chartboost_didDismissRewardedVideo(CBLocation cbLocation)
        {
            Log.Debug(this, "Chartboost_didDismissRewardedVideo(cbLocation: {0})", cbLocation);
            DoVideoCallbackAndCleanUp(ShowVideoResult.Cancelled);
        }

        private void Chartboost_didCompleteRewardedVideo(CBLocation cbLocation, int reward)
        {
            Log.Debug(this, "Chartboost_didCompleteRewardedVideo(cbLocation: {0}, reward: {1})", cbLocation, reward);
            DoVideoCallbackAndCleanUp(ShowVideoResult.Success);
        }

        /// <summary>
        /// A load failure only logs; a pending callback stays until a close, dismiss or complete
        /// event.
        /// </summary>
        private void Chartboost_didFailToLoadRewardedVideo(CBLocation cbLocation, CBImpressionError error)
        {
            Log.Debug(this, "Chartboost_didFailToLoadRewardedVideo(cbLocation: {0}, error: {1})", cbLocation, error);
        }
    #endregion

    #region Interstitials
        public bool CanCacheInterstitials
        {
            get
            {
                return true;
            }
        }

        public bool HasCachedInterstitial(AdvertisingPoint advertisingPoint)
        {
            // Uses the location built in PreCacheCBLocations; before Setup the map is empty and
            // the lookup throws KeyNotFoundException.
            return CBExternal.hasInterstitial(GetCBLocationForAdvertisingPoint(advertisingPoint));
        }
    
        public void CacheInterstital(AdvertisingPoint advertisingPoint)
        {
            CBExternal.cacheInterstitial(GetCBLocationForAdvertisingPoint(advertisingPoint));
        }

        public bool ShowInterstitial(AdvertisingPoint advertisingPoint)
        {
            CBExternal.showInterstitial(GetCBLocationForAdvertisingPoint(advertisingPoint));
            // Returns true without checking whether an ad was shown.
            return true;
        }
    #endregion

    #region More Games
        public bool SupportsMoreGames
        {
            get
            {
                return true;
            }
        }

        public bool CanCacheMoreGames
        {
            get
            {
                return true;
            }
        }

        public bool HasCachedMoreGames()
        {
            // More-games always uses the location built for the more_games point.
            return CBExternal.hasMoreApps(GetCBLocationForAdvertisingPoint(AdvertisingPoint.more_games));
        }

        public bool ShowMoreGames()
        {
            CBExternal.showMoreApps(GetCBLocationForAdvertisingPoint(AdvertisingPoint.more_games));
            return true;
        }

        public void CacheMoreGames()
        {
            CBExternal.cacheMoreApps(GetCBLocationForAdvertisingPoint(AdvertisingPoint.more_games));
        }
    #endregion

    public void TurnOffAdvertising()
    {
    }

    #region Events
        private void ChartboostManager_didFailToCacheInterstitialEvent(string location)
        {
            Log.Debug(this, "ChartboostManager_didFailToLoadInterstitialEvent: {0}", location);
        }

        private void ChartboostManager_didCacheInterstitialEvent(string location)
        {
            Log.Debug(this, "ChartboostManager_didCacheInterstitialEvent: {0}", location);
        }

        private void ChartboostManager_didFinishInterstitialEvent(string location, string reason)
        {
            Log.Debug(this, "ChartboostManager_didFinishInterstitialEvent: location: {0}, reason: {1}", location, reason);
        }

        private void ChartboostManager_didFailToCacheMoreAppsEvent(string reason)
        {
            Log.Debug(this, "ChartboostManager_didFailToLoadMoreAppsEvent: {0}", reason);
        }

        private void ChartboostManager_didFinishMoreAppsEvent(string location, string reason)
        {
            Log.Debug(this, "ChartboostManager_didFinishMoreAppsEvent: lcoation: {0}, reason: {1}", location, reason);
        }

        private void ChartboostManager_didCacheMoreAppsEvent(string location)
        {
            Log.Debug(this, "ChartboostManager_didCacheMoreAppsEvent: {0}", location);
        }
    #endregion

    #region Location Helpers
    private void PreCacheCBLocations()
    {
        foreach (AdvertisingPoint advertisingPoint in (AdvertisingPoint[])Enum.GetValues(typeof(AdvertisingPoint)))
        {
            // Each location is built from the enum member's name; Add would throw on a repeat,
            // which the Setup guard prevents.
            _cbLocations.Add(advertisingPoint, CBLocation.locationFromName(advertisingPoint.ToString()));
        }
    }

    private CBLocation GetCBLocationForAdvertisingPoint(AdvertisingPoint advertisingPoint)
    {
        return _cbLocations[advertisingPoint];
    }

    /// <summary>
    /// Matches by comparing the two locations' ToString results ignoring case, and throws when none
    /// matches.
    /// </summary>
    private AdvertisingPoint GetAdvertisingPointForCBLocation(CBLocation cbLocation)
    {
        foreach (KeyValuePair<AdvertisingPoint, CBLocation> pair in _cbLocations)
        {
            if (string.Compare(pair.Value.ToString(), cbLocation.ToString(), System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                return pair.Key;
            }
        }

        throw new Exception(string.Format("No advertising point was mapped to CBLocation {0}", cbLocation));
    }
    #endregion

    private bool _hasInitialized;
    /// <summary>
    /// Filled once in Setup with one entry per AdvertisingPoint value.
    /// </summary>
    private Dictionary<AdvertisingPoint, CBLocation> _cbLocations = new Dictionary<AdvertisingPoint, CBLocation>();
    /// <summary>
    /// Holds at most one pending video callback between ShowVideo and the close, dismiss or
    /// complete event.
    /// </summary>
    private Action<ShowVideoResult, RewardItem> _callbackVideo;
    private bool _hasCachedMoreGames;

    private const string _appId = "YOUR_CHARTBOOST_APP_ID";
    private const string _appSignature = "YOUR_CHARTBOOST_APP_SIGNATURE";
}
