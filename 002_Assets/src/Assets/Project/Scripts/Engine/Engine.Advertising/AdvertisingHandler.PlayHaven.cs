/*
 * Connects the Upsight SDK to IAdvertisingHandler for interstitials and More Games, with no video
 * support. Setup initializes Upsight once, subscribes to its preload events and reports an app
 * open. Caching sends a preload request named after the advertising point. The success event
 * parses that name back and records the point, and showing removes it again, so
 * HasCachedInterstitial reflects only preloads not yet used. More Games reuses the interstitial
 * path with the more_games point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZensaLor;

public class AdvertisingHandlerPlayHaven : IAdvertisingHandler
{
	private bool _hasInitialised;
	/// <summary>
	/// Advertising points whose preload succeeded and that have not been shown since; each point is
	/// held at most once.
	/// </summary>
	private List<AdvertisingPoint> _cachedAdvertisingPoints = new List<AdvertisingPoint> ();

	public AdvertisingSystem AdvertisingSystem { get { return AdvertisingSystem.PlayHaven; } }
	public bool ShouldLoadHandler { get { return true; } }

	public void Setup ()
	{
		if (!this._hasInitialised) {
			Upsight.init ("YOUR_UPSIGHT_APP_TOKEN", "YOUR_UPSIGHT_APP_SECRET", null);
			// Subscribed inside the guard so the event handlers are attached only once.
			UpsightManager.contentPreloadSucceededEvent += UpsightManager_ContentPreloadSucceededEvent;
			UpsightManager.contentPreloadFailedEvent += UpsightManager_ContentPreloadFailedEvent;
			Upsight.requestAppOpen ();
			this._hasInitialised = true;
		} else {
			Log.Debug (this, "Already initialised");
		}
	}

	public void Teardown ()
	{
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
		// True only between a successful preload event and the next ShowInterstitial for that
		// point.
		return this._cachedAdvertisingPoints.Contains (advertisingPoint);
	}

	public void CacheInterstital (AdvertisingPoint advertisingPointToCache)
	{
		Upsight.preloadContentRequest (advertisingPointToCache.ToString (), null);
	}

	public bool ShowInterstitial (AdvertisingPoint advertisingPoint)
	{
		// Removed before sending, so the point counts as uncached until a new preload succeeds.
		this._cachedAdvertisingPoints.Remove (advertisingPoint);
		Upsight.sendContentRequest (advertisingPoint.ToString (), true, true, null);
		return true;
	}

	#endregion

	#region More Games

	public bool SupportsMoreGames { get { return true; } }
	public bool CanCacheMoreGames { get { return true; } }
	public bool HasCachedMoreGames ()
	{
		return this.HasCachedInterstitial (AdvertisingPoint.more_games);
	}

	public void CacheMoreGames ()
	{
		this.CacheInterstital (AdvertisingPoint.more_games);
	}

	public bool ShowMoreGames ()
	{
		return this.ShowInterstitial (AdvertisingPoint.more_games);
	}

	#endregion

	public void TurnOffAdvertising ()
	{
	}

	void UpsightManager_ContentPreloadSucceededEvent (string placementId)
	{
		Log.Debug (this, "Cached placement id {0}", placementId);
		AdvertisingPoint advertisingPoint;
		// The placement id must equal an AdvertisingPoint name, as CacheInterstital sends
		// ToString(); any other id is logged and not recorded.
		if (!EnumUtil.TryParse<AdvertisingPoint>(placementId, out advertisingPoint)) {
			Log.Error (this, "Unknown advertising point {0}, cache record failed", placementId);
		} else {
			this._cachedAdvertisingPoints.AddUnique (advertisingPoint);
		}
	}

	void UpsightManager_ContentPreloadFailedEvent (string placementId, string error)
	{
		// A failed preload leaves the set unchanged, so a point cached earlier still counts as
		// cached.
		Log.Error (this, "Failed to cached placement id {0} with error {1}", placementId, error);
	}
}
