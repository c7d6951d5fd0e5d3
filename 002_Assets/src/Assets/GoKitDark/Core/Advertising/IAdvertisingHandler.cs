/*
 * Contract for one ad network's handler: it reports its AdvertisingSystem and whether it should be
 * loaded, is set up and torn down, and offers videos, interstitials and more-games listings per
 * AdvertisingPoint, each with a Supports or CanCache flag next to it.
 */
using System;

public interface IAdvertisingHandler
{
    AdvertisingSystem AdvertisingSystem { get; }
    bool ShouldLoadHandler { get; }
    void Setup();
    void Teardown();
    bool SupportsInterstitals { get; }
    bool SupportsVideos { get; }
    bool SupportsMoreGames { get; }
    void SetupForVideos();
    bool IsVideoAvailable(AdvertisingPoint advertisingPoint);
    /// <summary>
    /// The result and any reward reach the caller through the callback.
    /// </summary>
    void ShowVideo(AdvertisingPoint advertisingPoint, Action<ShowVideoResult, RewardItem> callback);
    bool CanCacheInterstitials { get; }
    bool HasCachedInterstitial(AdvertisingPoint advertisingPoint);
    void CacheInterstital(AdvertisingPoint advertisingPointToCache);
    bool ShowInterstitial(AdvertisingPoint advertisingPointToCache);
    bool CanCacheMoreGames { get; }
    bool HasCachedMoreGames();
    void CacheMoreGames();
    bool ShowMoreGames();
    void TurnOffAdvertising();
}
