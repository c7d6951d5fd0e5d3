/*
 * Adapts the HeyZap SDK to IAdvertisingHandler. Interstitials are tagged by advertising point,
 * rewarded videos use the single "default" tag, and More Games is not supported. Setup and
 * SetupForVideos both go through Initialize, which starts the SDK once, so either may run first.
 * SetupForVideos can also set up other loaded video handlers for mediation, then registers a
 * display listener and fetches the first video. ShowVideo stores the caller's callback; the
 * listener consumes it once a terminal state arrives and fetches the next video at the same time.
 */
using System;
using System.Linq;
using UnityEngine;
using ZensaLor;

public class AdvertisingHandlerHeyZap : IAdvertisingHandler
{
	/// <summary>
	/// Guards Initialize so HeyzapAds.start runs at most once, whichever setup path calls it first.
	/// </summary>
	private bool _hasInitialized;
	/// <summary>
	/// Guards the video part of SetupForVideos so the listener registration, first fetch and
	/// mediation run only once.
	/// </summary>
	private bool _hasInitializedVideo;
	/// <summary>
	/// Callback of the pending ShowVideo; while it is null the display listener ignores every
	/// event.
	/// </summary>
	private Action<ShowVideoResult, RewardItem> _callbackShowVideo;

	public AdvertisingSystem AdvertisingSystem { get { return AdvertisingSystem.HeyZap; } }
	public bool ShouldLoadHandler { get { return true; } }

	public void Setup ()
	{
		if (this.SupportsInterstitals) {
			this.Initialize ();
		}
	}

	public void Teardown ()
	{
	}

	private void Initialize ()
	{
		if (!this._hasInitialized) {
			this._hasInitialized = true;
			Log.Debug (this, "Initializing HeyZap with publisher id: {0}", "YOUR_HEYZAP_PUBLISHER_ID");
			HeyzapAds.start ("YOUR_HEYZAP_PUBLISHER_ID", HeyzapAds.FLAG_NO_OPTIONS);
		}
	}

	#region Interstitial Ads

	public bool SupportsInterstitals { get { return true; } }

	#endregion

	#region Video Ads

	public bool SupportsVideos { get { return true; } }

	public void SetupForVideos ()
	{
		this.Initialize ();

		if (!this._hasInitializedVideo) {
			this._hasInitializedVideo = true;
			// Mediation is opt-in: only a stored value of exactly 1 enables it, and the default 0
			// leaves it off.
			var initializeMediatedVideoAdvertisingSystems = SettingsManager.GetInt ("HEYZAP_INITIALIZE_MEDIATED_VIDEO_ADVERTISING_SYSTEMS", 0) == 1;
			if (initializeMediatedVideoAdvertisingSystems) {
				this.InitializeMediatedVideoAdvertisingSystems ();
			}

			// Listener registration and the first fetch happen one frame later, not in the same
			// call as start.
			ActionUtils.CallNextFrame (this, () => {
				HZIncentivizedAd.setDisplayListener (this.HZIncentivizedAd_AdDisplayListener);
				HZIncentivizedAd.fetch ("default");
			});
		} else {
			Log.Debug (this, "Video already initialized");
		}
	}

	public bool IsVideoAvailable (AdvertisingPoint advertisingPoint)
	{
		// The advertising point is ignored; every video uses the one "default" tag.
		return HZIncentivizedAd.isAvailable ("default");
	}

	public void ShowVideo (AdvertisingPoint advertisingPoint, Action<ShowVideoResult, RewardItem> callback)
	{
		// A second ShowVideo before the first finishes replaces the stored callback, so only the
		// latest caller is told the result.
		this._callbackShowVideo = callback;
		HZIncentivizedAd.show ("default");
	}

	private void HZIncentivizedAd_AdDisplayListener (string state, string tag)
	{
		Log.Debug (this, "HZIncentivizedAd_AdDisplayListener(state: {0}, tag: {1})", state, tag);

		if (this._callbackShowVideo == null) {
			return;
		}

		// Maps SDK states: "incentivized_result_complete" gives true, and
		// "incentivized_result_incomplete" or "failed" give false. Any other state leaves null, so
		// the event is ignored and the callback stays pending.
		bool? hasCompleteVideo = null;
		if (state.Equals ("incentivized_result_complete")) {
			hasCompleteVideo = true;
		} else if (state.Equals ("incentivized_result_incomplete")) {
			hasCompleteVideo = false;
		} else if (state.Equals ("failed")) {
			hasCompleteVideo = false;
		}

		if (hasCompleteVideo.HasValue) {
			// Each terminal state triggers a refetch so another video can be ready for the next
			// show.
			HZIncentivizedAd.fetch ("default");
			
			// The field is cleared before the call so the callback runs once, and a ShowVideo
			// issued from inside it keeps its new callback.
			var callbackVideoResult = this._callbackShowVideo;
			this._callbackShowVideo = null;
			// No reward item is passed; callers only learn Success or Failed.
			callbackVideoResult.TryCall (hasCompleteVideo.Value ? ShowVideoResult.Success : ShowVideoResult.Failed, null);
		}
	}

	private void InitializeMediatedVideoAdvertisingSystems ()
	{
		// The setting is a comma-separated list of AdvertisingSystem names, by default Chartboost,
		// Vungle and UnityAds.
		var advertisingSystemsInMediation = SettingsManager.GetString ("HEYZAP_MEDIATED_ADVERTISING_SYSTEMS", "Chartboost,Vungle,UnityAds").ToEnumList<AdvertisingSystem> ();
		// A handler qualifies only if it is already loaded, supports videos, is in that list and
		// implements IHeyZapMediatableAdvertisingHandler; the Vungle and UnityAds handlers meet
		// the last two conditions.
		var mediatableAdvertisingHandlers = AdvertisingManager.GetLoadedAvertisingHandlers ().Where (i => i.SupportsVideos && advertisingSystemsInMediation.Contains (i.AdvertisingSystem) && i is IHeyZapMediatableAdvertisingHandler).ToArray ();
		
		mediatableAdvertisingHandlers.ForEach (i => {
			Log.Debug (this, "Initializing HeyZap mediated video advertising handler {0} for system {1}", i.GetType ().Name, i.AdvertisingSystem);
			i.SetupForVideos ();
		});
	}

	#endregion

	#region Interstitial

	public bool CanCacheInterstitials { get { return this.SupportsInterstitals && true; } }

	public bool HasCachedInterstitial (AdvertisingPoint advertisingPoint)
	{
		if (!this.SupportsInterstitals) {
			Log.Error (this, "Invalid call");
			return false;
		}

		// Interstitials use the advertising point's enum name as the HeyZap tag, so caching and
		// showing the same point query the same tag.
		return HZInterstitialAd.isAvailable (advertisingPoint.ToString ());
	}

	public void CacheInterstital (AdvertisingPoint advertisingPointToCache)
	{
		if (!this.SupportsInterstitals) {
			Log.Error (this, "Invalid call");
			return;
		}

		HZInterstitialAd.fetch (advertisingPointToCache.ToString ());
	}

	public bool ShowInterstitial (AdvertisingPoint advertisingPoint)
	{
		if (!this.SupportsInterstitals) {
			Log.Error (this, "Invalid call");
			return false;
		}

		HZInterstitialAd.show (advertisingPoint.ToString ());
		return true;
	}

	#endregion

	#region More Games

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
