/*
 * Adapts the TapForTap SDK to IAdvertisingHandler for interstitials and for an app wall used as
 * More Games. The class acts as its own SDK listener through two explicitly implemented
 * interfaces. Their callbacks keep a cached flag for each ad kind: OnReceive sets it and OnShow
 * clears it. Setup initializes the SDK and registers those listeners once, and Teardown
 * unregisters them. Cache methods ask the SDK to prepare an ad, and the Has methods read the
 * flags.
 */
using System;
using UnityEngine;
using ZensaLor;

public class AdvertisingHandlerTapForTap : ITapForTapInterstitial, ITapForTapAppWall, IAdvertisingHandler
{
	private bool _hasInitialized;
	/// <summary>
	/// Set on the first cache request and never cleared; together with the cached flag it decides
	/// whether another prepare is sent.
	/// </summary>
	private bool _hasRequestedToCacheInterstitals;
	private bool _hasRequestedToCacheMoreGames;
	private bool _hasCachedInterstitial;
	private bool _hasCachedMoreGames;

	void ITapForTapAppWall.OnReceive ()
	{
		this._hasCachedMoreGames = true;
	}

	void ITapForTapAppWall.OnShow ()
	{
		this._hasCachedMoreGames = false;
	}

	void ITapForTapAppWall.OnTap ()
	{
	}

	void ITapForTapAppWall.OnDismiss ()
	{
	}

	void ITapForTapAppWall.OnFail (string reason)
	{
		// Unlike the interstitial failure callback, this leaves the More Games flag as it was.
		Log.Warning (this, "Unable to cache More Games: {0}", reason);
	}

	void ITapForTapInterstitial.OnReceive ()
	{
		this._hasCachedInterstitial = true;
	}

	void ITapForTapInterstitial.OnShow ()
	{
		this._hasCachedInterstitial = false;
	}

	void ITapForTapInterstitial.OnTap ()
	{
	}

	void ITapForTapInterstitial.OnDismiss ()
	{
	}

	void ITapForTapInterstitial.OnFail (string reason)
	{
		Log.Warning (this, "Unable to cache Interstitial: {0}", reason);
		// A failed interstitial load clears the flag so the next CacheInterstital prepares again.
		this._hasCachedInterstitial = false;
	}

	public AdvertisingSystem AdvertisingSystem { get { return AdvertisingSystem.TapForTap; } }
	public bool ShouldLoadHandler { get { return true; } }

	public void Setup ()
	{
		if (!this._hasInitialized) {
			this._hasInitialized = true;
			Log.Debug (this, "Initializing Tap For Tap with API Key: {0}", "YOUR_TAPFORTAP_API_KEY");
			TapForTap.initialize ("YOUR_TAPFORTAP_API_KEY");
			TapForTap.setInterstitiallListener (this);
			TapForTap.setAppWallListener (this);
		} else {
			Log.Debug (this, "Already initialized");
		}
	}

	public void Teardown ()
	{
		TapForTap.setInterstitiallListener (null);
		TapForTap.setAppWallListener (null);
	}

	#region Interstitial Ads

	public bool SupportsInterstitals { get { return true; } }

	#endregion

	#region Video Ads

	public bool SupportsVideos { get { return false; } }

	public void SetupForVideos ()
	{
		Log.Debug (this, "Invalid call");
	}

	public bool IsVideoAvailable (AdvertisingPoint advertisingPoint)
	{
		Log.Debug (this, "Invalid call");
		return false;
	}

	public void ShowVideo (AdvertisingPoint advertisingPoint, Action<ShowVideoResult, RewardItem> callback)
	{
		Log.Error (this, "Invalid call");
	}

	#endregion

	#region Interstitial

	public bool CanCacheInterstitials { get { return true; } }

	public bool HasCachedInterstitial (AdvertisingPoint advertisingPoint)
	{
		return this._hasCachedInterstitial;
	}

	public void CacheInterstital (AdvertisingPoint advertisingPoint)
	{
		// Skips the request only when an earlier request exists and an ad is cached; with nothing
		// cached it prepares again, even while a previous request is still pending.
		if (!this._hasRequestedToCacheInterstitals || !this._hasCachedInterstitial) {
			this._hasRequestedToCacheInterstitals = true;
			TapForTap.PrepareInterstitial ();
		}
	}

	public bool ShowInterstitial (AdvertisingPoint advertisingPoint)
	{
		// The flag is cleared before showing, without waiting for OnShow, so HasCachedInterstitial
		// turns false at once.
		this._hasCachedInterstitial = false;
		// Called before each show, both here and in ShowMoreGames.
		AdvertisingManager.IgnoreNextApplicaitonUnpause ();
		TapForTap.ShowInterstitial ();
		return true;
	}

	#endregion

	#region More Games

	public bool SupportsMoreGames { get { return true; } }
	public bool CanCacheMoreGames { get { return true; } }
	public bool HasCachedMoreGames ()
	{
		return this._hasCachedMoreGames;
	}

	public bool ShowMoreGames ()
	{
		// Unlike ShowInterstitial, the app wall is shown only when cached; otherwise a cache
		// request is started and false tells the caller nothing was shown.
		if (this._hasCachedMoreGames) {
			AdvertisingManager.IgnoreNextApplicaitonUnpause ();
			TapForTap.ShowAppWall ();
			return true;
		} else {
			Log.Warning (this, "Asking to show more games before it is ready...");
			this.CacheMoreGames ();
			return false;
		}
	}

	public void CacheMoreGames ()
	{
		if (!this._hasRequestedToCacheMoreGames || !this._hasCachedMoreGames) {
			this._hasRequestedToCacheMoreGames = true;
			TapForTap.PrepareAppWall ();
		}
	}

	#endregion

	public void TurnOffAdvertising ()
	{
		// Asks the SDK to remove its ad view.
		TapForTap.RemoveAdView ();
	}
}
