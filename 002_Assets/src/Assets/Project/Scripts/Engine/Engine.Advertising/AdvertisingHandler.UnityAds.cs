/*
 * Wraps the Unity Ads API as a video-only IAdvertisingHandler; interstitial and More Games calls
 * log an error and return false. Setup does nothing, so the SDK starts only in SetupForVideos. The
 * HeyZap handler can also call SetupForVideos because this class implements
 * IHeyZapMediatableAdvertisingHandler. Availability checks and showing both turn the advertising
 * point into a placement name through AdvertisingManager. The Unity Ads result is passed back as a
 * ShowVideoResult.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using ZensaLor;

public class AdvertisingHandlerUnityAds : IAdvertisingHandler, IHeyZapMediatableAdvertisingHandler
{
	private bool _hasInitialized;

	public AdvertisingSystem AdvertisingSystem { get { return AdvertisingSystem.UnityAds; } }
	public bool ShouldLoadHandler { get { return true; } }

	public void Setup ()
	{
	}

	public void Teardown ()
	{
	}

	#region Interstitial Ads

	public bool SupportsInterstitals { get { return false; } }

	#endregion

	#region Video Ads

	public bool SupportsVideos { get { return true; } }

	public void SetupForVideos ()
	{
		if (!this._hasInitialized) {
			this._hasInitialized = true;

			Log.Debug (this, "Initializing UnityAds using game id: {0}", "YOUR_UNITYADS_GAME_ID");
			Advertisement.allowPrecache = true;
			// The second argument is Unity Ads' test mode, so development builds run in test mode.
			Advertisement.Initialize ("YOUR_UNITYADS_GAME_ID", Debug.isDebugBuild);
		} else {
			Log.Debug (this, "Video already initialized");
		}
	}

	public bool CanCacheVideoAd { get { return true; } }

	public bool IsVideoAvailable (AdvertisingPoint advertisingPoint)
	{
		string placementName;
		// A point with no configured key leaves placementName null, and null is then passed to
		// Unity Ads.
		if (!AdvertisingManager.TryGetAdvertisingPointKeyForAdvertisingPoint (this.AdvertisingSystem, advertisingPoint, out placementName)) {
			placementName = null;
		}

		return Advertisement.isReady (placementName);
	}

	public void ShowVideo (AdvertisingPoint advertisingPoint, Action<ShowVideoResult, RewardItem> callback)
	{
		string placementName = null;
		if (!AdvertisingManager.TryGetAdvertisingPointKeyForAdvertisingPoint (this.AdvertisingSystem, advertisingPoint, out placementName)) {
			placementName = null;
		}

		// pause = true asks Unity Ads to pause the game while the video plays.
		Advertisement.Show(placementName, new ShowOptions {
			pause = true,
			resultCallback = (ShowResult result) => {
				// Runs when Unity Ads reports the outcome; the caller's callback gets the mapped
				// result and no reward item.
				var callbackVideoResult = ShowResultToShowVideoResult(result);
				Log.Debug (this, "ShowVideo-Result: {0}", callbackVideoResult);
				callback.TryCall (callbackVideoResult, null);
			}
		});
	}

	private ShowVideoResult ShowResultToShowVideoResult (ShowResult showResult)
	{
		// Finished maps to Success and Skipped to Cancelled; Failed and any other value map to
		// Failed.
		switch (showResult) {
		case ShowResult.Finished:
			return ShowVideoResult.Success;
		case ShowResult.Skipped:
			return ShowVideoResult.Cancelled;
		case ShowResult.Failed:
		default:
			return ShowVideoResult.Failed;
		}
	}

	#endregion

	#region Interstitial

	public bool CanCacheInterstitials { get { return false; } }

	public bool HasCachedInterstitial (AdvertisingPoint advertisingPoint)
	{
		Log.Error (this, "Invalid call");
		return false;
	}

	public void CacheInterstital (AdvertisingPoint advertisingPointToCache)
	{
		Log.Error (this, "Invalid call");
	}

	public bool ShowInterstitial (AdvertisingPoint advertisingPointToCache)
	{
		Log.Error (this, "Invalid call");
		return false;
	}

	#endregion

	#region More Games Impl

	public bool SupportsMoreGames { get { return false; } }
	public bool CanCacheMoreGames { get { return false; } }
	public bool HasCachedMoreGames ()
	{
		Log.Error (this, "Invalid call");
		return false;
	}

	public void CacheMoreGames ()
	{
		Log.Error (this, "Invalid call");
	}

	public bool ShowMoreGames ()
	{
		Log.Error (this, "Invalid call");
		return false;
	}

	#endregion

	public void TurnOffAdvertising ()
	{
	}
}
