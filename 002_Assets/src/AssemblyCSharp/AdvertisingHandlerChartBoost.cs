/*
 * Adapts the Chartboost Android plugin to IAdvertisingHandler, with interstitials and a more-games
 * wall but no videos. Setup must run before anything else: it initializes the plugin only once,
 * and in debug builds it also subscribes the private handlers, which only log plugin events.
 * Interstitial calls pass the AdvertisingPoint's ToString() to the plugin as the location. Caching
 * and showing the same point therefore use the same key. Whether more-games content is cached is
 * tracked in a local flag rather than asked of the plugin. The video members only log and return
 * false or null.
 */
using System;
using UnityEngine;

public class AdvertisingHandlerChartBoost : IAdvertisingHandler
{
	private const string ADVERTISING_APP_ID = "YOUR_CHARTBOOST_APP_ID";
	private const string ADVERTISING_APP_SIGNATURE = "YOUR_CHARTBOOST_APP_SIGNATURE";

	/// <summary>
	/// Set on the first Setup call, so later calls skip plugin init and do not subscribe the static
	/// event handlers a second time, which would log every event twice.
	/// </summary>
	private bool _hasInitialized;
	/// <summary>
	/// Set true as soon as CacheMoreGames issues its request, not when the plugin's cache event
	/// arrives, and cleared by ShowMoreGames.
	/// </summary>
	private bool _hasCachedMoreGames;
	
	public AdvertisingHandlerChartBoost()
	{
		
	}

	#region IAdvertisingHandler implementation
	
	public AdvertisingSystem AdvertisingSystem {
		get {
			return global::AdvertisingSystem.ChartBoost;
		}
	}
	
	public bool ShouldLoadHandler {
		get {
			return true;
		}
	}
	
	public void Setup ()
	{
		
		if(!_hasInitialized){
			_hasInitialized = true;
			// Listeners are attached only in debug builds, so release builds get no plugin
			// callbacks at all.
			if(Debug.isDebugBuild){
				Log.Debug(this, "Listening for ChartBoost events in debug mode");
				
				PrepareEventListeners();
			}
			
			Log.Debug(this, "Initializing ChartBoost with AppId: {0}", ADVERTISING_APP_ID);
			
			ChartboostAndroid.init(ADVERTISING_APP_ID, ADVERTISING_APP_SIGNATURE, true);
		}
		else{
			Log.Debug(this, "Already initialized");
		}
	}
	
	public void Teardown ()
	{
	}
	
	private void PrepareEventListeners()
	{
		ChartboostAndroidManager.didFailToCacheInterstitialEvent += ChartBoostManager_didFailToCacheInterstitialEvent;
		ChartboostAndroidManager.didFinishInterstitialEvent += ChartBoostManager_didFinishInterstitialEvent;
		ChartboostAndroidManager.didCacheInterstitialEvent += ChartBoostManager_didCacheInterstitialEvent;
		ChartboostAndroidManager.didFailToCacheMoreAppsEvent += ChartBoostManager_didFailToCacheMoreAppsEvent;
		ChartboostAndroidManager.didFinishMoreAppsEvent += ChartBoostManager_didFinishMoreAppsEvent;
		ChartboostAndroidManager.didCacheMoreAppsEvent += ChartBoostManager_didCacheMoreAppsEvent;
		ChartboostAndroidManager.didCloseMoreAppsEvent += ChartBoostManager_didCloseMoreAppsEvent;
		ChartboostAndroidManager.didShowInterstitialEvent += ChartBoostManager_didShowInterstitialEvent;
		ChartboostAndroidManager.didShowMoreAppsEvent += ChartBoostManager_didShowMoreAppsEvent;
	}
	
	public bool SupportsInterstitals {
		get {
			return true;
		}
	}
	
	public bool SupportsVideos {
		get {
			return false;
		}
	}
	
	public bool SupportsMoreGames {
		get {
			return true;
		}
	}
	
