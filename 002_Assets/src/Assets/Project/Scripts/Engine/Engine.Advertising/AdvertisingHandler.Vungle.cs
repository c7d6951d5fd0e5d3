/*
 * Wraps the Vungle SDK as a video-only IAdvertisingHandler that the HeyZap handler can also set up
 * for mediation. SetupForVideos initializes the SDK and subscribes to its events once; Setup does
 * nothing. ShowVideo stores the caller's callback and displays an incentivized ad. The viewed
 * event later judges completion by the share of the video watched and hands the result to that
 * callback once.
 */
using System;
using UnityEngine;
using ZensaLor;

public class AdvertisingHandlerVungle : IAdvertisingHandler, IHeyZapMediatableAdvertisingHandler
{
	private bool _hasInitialized;
	/// <summary>
	/// Callback of the video being shown, cleared as soon as the viewed event reports.
	/// </summary>
	private Action<ShowVideoResult, RewardItem> _callbackShowVideo;

	public AdvertisingSystem AdvertisingSystem { get { return AdvertisingSystem.Vungle; } }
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
			Log.Debug (this, "Initializing Vungle with app id: {0}", "YOUR_VUNGLE_APP_ID");
			Vungle.init ("YOUR_VUNGLE_APP_ID", "YOUR_VUNGLE_APP_ID");
			// Start and end events are only logged; only the viewed event affects the result.
			Vungle.onAdStartedEvent += () => { Log.Debug (this, "Vungle.onAdStartedEvent"); };
			Vungle.onAdEndedEvent += () => { Log.Debug (this, "Vungle.onAdEndedEvent"); };
			Vungle.onAdViewedEvent += Vungle_onAdViewedEvent;
		} else {
			Log.Debug (this, "Video already initialized");
		}
	}

	public bool IsVideoAvailable (AdvertisingPoint advertisingPoint)
	{
		// Availability is global; the advertising point is not considered.
		return Vungle.isAdvertAvailable ();
	}

	public void ShowVideo (AdvertisingPoint advertisingPoint, Action<ShowVideoResult, RewardItem> callback)
	{
		// A newer ShowVideo replaces a callback still waiting, so only the latest caller hears the
		// result.
		this._callbackShowVideo = callback;
		Vungle.setSoundEnabled (true);
		Vungle.displayIncentivizedAdvert (true, string.Empty);
	}

	private void Vungle_onAdViewedEvent (double videoWatched, double videoDuration)
	{
		var ratioVideoWatched = videoWatched / videoDuration;
		// Watching at least 90% counts as complete: 27 of 30 seconds gives 0.9 and Success, while
		// 20 of 30 gives about 0.67 and Failed.
		var hasCompleteVideo = ratioVideoWatched >= 0.9;
		Log.Debug (this, "Vungle_onAdViewedEvent(videoWatched: {0}, videoDuration: {1}, success: {2})", videoWatched, videoDuration, hasCompleteVideo);

		// Cleared before the call so each show reports once, and a ShowVideo made inside the
		// callback keeps its new callback.
		var callbackVideoResult = this._callbackShowVideo;
		this._callbackShowVideo = null;
		callbackVideoResult.TryCall (hasCompleteVideo ? ShowVideoResult.Success : ShowVideoResult.Failed, null);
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
