/*
 * Adapts AdColony to IAdvertisingHandler for rewarded videos only; the interstitial and more-games
 * members report no support and log an error if called. SetupForVideos, once, collects the zone
 * ids that the advertising configuration maps to the advertising points and configures AdColony
 * with them. ShowVideo keeps the caller's callback in a field until AdColony's result handler
 * runs, or reports failure right away when there is no zone or the show call returns false. Only
 * one pending callback is held at a time.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using ZensaLor;

public class AdvertisingHandlerAdColony : IAdvertisingHandler
{
    public AdvertisingSystem AdvertisingSystem
    {
        get
        {
            return AdvertisingSystem.AdColony;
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
    }

    public void Teardown()
    {
        // Clears the static result hook that SetupForVideos pointed at this instance.
        AdColony.OnV4VCResult = null;
    }

    #region Interstitials
        public bool SupportsInterstitals
        {
            get
            {
                return false;
            }
        }
    #endregion

    #region Videos
        public bool SupportsVideos
        {
            get
            {
                return true;
            }
        }
            
        public void SetupForVideos()
        {
            // Guarded so repeated calls neither configure AdColony again nor collect zone ids
            // twice.
            if (!_hasInitialized)
            {
                _hasInitialized = true;

                string zoneId = null;
                // Only points that have an AdColony key in the configuration contribute a zone id,
                // in enum order.
                foreach (AdvertisingPoint advertisingPoint in (AdvertisingPoint[])Enum.GetValues(typeof(AdvertisingPoint)))
                {
                    if (AdvertisingManager.TryGetAdvertisingPointKeyForAdvertisingPoint(AdvertisingSystem, advertisingPoint, out zoneId))
                    {
                        _zoneIds.AddUnique(zoneId);
                    }
                }

                Log.Debug(this, "Initializing AdColony using app id: {0} and zones: {1}", AdvertisingHandlerAdColony._appId, _zoneIds.ToStringEx());
                // The hook is set once, next to Configure; Teardown clears it.
                AdColony.OnV4VCResult = AdColony_OnV4VCResult;
                AdColony.Configure(SettingsManager.InstalledVersion, AdvertisingHandlerAdColony._appId, _zoneIds.ToArray());
            }
            else
            {
                Log.Debug(this, "Video already initialized");
            }
        }

        public bool IsVideoAvailable(AdvertisingPoint advertisingPoint)
        {
            // Uses the point's own zone, else the first collected zone, else an empty string,
            // which makes the result false.
            string zoneId = GetZoneIdForAdvertizingPointOrDefault(advertisingPoint);
            Log.Debug(this, "IsVideoAvailable(advertisingPoint: {0}, zoneId: {1})", advertisingPoint, zoneId);

            bool result = false;
            if (!string.IsNullOrEmpty(zoneId))
            {
                result = AdColony.IsV4VCAvailable(zoneId);
            }

            return result;
        }

        public void ShowVideo(AdvertisingPoint advertisingPoint, Action<ShowVideoResult, RewardItem> callback)
        {
            // Stored before showing so AdColony_OnV4VCResult can find it; a second ShowVideo
            // before a result replaces the earlier callback.
            _callbackShowVideo = callback;
            string zoneId = GetZoneIdForAdvertizingPointOrDefault(advertisingPoint);
            Log.Debug(this, "ShowVideo(advertisingPoint: {0}, zoneId: {1})", advertisingPoint, zoneId);

            // ShowV4VC runs only with a non-empty zone, and a false return counts as immediate
            // failure.
            if (string.IsNullOrEmpty(zoneId) || !AdColony.ShowV4VC(false, zoneId))
            {
                Log.Debug(this, "ShowVideo() - Immediate failure...");
                // The field is cleared before the failure is reported, so a later AdColony result
                // cannot invoke the same callback again; the captured parameter carries it
                // instead.
                _callbackShowVideo = null;
                ActionUtils.CallNextFrame(this, () => ActionUtils.TryCall(callback, ShowVideoResult.Failed, null));
            }
        }

        /// <summary>
        /// The fallback to the first zone depends on SetupForVideos having filled _zoneIds; before
        /// that the list is empty.
        /// </summary>
        private string GetZoneIdForAdvertizingPointOrDefault(AdvertisingPoint advertisingPoint)
        {
            string zoneId = null;
            if (AdvertisingManager.TryGetAdvertisingPointKeyForAdvertisingPoint(AdvertisingSystem, advertisingPoint, out zoneId))
            {
                return zoneId;
            }
            else if (_zoneIds.Count > 0)
            {
                return _zoneIds[0];
            }
            else
            {
                return string.Empty;
            }
        }

        private void AdColony_OnV4VCResult(bool success, string name, int amount)
	    {
            Log.Debug(this, "AdColony_OnV4VCResult(success: {0}, name: {1}, amount: {2})", success, name, amount);
            // Taking and clearing the field before invoking makes each stored callback run at most
            // once; success maps to Success and anything else to Cancelled, with a null reward
            // item either way.
            Action<ShowVideoResult, RewardItem> callback = _callbackShowVideo;
            _callbackShowVideo = null;

            ActionUtils.TryCall(callback, success ? ShowVideoResult.Success : ShowVideoResult.Cancelled, null);
	    }
    #endregion

    #region Interstitials
        public bool CanCacheInterstitials
        {
            get
            {
                return false;
            }
        }

        public bool HasCachedInterstitial(AdvertisingPoint advertisingPoint)
        {
            Log.Error(this, "Invalid call");
            return false;
        }

        public void CacheInterstital(AdvertisingPoint advertisingPointToCache)
        {
            Log.Error(this, "Invalid call");
        }

        public bool ShowInterstitial(AdvertisingPoint advertisingPointToCache)
        {
            Log.Error(this, "Invalid call");
            return false;
        }
    #endregion

    #region More Games
        public bool SupportsMoreGames
        {
            get
            {
                return false;
            }
        }

        public bool CanCacheMoreGames
        {
            get
            {
                return false;
            }
        }

        public bool HasCachedMoreGames()
        {
            Log.Error(this, "Invalid call");
            return false;
        }

        public void CacheMoreGames()
        {
            Log.Error(this, "Invalid call");
        }

        public bool ShowMoreGames()
        {
            Log.Error(this, "Invalid call");
            return false;
        }
    #endregion

    public void TurnOffAdvertising()
    {
    }

    private bool _hasInitialized;
    /// <summary>
    /// Filled once by SetupForVideos in enum order; its first entry is the fallback zone for points
    /// without their own.
    /// </summary>
    private List<string> _zoneIds = new List<string>();
    private Action<ShowVideoResult, RewardItem> _callbackShowVideo;

    private const string _appId = "YOUR_ADCOLONY_APP_ID";
}