	public void SetupForVideos ()
	{
		Log.Debug(this, "Invalid call");
	}
	
	public bool IsVideoAvailable ()
	{
		Log.Debug(this, "Invalid call");
		return false;
	}
	
	public RewardItem GetRewardItemForShowingVideo ()
	{
		Log.Debug(this, "Invalid call");
		return null;
	}

	public bool ShowVideo(Action<RewardItem> processRewardItemForShowingVideoAndNotifyHandler)
	{
		Log.Debug(this, "Invalid call");
		return false;
	}

	public bool CanCacheInterstitials {
		get {
			return true;
		}
	}
	
	public bool HasCachedInterstitial (AdvertisingPoint advertisingPoint)
	{
		// The enum's name is the plugin location string, so a point cached with CacheInterstital
		// is found here only under the same AdvertisingPoint value.
		return ChartboostAndroid.hasCachedInterstitial(advertisingPoint.ToString());
	}
	
	public void CacheInterstital (AdvertisingPoint advertisingPoint)
	{
		ChartboostAndroid.cacheInterstitial(advertisingPoint.ToString());
	}
	
	public bool ShowInterstitial (AdvertisingPoint advertisingPoint)	
	{
		ChartboostAndroid.showInterstitial(advertisingPoint.ToString());
		// Returns true once the call is made; it does not report whether an ad was actually shown.
		return true;
	}

	public bool CanCacheMoreGames {
		get {
			return true;
		}
	}
	
	public bool HasCachedMoreGames ()
	{
		return _hasCachedMoreGames;
	}
	
	public bool ShowMoreGames ()
	{
		// Cleared before showing, so HasCachedMoreGames returns false until CacheMoreGames is
		// called again.
		_hasCachedMoreGames = false;
		ChartboostAndroid.showMoreApps();
		return true;
	}
	
	public void CacheMoreGames ()
	{
		ChartboostAndroid.cacheMoreApps();
		// The flag is set after the request is made and does not depend on the cache result.
		_hasCachedMoreGames = true;
	}
	
	public void TurnOffAdvertising ()
	{
		
	}
	
	/// <summary>
	/// These handlers only log. No handler changes _hasCachedMoreGames or any other state.
	/// </summary>
	private void ChartBoostManager_didFailToCacheInterstitialEvent (string location)
	{
		Log.Debug(this, "ChartBoostManager_didFailToLoadInterstitialEvent: {0}", location);
	}
	
	private void ChartBoostManager_didFinishInterstitialEvent (string param)
	{
		Log.Debug(this, "ChartBoostManager_didFinishInterstitialEvent: {0}", param);
	}
	
	private void ChartBoostManager_didCacheInterstitialEvent (string location)
	{
		Log.Debug(this, "ChartBoostManager_didCacheInterstitialEvent: {0}", location);
	}
	
	private void ChartBoostManager_didFailToCacheMoreAppsEvent ()
	{
		Log.Debug(this, "ChartBoostManager_didFailToLoadMoreAppsEvent");
	}
	
	private void ChartBoostManager_didFinishMoreAppsEvent (string param)
	{
		Log.Debug(this, "ChartBoostManager_didFinishMoreAppsEvent: {0}", param);
	}
	
	private void ChartBoostManager_didCacheMoreAppsEvent ()
	{
		Log.Debug(this, "ChartBoostManager_didCacheMoreAppsEvent");
	}

	private void ChartBoostManager_didCloseMoreAppsEvent ()
	{		
		Log.Debug(this, "ChartBoostManager_didCloseMoreAppsEvent");
	}
	
	private void ChartBoostManager_didShowMoreAppsEvent ()
	{
		Log.Debug(this, "ChartBoostManager_didShowMoreAppsEvent");
	}

	private void ChartBoostManager_didShowInterstitialEvent (string location)
	{
		Log.Debug(this, "ChartBoostManager_didShowInterstitialEvent: {0}", location);
	}
	#endregion
}
