/*
 * Implements IAdvertisingHandler without any ad SDK. Every capability and availability check
 * returns true, cache and show calls do nothing, and each member logs its name. The one observable
 * effect is in ShowVideo, which reports Success one frame later with the reward item
 * AdvertisingManager gives for the advertising point.
 */
using System;
using UnityEngine;
using ZensaLor;

public class AdvertisingHandlerTestBench : IAdvertisingHandler
{
	public AdvertisingSystem AdvertisingSystem { get { return AdvertisingSystem.TestBench; } }
	public bool ShouldLoadHandler { get { return true; } }

	public void Setup ()
	{
		Log.Debug (this, "Setup()");
	}

	public void Teardown ()
	{
		Log.Debug (this, "Teardown()");
	}

	#region Interstitial Ads

	public bool SupportsInterstitals { get { return true; } }

	#endregion

	#region Video Ads

	public bool SupportsVideos { get { return true; } }

	public void SetupForVideos ()
	{
		Log.Debug (this, "SetupForVideos()");
	}

	/// <summary>
	/// Not read by the other members here; it logs and returns true.
	/// </summary>
	public bool CanCacheVideoAd
	{
		get {
			Log.Debug (this, "CanCacheVideoAd: true");
			return true;
		}
	}

	public bool IsVideoAvailable (AdvertisingPoint advertisingPoint)
	{
		Log.Debug (this, "IsVideoAvailable()");
		return true;
	}

	public void ShowVideo (AdvertisingPoint advertisingPoint, Action<ShowVideoResult, RewardItem> callback)
	{
		Log.Debug (this, "ShowVideo()");
		// The reward item is looked up when ShowVideo is called, not when the callback runs.
		var rewardItem = AdvertisingManager.GetVideoRewardItem (advertisingPoint);

		// Deferring by a frame means the callback never runs before ShowVideo returns.
		ActionUtils.CallNextFrame (this, () => {
			callback.TryCall (ShowVideoResult.Success, rewardItem);
		});
	}

	#endregion

	#region Interstitial

	public bool CanCacheInterstitials
	{
		get {
			Log.Debug (this, "CanCacheInterstitials: true");
			return true;
		}
	}

	public bool HasCachedInterstitial (AdvertisingPoint advertisingPoint)
	{
		Log.Debug (this, "HasCachedInterstitial(advertisingPoint: {0}): true", advertisingPoint);
		return true;
	}

	public void CacheInterstital (AdvertisingPoint advertisingPoint)
	{
		Log.Debug (this, "CacheInterstital(advertisingPoint: {0})", advertisingPoint);
	}

	public bool ShowInterstitial (AdvertisingPoint advertisingPoint)
	{
		Log.Debug (this, "ShowInterstitial(advertisingPoint: {0})", advertisingPoint);
		// Returns true although nothing is displayed.
		return true;
	}

	#endregion

	#region More Games

	public bool SupportsMoreGames { get { return true; } }
	public bool CanCacheMoreGames {
		get {
			Log.Debug (this, "CanCacheMoreGames: true");
			return true;
		}
	}

	public bool HasCachedMoreGames ()
	{
		Log.Debug (this, "HasCachedMoreGames(): true");
		return true;
	}

	public void CacheMoreGames ()
	{
		Log.Debug (this, "CacheMoreGames()");
	}

	public bool ShowMoreGames ()
	{
		Log.Debug (this, "ShowMoreGames()");
		return true;
	}

	#endregion

	public void TurnOffAdvertising ()
	{
		Log.Debug (this, "TurnOffAdvertising()");
	}
}
