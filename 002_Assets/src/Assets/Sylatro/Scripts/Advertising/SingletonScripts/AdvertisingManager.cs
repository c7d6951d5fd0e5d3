/*
 * Coordinates ad display for the game. It keeps one loaded handler per advertising system and
 * picks the interstitial, video and more-games handler named by the current settings. It
 * pre-caches configured advertising points on those handlers. Awake subscribes to settings events,
 * loads the configuration JSON (from PlayerPrefs or a Resources text asset) and sets up handlers;
 * Start begins caching game_launch on every handler. Each settings event re-reads the
 * configuration and schedules a delayed cache pass. Interstitials pass permission, install-delay
 * and show-frequency gates before the primary handler and then the fallback handlers are tried,
 * and videos keep their caller's callback and reward in static fields until the handler reports
 * back.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using ZensaLor;

using Debug = UnityEngine.Debug;
using Stopwatch = ZensaLor.Stopwatch;

/// <summary>
/// Sylatro manager that loads the advertising handlers and shows interstitials, more games and videos.
/// </summary>
public class AdvertisingManager : SingletonMonoBehaviour<AdvertisingManager>, ISylatroManager 
{
    #region public static events
    
    /// <summary>
    /// Raised with the advertisement type just before an interstitial, video or more-games screen
    /// is handed to a handler; it fires even if the handler then fails to show anything.
    /// </summary>
    public static Action<AdvertisementType> OnBeforeShowAdvertisement;
    
    #endregion
    
    #region Private Fields

	/// <summary>
	/// One handler per advertising system, filled by TryLoadAdvertisingHandler and emptied after
	/// Teardown by CleanUpLoadedAdvertisingHandlers; every show and cache path picks its handler by
	/// looking up the system named in settings.
	/// </summary>
	private Dictionary< AdvertisingSystem, IAdvertisingHandler 	> _loadedHandlers			= new Dictionary<AdvertisingSystem, IAdvertisingHandler>();
    /// <summary>
    /// Seconds CacheAdvertisingPointsDelayed waits before a cache pass, used both after settings
    /// events and after a point has been shown.
    /// </summary>
    private float 		 										_cacheAdvertisingDelay		= 5.0f;

	/// <summary>
	/// Points eligible for caching, copied from the configuration in Awake;
	/// ShouldCacheAdvertisingPoint only allows re-caching of points found in this array.
	/// </summary>
	private AdvertisingPoint[]									_advertisingPointsToCache;
    
    /// <summary>
    /// The _prefab open clik.
    /// </summary>
	public OpenClikManager							_prefabOpenClik;
    
    /// <summary>
    /// The _last interstitial show time.
    /// </summary>
	private float 											_lastInterstitialShowTime = 0.0f;
    
    /// <summary>
    /// The _ignore next application unpause.
    /// </summary>
    private bool                    _ignoreNextApplicationUnpause = false;
    
    /// <summary>
    /// Started in Start with the interstitial cache timeout; while it exists, a waiting game_launch
    /// interstitial gives up once it finishes, so that wait is measured from startup rather than
    /// from the request. It is set to null when a game_launch wait ends.
    /// </summary>
    private Timer _gameLaunchInterstitialCacheTimer;
    
    /// <summary>
    /// Holds the callback of the video in progress; ShowVideoInternal sets it and
    /// ProcessRewardItemForShowingVideoAndNotify clears it, so a second ShowVideo before completion
    /// replaces the first caller's callback.
    /// </summary>
    private static Action<ShowVideoResult, RewardItem> _showVideoCallback;
    
    /// <summary>
    /// Reward looked up from the configuration when a video starts; it is consumed and passed to
    /// the callback only on ShowVideoResult.Success.
    /// </summary>
    private static RewardItem _showVideoRewardItem;
    
    /// <summary>
    /// True when the configuration came from the bundled Resources asset rather than PlayerPrefs; a
    /// later refresh with nothing stored then keeps the current configuration instead of re-reading
    /// the asset.
    /// </summary>
    private bool _isUsingLocalAdvertisingConfiguration;
    
    /// <summary>
    /// Parsed configuration, null until InitializeAdvertisingConfiguration finds a JSON string, and
    /// replaced as a whole on each refresh that finds one.
    /// </summary>
    private AdvertisingConfiguration _advertisingConfiguration;
    
    #endregion
	
	
	//-----------------------------------------------------------------------------------------------------------------------------------------
	#region IMPLEMENTATION of ISylatroManager
	//-----------------------------------------------------------------------------------------------------------------------------------------
    /// <summary>
    /// Performs Setup before the Sylatro Manager is instantiated.
    /// </summary>
	void ISylatroManager.SetupPreInstantiation()
	{

	}

    /// <summary>
    /// Returns a flag indicating if the this Advertising Manager CAN BE instantiated into a new GaneObject.
    /// </summary>
	bool ISylatroManager.CanBeInstantiated
	{
		get
		{
			// No platform or settings check is made here.
			return true;
		}
	}
	//-----------------------------------------------------------------------------------------------------------------------------------------
	#endregion IMPLEMENTATION of ISylatroManager
	//-----------------------------------------------------------------------------------------------------------------------------------------

	
	
	//-----------------------------------------------------------------------------------------------------------------------------------------
	#region PUBLIC STATIC METHODS
	//-----------------------------------------------------------------------------------------------------------------------------------------
	public static bool CacheAndShowInterstitial( AdvertisingPoint advertisingPoint, Action callback)
	{
		// Each static entry point forwards to the singleton instance and gives a neutral result
		// (false, null or a Failed callback) when no instance exists.
		if (instance != null)
		{
			// Returns true as soon as the request is accepted; the show happens later and its end
			// is reported only through the callback.
			return instance.ShowInterstitialAfterCachedInternal( advertisingPoint, callback );
		}
		
		return false;
	}

    public static bool ShowInterstitial( AdvertisingPoint advertisingPoint, bool force=false )
    {
        if (instance != null)
        {
            // force skips the enabled and paid-app checks and the show-frequency wait, but not the
            // purchase-in-progress check or the install delay.
            return instance.ShowInterstitialInternal( advertisingPoint, force);
        }

		return false;
    }

    public static bool ShowMoreGames()
    {
        if (instance != null)
        {
            return instance.ShowMoreGamesInternal();
        }
        
		return false;
    }

    public static void HideAdvertising()
    {
        if (instance != null)
		{
			instance.HideAdvertisingInternal();
		}
    }
    
    public static void ShowVideo(AdvertisingPoint advertisingPoint, Action<ShowVideoResult, RewardItem> callback)
    {
        if (instance != null)
		{
			instance.ShowVideoInternal(advertisingPoint, callback);
		}
        else
        {
            // Without a manager, the caller is still notified with Failed and no reward.
            ActionUtils.TryCall(callback, ShowVideoResult.Failed, null);
        }
    }

    public static bool IsVideoAvailable(AdvertisingPoint advertisingPoint)
    {
        if (instance != null)
        {
            return instance.IsVideoAvailableInternal( advertisingPoint );
        }

        return false;
    }
    
    public static RewardItem GetVideoRewardItem(AdvertisingPoint advertisingPoint)
    {
        if (instance != null)
        {
            // The reward comes from the parsed configuration alone, so no video handler needs to
            // be loaded for this lookup.
            return instance._advertisingConfiguration.GetVideoRewardItem(advertisingPoint);
        }

        return null;
    }
    
    public static bool TryGetAdvertisingPointKeyForAdvertisingPoint(AdvertisingSystem advertisingSystem, AdvertisingPoint advertisingPoint, out string key)
    {
        if (instance != null)
        {
            return instance._advertisingConfiguration.TryGetAdvertisingPointKeyForAdvertisingPoint(advertisingSystem, advertisingPoint, out key);
        }
        
        key = null;
        return false;
    }
    
    public static bool TryGetAdvertisingPointForAdvertisingPointKey(AdvertisingSystem advertisingSystem, string key, out AdvertisingPoint advertisingPoint)
    {
        if (instance != null)
        {
            return instance._advertisingConfiguration.TryGetAdvertisingPointForAdvertisingPointKey(advertisingSystem, key, out advertisingPoint);
        }
        
        advertisingPoint = AdvertisingPoint.game_launch;
        return false;
    }
    
    public static void IgnoreNextApplicaitonUnpause()
    {
        // Makes the next resume skip the relaunch interstitial check; OnApplicationPause clears
        // the flag on that resume, and ShowVideoInternal sets it before each video.
        instance._ignoreNextApplicationUnpause = true;
    }
    
    public static IAdvertisingHandler[] GetLoadedAvertisingHandlers()
    {
        if (instance == null)
        {
            return null;
        }
        
        // ToArray returns a new array, so a later handler reload does not change what the caller
        // holds.
        return instance._loadedHandlers.Values.ToArray();
    }
	//-----------------------------------------------------------------------------------------------------------------------------------------
	#endregion PUBLIC STATIC METHODS
	//-----------------------------------------------------------------------------------------------------------------------------------------
	
	
	//-----------------------------------------------------------------------------------------------------------------------------------------
	#region PRIVATE METHODS
	//-----------------------------------------------------------------------------------------------------------------------------------------
	protected override void Awake()
	{
	    base.Awake();
	    
        // Both settings events end in the same handler; only OnSettingsUpdated re-reads the
        // configuration, while both trigger caching and video setup.
        SettingsUpdateManager.OnSettingsUpdated += SettingsUpdateManager_OnSettingsUpdated;
        SettingsUpdateManager.OnSettingsNotUpdated += SettingsUpdateManager_OnSettingsNotUpdated;
        
        // Loaded here so _advertisingConfiguration is set before the settings handler or the
        // caching code read its fallbacks and rewards.
        InitializeAdvertisingConfiguration();
       
        _advertisingPointsToCache = SylatroConfiguration.ADVERTISINGMANAGER_ADVERTISING_POINTS_TO_CACHE;

        // Tears down any previously loaded handlers, then loads each candidate that reports it
        // should load.
        SetupAdvertisingHandlers();
    
	}
	
	private void Start()
	{
	    // Starts game_launch caching and the game_launch timeout timer when the manager starts.
	    CacheGameLaunchInterstitalForAllHandlers();
	}
	
	private void OnApplicationPause(bool didPause)
	{
	    // didPause false means the app is resuming. When IgnoreNextApplicaitonUnpause was called,
	    // that resume only clears the flag, so returning from a video does not lead to a relaunch
	    // interstitial.
	    if (didPause == false && _ignoreNextApplicationUnpause == false)
	    {
            // Example: with a frequency of 60 s and the last interstitial 90 s ago, 90 > 60, so
            // game_relaunch is requested; it still passes the enabled, paid-app, purchase and
            // install-delay checks in ShowInterstitialInternal.
            if (SettingsManager.AdvertisingShowGameRelaunchInterstitial && TimeSinceLastInterstitial > SettingsManager.AdvertisingInterstitialShowFrequency)
            {
                ShowInterstitial(AdvertisingPoint.game_relaunch);
            }
	    }
	    else if (didPause == false) { _ignoreNextApplicationUnpause = false; }
	}
	
	private string GetAdvertisingConfigurationFileText()
	{
	    try
	    {
	        // Resources.Load returns null when the asset is missing, so reading .text then throws;
	        // the catch logs the file name and rethrows, so the failure still reaches Awake or the
	        // settings refresh.
	        return Resources.Load<TextAsset>( SylatroConfiguration.ADVERTISINGMANAGER_CONFIGURATION_FILENAME ).text;
	    }
	    catch
	    {
	        Log.Error(this, "Error loading advertising configuration in resources folder named '{0}'", SylatroConfiguration.ADVERTISINGMANAGER_CONFIGURATION_FILENAME);
            throw;
	    }
	}
	
	private void InitializeAdvertisingConfiguration()
	{
	    string configurationJsonFileString = null;
	    
	    if (_advertisingConfiguration == null)
	    {
            // A configuration stored in PlayerPrefs under ADVERTISING_CONFIGURATION takes
            // precedence over the bundled file; an empty string counts as absent.
            configurationJsonFileString = PlayerPrefs.GetString( "ADVERTISING_CONFIGURATION", null );
                
            if (string.IsNullOrEmpty(configurationJsonFileString) == false)
            {
                _isUsingLocalAdvertisingConfiguration = false;
            }
            else
            {
                // Falls back to the bundled Resources asset, which throws if that asset is
                // missing.
                configurationJsonFileString = GetAdvertisingConfigurationFileText();
                _isUsingLocalAdvertisingConfiguration = true;
            }
	    }
	    else
	    {
            // Refresh path: a stored configuration is re-read and parsed each time. If none is
            // stored and the bundled file is already in use, the string stays null and the current
            // configuration is kept.
            var cachedAdvertisingConfigurationString = PlayerPrefs.GetString( "ADVERTISING_CONFIGURATION", null );
            if (string.IsNullOrEmpty(cachedAdvertisingConfigurationString) == false)
            {
                configurationJsonFileString = cachedAdvertisingConfigurationString;
            }
            else if (_isUsingLocalAdvertisingConfiguration == false)
	        {
                configurationJsonFileString = GetAdvertisingConfigurationFileText();
                _isUsingLocalAdvertisingConfiguration = true;
	        }
	    }
        
        // Only a string that was found replaces the configuration, so a refresh that finds nothing
        // never clears it.
        if (configurationJsonFileString != null)
        {
            _advertisingConfiguration = new AdvertisingConfiguration(configurationJsonFileString);
        }
	}
	
    private void SetupAdvertisingHandlers()
    {
        // Teardown comes first so that a handler for the same system is not added twice, which
        // Dictionary.Add would reject with an exception.
        CleanUpLoadedAdvertisingHandlers();
        LoadValidAdvertisingHandlers();
    }

    private void CleanUpLoadedAdvertisingHandlers()
    {
        _loadedHandlers.ForEach(h=>h.Value.Teardown());
        _loadedHandlers.Clear();
    }

    private void LoadValidAdvertisingHandlers()
    {
        // Handler candidates come from SylatroConfigurationAndroid; each one decides through
        // ShouldLoadHandler whether it is loaded.
        SylatroConfigurationAndroid.GetAdvertisingHandlers().ForEach(h=>TryLoadAdvertisingHandler(h));
    }
    
    private void TryLoadAdvertisingHandler(IAdvertisingHandler advertisingHandler)
    {
        if (advertisingHandler.ShouldLoadHandler)
        {
            Log.Debug(this, "Loading advertising handler of type {0} for system {1} (Interstitials: {2}, More Games: {3}, Video: {4})", advertisingHandler.GetType().Name, advertisingHandler.AdvertisingSystem, advertisingHandler.SupportsInterstitals, advertisingHandler.SupportsMoreGames, advertisingHandler.SupportsVideos);
            
            // Setup runs before the handler is stored; if a handler for the same system is already
            // present, Add throws after this handler has been set up.
            advertisingHandler.Setup();
            _loadedHandlers.Add(advertisingHandler.AdvertisingSystem, advertisingHandler);
        }
        else
        {
            Log.Debug(this, "Not loading advertising handler of type {0} for system {1}, it should not be loaded", advertisingHandler.GetType().Name, advertisingHandler.AdvertisingSystem);
        }
    }

    private void StartCacheAdvertisingPointsDelayed(AdvertisingPoint[] advertisingPointsToCache)
    {
        // Each call starts its own coroutine, so several settings events in quick succession
        // schedule several cache passes.
        StartCoroutine( CacheAdvertisingPointsDelayed(_cacheAdvertisingDelay, advertisingPointsToCache) );
    }
    
    private IEnumerator CacheAdvertisingPointsDelayed(float delay, AdvertisingPoint[] advertisingPointsToCache)
    {
        // WaitForSeconds uses scaled time, so a Time.timeScale of zero postpones the cache pass.
        yield return new WaitForSeconds(delay);
        CacheAdvertisingPoints(advertisingPointsToCache);
    }
    
    private void CacheAdvertisingPointsInterstitialFallbacks(AdvertisingPoint[] advertisingPointsToCache)
    {
        var primaryAdvertisingSystem = SettingsManager.AdvertisingSystemInterstitial;
        // Fallbacks are the loaded, interstitial-capable, cacheable handlers listed in the
        // configuration's fallbacks, excluding the primary system so it is not cached twice. The
        // query is lazy and is re-evaluated for each point in the outer loop.
        var fallbackAdvertisingHandlers = _loadedHandlers.Values.Where(i=>i.AdvertisingSystem != primaryAdvertisingSystem && i.ShouldLoadHandler && i.SupportsInterstitals && i.CanCacheInterstitials && _advertisingConfiguration.InterstitialAdvertisingSystemFallbacks.Contains(i.AdvertisingSystem));
        
        foreach(var advertisingPoint in advertisingPointsToCache)
        {
            foreach(var fallbackAdvertisingHandler in fallbackAdvertisingHandlers)
            {
                // Points that are already cached are skipped, so repeated cache passes do not
                // reload existing interstitials.
                if (fallbackAdvertisingHandler.HasCachedInterstitial(advertisingPoint) == false)
                {
                    Log.Debug(this, "Caching interstitial advertising point {0} with fallback advertising system {1}", advertisingPoint, fallbackAdvertisingHandler.AdvertisingSystem);
                    fallbackAdvertisingHandler.CacheInterstital(advertisingPoint);
                }
            }
        }   
    }

    private void CacheAdvertisingPoints(AdvertisingPoint[] advertisingPointsToCache)
    {
        // Both handlers are chosen from the current settings on every pass, so a change of ad
        // system takes effect on the next cache pass.
        var moreGamesAdvertisingHandler = GetSelectedMoreGamesAdvertisingHandler();
        var interstitialAdvertisingHandler = GetSelectedInterstitialAdvertisingHandler();
            
        //Caching of more games
        if (moreGamesAdvertisingHandler != null && 
            moreGamesAdvertisingHandler.CanCacheMoreGames && 
            moreGamesAdvertisingHandler.HasCachedMoreGames()==false &&
            advertisingPointsToCache.Contains(AdvertisingPoint.more_games))
        {
            // More games is cached only when more_games is among the requested points, the handler
            // can cache, and nothing is cached yet.
            Log.Debug(this, "Caching more games with advertising system {0}", moreGamesAdvertisingHandler.AdvertisingSystem);
            moreGamesAdvertisingHandler.CacheMoreGames();
        }
        
        //Caching of interstitial advertising points
        if (interstitialAdvertisingHandler != null)
        {
            // Handlers that cannot cache load interstitials at show time instead;
            // IsInterstitialAdvertisingSystemAndPointCached treats them as always ready.
            if (interstitialAdvertisingHandler.CanCacheInterstitials)
            {
                foreach(var advertisingPoint in advertisingPointsToCache)
                {
                    if (interstitialAdvertisingHandler.HasCachedInterstitial(advertisingPoint)==false)
                    {
                        Log.Debug(this, "Caching advertising point {0} with advertising system {1}", advertisingPoint, interstitialAdvertisingHandler.AdvertisingSystem);
                        interstitialAdvertisingHandler.CacheInterstital(advertisingPoint);
                    }
                }
            }
        }
        
        // Fallback systems are cached whether or not a primary handler exists, so fallback
        // interstitials can be ready when the primary is missing.
        if (_advertisingConfiguration.InterstitialAdvertisingSystemFallbacks.Length>0)
        {
            CacheAdvertisingPointsInterstitialFallbacks(advertisingPointsToCache);    
        }
    }
    
    #region Event Handlers

    private void TryCacheAdvertisingPoint(AdvertisingPoint advertisingPoint)
    {
        // Only points listed in the configured cache array are re-cached after a show; other
        // points are loaded on demand only.
        if (ShouldCacheAdvertisingPoint(advertisingPoint))
        {
         StartCacheAdvertisingPointsDelayed( new AdvertisingPoint[] { advertisingPoint } );
        }
    }
    
    private bool ShouldCacheAdvertisingPoint(AdvertisingPoint advertisingPoint)
    {
        // Linear scan of the configured points; an empty array means nothing is re-cached.
        foreach (AdvertisingPoint cacheAdvertisingPoint in _advertisingPointsToCache)
        {
            if (advertisingPoint == cacheAdvertisingPoint)
            {
                return true;
            }
        }
        
        return false;
    }

    private void SettingsUpdateManager_OnSettingsUpdated()
    {
        SettingsUpdateManager_OnSettingsUpdated(true);
    }
    
    private void SettingsUpdateManager_OnSettingsNotUpdated()
    {
        SettingsUpdateManager_OnSettingsUpdated(false);
    }
    
    private void SettingsUpdateManager_OnSettingsUpdated(bool success)
    {
        // Only a successful update re-reads the configuration; a failed update keeps the current
        // one but still schedules caching.
        if (success)
        {
            InitializeAdvertisingConfiguration();
        }
        
        // When ads are disabled, every handler turns off its ads, yet more games is still cached
        // if it is in the cache list, because more games is not gated by AdvertisingEnabled.
        if (SettingsManager.AdvertisingEnabled)
        {
            StartCacheAdvertisingPointsDelayed( _advertisingPointsToCache );
        }
        else
        {
            HideAdvertising();
            TryCacheAdvertisingPoint(AdvertisingPoint.more_games);
        }
        
        // Runs on every settings event, so the handler named by the current video setting gets its
        // SetupForVideos call here.
        InitializeConfiguredVideoAdvertisingSystem();
    }

    #endregion Event Handlers

    #region Advertising Management

    private void InitializeConfiguredVideoAdvertisingSystem()
    {
        var advertisingHandler = GetSelectedVideoAdvertisingHandler();
        if (advertisingHandler != null)
        {
            advertisingHandler.SetupForVideos();
        }
    }

    #region Interstitial
    
    private bool ShowInterstitialInternal( AdvertisingPoint advertisingPoint, bool force=false)
    {
        // Disabled ads also trigger HideAdvertising, which turns off ads on every loaded handler.
        if( !force && !SettingsManager.AdvertisingEnabled )
        {
            HideAdvertising();
            return false;
        }
        
        if( !force && SettingsManager.IsPaidApp )
        {
            return false;
        }

        if( force )
        {
            // float.MinValue makes TimeSinceLastInterstitial about 3.4e38, so the frequency check
            // in ShowInterstitialInternalImmediately passes; for example, 10 minus -3.4e38 is
            // still roughly 3.4e38.
            _lastInterstitialShowTime = float.MinValue;
        }

        // No interstitial is shown while a purchase is processing, even with force.
        if( SingletonMonoBehaviour<PurchaseManager>.instance.IsProcessing )
        {
            return false;
        }

        return ShowInterstitialInternalImmediately(advertisingPoint);
    }

    private bool IsAllowedToShowInterstitial()
    {
        // Unlike ShowInterstitialInternal, a purchase that is only loading products in the
        // background does not block the show here.
        return SettingsManager.AdvertisingEnabled
                && !SettingsManager.IsPaidApp
                && (SingletonMonoBehaviour<PurchaseManager>.instance.IsProcessing == false || SingletonMonoBehaviour<PurchaseManager>.instance.IsBackgroundLoadingProducts);
    }

	private bool ShowInterstitialAfterCachedInternal(	AdvertisingPoint advertisingPoint, 
																	Action callback)
	{
		if( IsAllowedToShowInterstitial() == false )
		{
			return false;
		}
		
		// Whether the primary handler can cache decides between the waiting path and an immediate
		// show.
		bool supportsCaching = SelectedInterstitialAdvertisingHandlerSupportsCaching();
		
		if( supportsCaching)
		{
	        Log.Debug(this,  "ShowInterstitialAfterCached(): Showing interstitial using advertising system {0} once advertising point {1} is cached", SettingsManager.AdvertisingSystemInterstitial, advertisingPoint);
		
	        // Requests caching of just this point with no delay before polling begins.
	        CacheAdvertisingPoints( new AdvertisingPoint[] { advertisingPoint } );
		    StartCoroutine( ShowInterstitialAfterCachedCoroutine(advertisingPoint, callback));
		}
		else
		{
	        Log.Debug(this,  "ShowInterstitialAfterCached(): Interstitial caching not supported for advertising system {0}, showing interstitial for advertising point {1} immediately", SettingsManager.AdvertisingSystemInterstitial, advertisingPoint);
	        
	        // The result of the immediate show is ignored; the callback still runs and the method
	        // still returns true.
	        ShowInterstitialInternalImmediately(advertisingPoint);
		    ActionUtils.TryCall(callback);
		}

        return true;
    }
	
	private IEnumerator ShowInterstitialAfterCachedCoroutine(	AdvertisingPoint advertisingPoint, 
																Action callback)
	{
	    // Real-time stopwatch, so the timeout is measured in wall-clock seconds regardless of the
	    // game's time scale.
	    Stopwatch sw = Stopwatch.StartNew();
	    
	    while( IsAllowedToShowInterstitial()
	            && sw.GetElapsedTime( TimeType.RealTime ) < SettingsManager.AdvertisingInterstitialCacheTimeout 
                && GameLaunchTimerExceededTimeout( advertisingPoint ) == false )
    	{
    	    // Polls every 0.05 s while interstitials stay allowed, the cache timeout has not
    	    // elapsed and, for game_launch, the startup timer is still running. With a 3 s timeout
    	    // and normal time scale, that is about 60 checks at most.
    	    yield return new WaitForSeconds( 0.05f );
    	    
    	    if (IsInterstitialAdvertisingSystemAndPointCached(advertisingPoint) == false)
    	    {
    	        continue;
    	    }
    	    
    	    Log.Debug(this,  "ShowInterstitialAfterCached(): Cached advertising point {0} for system {1} after {2} seconds, displaying NOW", advertisingPoint, SettingsManager.AdvertisingSystemInterstitial, sw.GetElapsedTime( TimeType.RealTime ));
            // Goes through the public ShowInterstitial, so the enabled, paid-app and purchase
            // checks run again along with the install-delay and frequency checks; the callback
            // runs whether or not an ad appeared.
            ShowInterstitial(advertisingPoint);
		    ActionUtils.TryCall(callback);
		    
		    yield break;
    	}
    	
    	// Tells a timeout apart from a cancellation for logging only; both paths end the same way.
    	if( IsAllowedToShowInterstitial() == true )
    	{
    	    Log.Debug(this,  "ShowInterstitialAfterCached(): Timed out after {0} seconds while trying to cache advertising point {1} for advertising system {2}", SettingsManager.AdvertisingInterstitialCacheTimeout, advertisingPoint, SettingsManager.AdvertisingSystemInterstitial);
    	}
    	else
    	{
    	    Log.Debug(this,  "ShowInterstitialAfterCached(): Cancelled display of advertising point {0} for advertising system {1} because interstitials are not allowed", advertisingPoint, SettingsManager.AdvertisingSystemInterstitial);
    	}
    	
    	TryTurnOffGameLaunchInterstitialTimer(advertisingPoint); //Turn off timer if the game_launch point was what we were processing
    	// Each coroutine invokes the callback once, either right after a show attempt or here.
    	ActionUtils.TryCall(callback);
	}
	
	private bool IsInterstitialAdvertisingSystemAndPointCached(AdvertisingPoint advertisingPoint)
	{
        var interstitialAdvertisingHandler = GetSelectedInterstitialAdvertisingHandler();
        
        if (interstitialAdvertisingHandler != null && interstitialAdvertisingHandler.CanCacheInterstitials)
        {
            return interstitialAdvertisingHandler.HasCachedInterstitial(advertisingPoint);
	    }

        // With no selected handler, or one that cannot cache, the point counts as ready, so the
        // coroutine stops waiting on its first poll.
        return true;
	}
	
	private void CacheGameLaunchInterstitalForAllHandlers()
	{
	    //Hacky way to create a timer that matches the time length of the InterstitialCacheTimeout without wrapping the timer or creating an intermediary step.
	    _gameLaunchInterstitialCacheTimer = Timer.StartNew(SettingsManager.AdvertisingInterstitialCacheTimeout);
	    
	    // Every loaded interstitial handler that can cache is asked for game_launch, not only the
	    // primary, so a fallback can serve the first interstitial.
	    foreach ( var handler in _loadedHandlers )
	    {
	        if ( handler.Value.SupportsInterstitals &&
	            handler.Value.CanCacheInterstitials &&
	            handler.Value.HasCachedInterstitial(AdvertisingPoint.game_launch) == false )
	        {
                handler.Value.CacheInterstital(AdvertisingPoint.game_launch);
	        }
	    }
	}
	
	private void TryTurnOffGameLaunchInterstitialTimer(AdvertisingPoint advertisingPoint)
	{
	    if (advertisingPoint == AdvertisingPoint.game_launch)
	    {
	        // Once the timer is cleared, later game_launch requests wait only on the stopwatch
	        // timeout.
	        _gameLaunchInterstitialCacheTimer = null;
	    }
	}
	
	private bool GameLaunchTimerExceededTimeout(AdvertisingPoint advertisingPoint)
	{
	    if (advertisingPoint != AdvertisingPoint.game_launch)
	    {
	        return false;
	    }
	    
	    if (_gameLaunchInterstitialCacheTimer != null)
        {
            // The timer runs from Start, so with a 3 s timeout, a game_launch request made 2 s
            // after start can wait only about 1 s more.
            return _gameLaunchInterstitialCacheTimer.IsFinished( TimeType.RealTime );
        }

	    return false;
	}
	
	private float TimeSinceLastInterstitial
	{
	    get
	    {
	        // The field starts at 0, so until the first interstitial this is the time since
	        // startup. Example: with a frequency of 60 s, a non-game_launch interstitial requested
	        // 30 s after startup is refused with 30 s left.
	        return Time.realtimeSinceStartup - _lastInterstitialShowTime;
	    }
	}
	
	private void ResetInterstitialShowTimer()
	{
		// Called just before a handler is asked to show, whether or not that show succeeds.
		_lastInterstitialShowTime = Time.realtimeSinceStartup;
	}
	
	private bool AdDelayFromInstallHasExpired()
	{
	    // Check to see if the time to show ads based on show delay (from install) has expired
        int showAdsDateMustGoPastSeconds = EvlanixMath.DateTimeToUTCSeconds(SettingsManager.InstalledDate.AddSeconds(SettingsManager.AdvertisingInterstitialDelayFromGameInstall));
        // Example: with a delay of 86400 s, ads start only once the current UTC seconds exceed the
        // install time plus one day; equal values still count as not expired.
        if (showAdsDateMustGoPastSeconds < EvlanixMath.GetUTCNowSeconds())
        {
            return true;
        }
        
	    return false;
	}
	
	private bool ShowInterstitialInternalImmediately(AdvertisingPoint advertisingPoint)
	{
		// The install delay applies to every point, including game_launch and forced shows.
		if (!AdDelayFromInstallHasExpired())
		{
		    Log.Debug(   this, 
                        "Not displaying Interstitial Advertising for {0} because of delay({1} seconds) in advertising from game install({2}) and it is currently({3})", 
                        advertisingPoint,  
                        SettingsManager.AdvertisingInterstitialDelayFromGameInstall,
                        SettingsManager.InstalledDate,
                        EvlanixMath.UTCSecondsToDateTime(EvlanixMath.GetUTCNowSeconds()));

			return false;
		}

		// Check to see if the time to show ads based on show frequency has expired but only when NOT going to the game_launch ad point
        if( advertisingPoint != AdvertisingPoint.game_launch && TimeSinceLastInterstitial < SettingsManager.AdvertisingInterstitialShowFrequency )
        {
    	    Log.Debug(  this, 
                        "Not displaying Interstitial Advertising for {0} because {1} seconds are left in the show frequency", 
                        advertisingPoint,  
                        SettingsManager.AdvertisingInterstitialShowFrequency - TimeSinceLastInterstitial);
    	    return false;
		}
		
        // Loop through both the selected advertising system and all its fallback systems if there are any and attempt to display an interstitial
		bool usingPrimaryAdvertisingSystem = true;
		// The primary comes first, then the fallbacks in configuration order; systems with no
		// loaded interstitial-capable handler are left out.
		var advertisingHandlers = GetSelectedAndFallbackInterstitialAdvertisingHandlers();
		var couldShowInterstitial = false;
		
		foreach (var advertisingHandler in advertisingHandlers)
		{
		    // Handlers that cannot cache are tried directly; a cacheable handler without this
		    // point cached is skipped in favour of the next one.
		    if (advertisingHandler.CanCacheInterstitials && advertisingHandler.HasCachedInterstitial(advertisingPoint) == false)
		    {
    		    Log.Debug(this, "Not Showing interstitial for advertising point {0}, using {1} advertising system {2}, no interstitial is cached!", advertisingPoint, usingPrimaryAdvertisingSystem ? "primary" : "fallback", advertisingHandler.AdvertisingSystem);
                continue;
		    }
		    
		    // game_launch resets the frequency timer only when
		    // GameLaunchInterstialAffectsShowFrequency is set; every other point always resets it.
		    var shouldResetInterstitialShowTimer = advertisingPoint != AdvertisingPoint.game_launch || SettingsManager.GameLaunchInterstialAffectsShowFrequency;
		    if (shouldResetInterstitialShowTimer)
            {
                ResetInterstitialShowTimer();
            }
            
            Log.Debug(this, "Showing interstitial for advertising point {0}, using {1} advertising system: {2}, reset show timer: {3}", advertisingPoint, usingPrimaryAdvertisingSystem ? "primary" : "fallback", advertisingHandler.AdvertisingSystem, shouldResetInterstitialShowTimer);

            ActionUtils.TryCall(OnBeforeShowAdvertisement, AdvertisementType.Interstitial);
			ActionUtils.TryCall(SylatroEvent.OnBeforeManualApplicationPause);

		    // The first handler that reaches this line decides the result; a false return is not
		    // retried with later handlers.
		    couldShowInterstitial = advertisingHandler.ShowInterstitial(advertisingPoint);
            // Schedules a delayed re-cache of this point if it is in the cache list.
            TryCacheAdvertisingPoint(advertisingPoint);
            
            return couldShowInterstitial;
		}
		
		Log.Debug(this, "Unable to show interstitial for advertising point: {0}, no handler found", advertisingPoint);
        return false;
    }
	#endregion Interstitial

    private bool IsVideoAvailableInternal(AdvertisingPoint advertisingPoint)
    {
        if (Application.isEditor)
        {
            // In the editor, videos report as available only while _editorOnlyVideoShowCount is
            // below 5.
            return _editorOnlyVideoShowCount < 5;
        }
        
        return SelectedVideoAdvertisingHandlerIsVideoAdvertisingAvailable(advertisingPoint);
    }

    int _editorOnlyVideoShowCount;
	private void ShowVideoInternal(AdvertisingPoint advertisingPoint, Action<ShowVideoResult, RewardItem> callback)
    {
        // Counts every call, including failed ones, so five editor attempts use up editor
        // availability.
        _editorOnlyVideoShowCount++;
        
        var advertisingHandler = GetSelectedVideoAdvertisingHandler();
                
        if (advertisingHandler != null && advertisingHandler.IsVideoAvailable(advertisingPoint))
        {
            // The static fields tie this request to the completion callback; a new request before
            // completion overwrites them.
            _showVideoCallback = callback;
            _showVideoRewardItem = _advertisingConfiguration.GetVideoRewardItem(advertisingPoint);
            ActionUtils.TryCall(OnBeforeShowAdvertisement, AdvertisementType.Video);
            ActionUtils.TryCall(SylatroEvent.OnBeforeManualApplicationPause);
            
            Log.Debug(this, "Showing video using advertising system {0} at advertising point {1} with a reward of {2}", advertisingHandler.AdvertisingSystem, advertisingPoint, _showVideoRewardItem == null ? "null" : _showVideoRewardItem.Key);
            // Makes the resume after the video skip the relaunch interstitial check.
            IgnoreNextApplicaitonUnpause();
            
            LogVideoView(advertisingHandler, advertisingPoint, _showVideoRewardItem);
            
            // The handler reports back through ProcessRewardItemForShowingVideoAndNotify, which
            // replaces the handler's reward argument with the configured reward.
            advertisingHandler.ShowVideo(advertisingPoint, ProcessRewardItemForShowingVideoAndNotify);
        }
        else
        {
            if (advertisingHandler == null)
            {
                Log.Debug(this, "Unable to show video, no handler found");
            }
            else
            {
                Log.Debug(this, "Unable to show video, video is unavailable");   
            }
            // Failure is reported right away with no reward.
            ActionUtils.TryCall(callback, ShowVideoResult.Failed, null);
        }
	}
	
    private void LogVideoView(IAdvertisingHandler advertisingHandler, AdvertisingPoint advertisingPoint, RewardItem rewardItem)
    {
        var eventData = new Dictionary<string, object>();
        eventData.Add("AdvertisingSystem", advertisingHandler.AdvertisingSystem.ToString());
        eventData.Add("AdvertisingPoint", advertisingPoint.ToString());
        eventData.Add("RewardItem", rewardItem==null ? "none" : rewardItem.Key);
        if (MenuPageManager.instance != null)
        {
            // Current menu details are merged into the event data when a menu manager exists.
            eventData.AddRange( MenuPageManager.GetCurrentMenuDetails() );
        }
        AnalyticsManager.LogEvent("Show Video", eventData);
    }

    private void ProcessRewardItemForShowingVideoAndNotify(ShowVideoResult result, RewardItem rewardItem)
    {
        // The handler's reward argument is discarded; only the reward stored when the video
        // started can be granted.
        rewardItem = null;
        
        if (result == ShowVideoResult.Success && _showVideoRewardItem != null)
        {
            rewardItem = _showVideoRewardItem;
            // The reward is consumed here, on Success only, before the caller receives it.
            rewardItem.Consume();
        }

        // The field is cleared before invoking the callback, so a callback that starts another
        // video keeps its newly stored callback.
        var copyOfShowVideoCallback = _showVideoCallback;
        _showVideoCallback = null;
        ActionUtils.TryCall(copyOfShowVideoCallback, result, rewardItem);
    }

    private bool ShowMoreGamesInternal()
    {
        var advertisingHandler = GetSelectedMoreGamesAdvertisingHandler();
        
        if (advertisingHandler != null)
        {
            ActionUtils.TryCall(OnBeforeShowAdvertisement, AdvertisementType.MoreGames);
			ActionUtils.TryCall(SylatroEvent.OnBeforeManualApplicationPause);
            
            Log.Debug(this, "Showing more games for advertising point: {0}, using advertising system: {1}", AdvertisingPoint.more_games, advertisingHandler.AdvertisingSystem);
            
            advertisingHandler.ShowMoreGames();
            // More games is shown without the enabled or paid-app checks; afterwards the point is
            // re-cached if it is listed.
            TryCacheAdvertisingPoint(AdvertisingPoint.more_games);
            
            return true;
        }
        
        Log.Debug(this, "Unable to show more games for advertising point: {0}, no handler found", AdvertisingPoint.more_games);
        return false;
    }

	private bool SelectedInterstitialAdvertisingHandlerSupportsCaching()
	{
        var advertisingHandler = GetSelectedInterstitialAdvertisingHandler();
        
        if (advertisingHandler != null)
        {
            return advertisingHandler.CanCacheInterstitials;
        }
        
        return false;
	}

    private void HideAdvertisingInternal()
    {
        foreach(var loadedHandler in _loadedHandlers)
        {
            // Every loaded handler is turned off, not only the selected ones.
            loadedHandler.Value.TurnOffAdvertising();
        }
    }

    private List<IAdvertisingHandler> GetSelectedAndFallbackInterstitialAdvertisingHandlers()
    {
        var ahs = new List<IAdvertisingHandler>();
        
        //Primary
        var advertisingHandler = GetSelectedInterstitialAdvertisingHandler();
        if (advertisingHandler != null)
        {
            ahs.Add(advertisingHandler);
        }
        
        //Fallbacks
        if (_advertisingConfiguration.InterstitialAdvertisingSystemFallbacks.Length > 0)
        {
            foreach(var fallbackId in _advertisingConfiguration.InterstitialAdvertisingSystemFallbacks)
            {
                advertisingHandler = GetInterstitialAdvertisingHandlerForAdvertisingSystem(fallbackId);
                if (advertisingHandler != null)
                {
                    ahs.Add(advertisingHandler);
                }
            }
        }
        
        return ahs;
    }
    
    private IAdvertisingHandler GetSelectedInterstitialAdvertisingHandler()
    {
       return GetInterstitialAdvertisingHandlerForAdvertisingSystem(SettingsManager.AdvertisingSystemInterstitial);
    }
    
    private IAdvertisingHandler GetInterstitialAdvertisingHandlerForAdvertisingSystem(AdvertisingSystem advertisingSystem)
    {
        IAdvertisingHandler ah = null;
        if (_loadedHandlers.TryGetValue(advertisingSystem, out ah))
        {
            // A loaded handler without interstitial support is treated as absent.
            if ( ah != null && ah.SupportsInterstitals )
            {
                return ah;
            }
            
            return null;
        }
        
        return null;
    }
    
    private IAdvertisingHandler GetSelectedVideoAdvertisingHandler()
    {
        IAdvertisingHandler ah = null;
        // Uses the video system from settings; a loaded handler without video support is treated
        // as absent.
        if (_loadedHandlers.TryGetValue(SettingsManager.AdvertisingSystemVideo, out ah))
        {
            if ( ah != null && ah.SupportsVideos )
            {
                return ah;
            }
            return null;
        }
        
        return null;
    }
    
    private IAdvertisingHandler GetSelectedMoreGamesAdvertisingHandler()
    {
        IAdvertisingHandler ah = null;
        // Uses the AdvertisingSystemMoreScreen setting; a loaded handler without more-games
        // support is treated as absent.
        if (_loadedHandlers.TryGetValue(SettingsManager.AdvertisingSystemMoreScreen, out ah))
        {
            if ( ah != null && ah.SupportsMoreGames )
            {
                return ah;
            }
            return null;
        }
        
        return null;
    }
    
	private bool SelectedVideoAdvertisingHandlerIsVideoAdvertisingAvailable(AdvertisingPoint advertisingPoint)
	{
	    var ah = GetSelectedVideoAdvertisingHandler();
		// No selected video handler means no video is available.
		return ah == null ? false : ah.IsVideoAvailable(advertisingPoint);
	}
	#endregion Advertising Management
	
    #region ISylatroInitialize Methods
    
    public OpenClikManager	GetPrefabOpenClik()
    {
        // Returns the prefab assigned to the public field, which is null if none was assigned.
        return _prefabOpenClik;
    }
    
    public T InstantiteAdManagerType<T>() where T : MonoBehaviour
    {
        // Creates a GameObject named after the component type and attaches a new instance of it.
        var gameObject = new GameObject(typeof(T).Name);
		var instantiatedObject = gameObject.AddComponent<T>();
        // Parented under the manager's transform, so ad components sit beneath it in the
        // hierarchy.
        instantiatedObject.transform.parent = AdvertisingManager.instance.transform;
        DontDestroyOnLoad(instantiatedObject);
		return instantiatedObject;
    }
    
    public T InstantiteAdManagerPrefab<T>(T prefab) where T : MonoBehaviour
    {
		T instantiatedObject = (T)Instantiate( prefab );
        // Instantiate appends "(Clone)" to the name, so the prefab's name is restored.
        instantiatedObject.name = prefab.name;
        instantiatedObject.transform.parent = AdvertisingManager.instance.transform;
        DontDestroyOnLoad(instantiatedObject);
		return instantiatedObject;
    }
    
    #endregion ISylatroInitialize Methods
	//-----------------------------------------------------------------------------------------------------------------------------------------
	#endregion PRIVATE METHODS
	//-----------------------------------------------------------------------------------------------------------------------------------------
}
