/*
 * Wraps the OpenClikManager singleton as an IAdvertisingHandler that offers only interstitials;
 * video and More Games calls log an error and return false. Setup instantiates the manager prefab
 * once, and the cache, query and show methods go straight to OpenClikManager.instance, so they
 * rely on Setup having run.
 */
using System;
using UnityEngine;
using ZensaLor;

public class AdvertisingHandlerOpenClik : IAdvertisingHandler
{
	private bool _hasInitialized;

	public AdvertisingSystem AdvertisingSystem { get { return AdvertisingSystem.OpenClik; } }
	/// <summary>
	/// Reports false, unlike the other handlers shown alongside it.
	/// </summary>
	public bool ShouldLoadHandler { get { return false; } }

	public void Setup ()
	{
		if (this._hasInitialized) {
			Log.Debug (this, "Already initialized");
			return;
		}

		Log.Debug (this, "Initializing OpenClik with appKey: {0}", string.Empty);

		// The prefab's app key is set before the prefab is handed to AdvertisingManager to
		// instantiate.
		var prefab = AdvertisingManager.instance.GetPrefabOpenClik ();
		prefab._appKey = string.Empty;
		AdvertisingManager.instance.InstantiteAdManagerPrefab (prefab);
		// Set last, so a Setup that throws part way is attempted again on the next call.
		this._hasInitialized = true;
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
		Log.Error (this, "Invalid call");
	}

	public bool IsVideoAvailable (AdvertisingPoint advertisingPoint)
	{
		Log.Error (this, "Invalid call");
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
		// Readiness is one flag for the whole manager; the advertising point is not considered.
		return OpenClikManager.instance.IsAdReady;
	}

	public void CacheInterstital (AdvertisingPoint advertisingPointToCache)
	{
		OpenClikManager.instance.Request (OpenClikManager.AdType.Interstitial);
	}

	public bool ShowInterstitial (AdvertisingPoint advertisingPointToCache)
	{
		// Returns true without checking whether an ad was ready.
		OpenClikManager.instance.Show (OpenClikManager.AdType.Interstitial);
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
		// Asks the OpenClik manager to hide its ad.
		OpenClikManager.instance.Hide ();
	}
}
