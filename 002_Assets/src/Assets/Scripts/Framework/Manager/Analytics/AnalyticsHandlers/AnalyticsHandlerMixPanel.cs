/*
 * Sends events and super properties to MixPanel through MixPanelManager, after deciding whether
 * MixPanel stays on for this user. The decision is a three-state flag: undecided (treated as
 * enabled), on, or off. It is read from the stored MIXPANEL_ENABLED setting, and a country
 * blacklist can switch it off. The constructor tries once; if that does not decide, it waits for
 * the first settings update. A failed update, or a pause while still undecided, enables MixPanel
 * permanently. Enabling flushes cached data; disabling destroys the MixPanelManager instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class AnalyticsHandlerMixPanel: IAnalyticsHandler
{
    #region Private Vars
    private const bool CACHE_EVENTS = true;

    private bool _hasInitialized;

    /// <summary>
    /// Null means undecided. Once a TryDetermineIfMixPanelEnabled call ends with a value, later
    /// calls return at once and keep it.
    /// </summary>
    private bool? _mixPanelEnabled;
    #endregion

    #region Constructors
    public AnalyticsHandlerMixPanel()
    {
        // This subscription lasts for the object's lifetime. The settings subscriptions below are
        // one-shot and are made only when the stored setting did not decide. If no MixPanelManager
        // instance exists yet, this first check skips the country test and the reinitialise step.
        SylatroEvent.OnBeforeManualApplicationPause += SylatroEvent_OnBeforeManualApplicationPause;

        //Interested in when settings are updated or are unable to update
        if (!TryDetermineIfMixPanelEnabled(false)) {
            SettingsUpdateManager.OnSettingsUpdated += SettingsUpdateManager_OnSettingsUpdated;
            SettingsUpdateManager.OnSettingsNotUpdated += SettingsUpdateManager_OnSettingsNotUpdated;
        }
    }
    #endregion

    #region Event Handlers
    private void SettingsUpdateManager_OnSettingsUpdated()
    {
        SettingsUpdateManager_OnSettingsUpdatedOrNotUpdated(true);
    }

    private void SettingsUpdateManager_OnSettingsNotUpdated()
    {
        SettingsUpdateManager_OnSettingsUpdatedOrNotUpdated(false);
    }

    private void SettingsUpdateManager_OnSettingsUpdatedOrNotUpdated(bool success)
    {
        SettingsUpdateManager.OnSettingsUpdated -= SettingsUpdateManager_OnSettingsUpdated;
        SettingsUpdateManager.OnSettingsNotUpdated -= SettingsUpdateManager_OnSettingsNotUpdated;

        // A successful update that still leaves the state undecided, for instance because the
        // country is UNKNOWN, stays undecided until the pause check. Only a failed update with no
        // answer forces the permanent enable here.
        if (!TryDetermineIfMixPanelEnabled(true) && !success) {
            Log.Debug(this, "Unable to determine MixPanel enabled state and settings update failed, defaulting to permanently enabled state");
            SetMixPanelPermanentEnabledStateAndDestroyInstance(true); //Failed to update and no previous state, force it to enable permanently
            ReinitializeMixPanelManager(true);
        }
    }
    #endregion

    #region Private Methods
    private void SetMixPanelPermanentEnabledStateAndDestroyInstance(bool enabled)
    {
        _mixPanelEnabled = enabled;
        // Persisting 1 or 0 lets the next construction decide straight from settings.
        SettingsManager.SetInt("MIXPANEL_ENABLED", enabled ? 1 : 0);

        if (enabled) {
            // Clearing the blacklist keeps a later country test from switching a permanent enable
            // back off.
            SettingsManager.SetString("MIXPANEL_COUNTRY_BLACKLIST", string.Empty);
        }

        if (!enabled) {
            MixPanelManager.DestroyInstance();
        }
    }

    private bool TryDetermineIfMixPanelEnabled(bool flushInBackground)
    {
        if (_mixPanelEnabled != null) {
            return true;
        }

        // -1 is the default for a missing setting. Any value other than 1 or 0 leaves the state
        // undecided.
        int mixPanelEnabled = SettingsManager.GetInt("MIXPANEL_ENABLED", -1);
        if (mixPanelEnabled == 1) {
            Log.Debug(this, "MixPanel is enabled in settings");
            _mixPanelEnabled = true;
        } else if (mixPanelEnabled == 0) {
            Log.Debug(this, "MixPanel is disabled in settings, destroying instance if it exists");
            SetMixPanelPermanentEnabledStateAndDestroyInstance(false);
        }

        string countryBlacklist = SettingsManager.GetString("MIXPANEL_COUNTRY_BLACKLIST");
        // The country test runs only while not disabled, with an instance to read the Country
        // super property from, and with a non-empty blacklist.
        if (MixPanelEnabled && MixPanelManager.Instance != null && !string.IsNullOrEmpty(countryBlacklist)) {
            object country = MixPanelManager.Instance.GetSuperProperty("Country");
            // A missing or empty Country becomes an empty string, which is compared against the
            // list rather than treated as UNKNOWN.
            string currentCountry = (country == null || string.IsNullOrEmpty((string) country)) ? string.Empty : ((string) country).ToUpper();
            if (currentCountry == "UNKNOWN") { //Is not determined yet
                Log.Debug(this, "Unable to determine MixPanel country blacklist match, country is unknown");
                // An UNKNOWN country resets the state to undecided even if the stored setting just
                // said 1, so the check is retried later.
                _mixPanelEnabled = null;
            } else {
                // Example: if the uppercased list yields DE and FR, a Country of "fr" becomes FR
                // and matches. MixPanel is then switched off, destroyed and persisted as 0.
                List<string> blacklistedCountryCodes = countryBlacklist.ToUpper().SplitByComma().ToList();
                Log.Debug(this, "Comparing MixPanel country of {0} against the country blacklist {1}", currentCountry, blacklistedCountryCodes.ToStringEx());
                if (blacklistedCountryCodes.Contains(currentCountry)) {
                    Log.Debug(this, "Disabling MixPanel because the users country {0} exists in the country blacklist", currentCountry);
                    SetMixPanelPermanentEnabledStateAndDestroyInstance(false);
                } else {
                    Log.Debug(this, "Users country was not found in the blacklist");
                }
            }
        }

        //Re initialize MixPanel manager because things like AutoFlushCache and CacheEvents are turned off
        if (_mixPanelEnabled != null && _mixPanelEnabled.Value) {
            // Only a confirmed enable reaches this call. It turns caching and auto-flush on and
            // flushes whatever was held back.
            ReinitializeMixPanelManager(flushInBackground);
        }

        return _mixPanelEnabled != null;
    }

    private void PerformPrePauseLastEnabledCheck(bool flushInBackground)
    {
        if (_mixPanelEnabled != null) {
            return;
        }

        Log.Debug(this, "The MixPanel enabled state is still unknown at application pause, performing last check before defaulting to permanently enabled state");
        TryDetermineIfMixPanelEnabled(flushInBackground);

        // An off result skips the whole block. A still-undecided result becomes a permanent
        // enable, because the pause is the last chance to decide; auto-flush is then switched on
        // and everything is sent.
        if (MixPanelEnabled) {
            if (_mixPanelEnabled == null) {
                Log.Debug(this, "Unable to determine MixPanel enabled state after final check on pause, defaulting to permanently enabled state");
                SetMixPanelPermanentEnabledStateAndDestroyInstance(true);  //Could not determine enabled state this is our last chance, lets just enable it forever
            }

            if (MixPanelManager.Instance != null) {
                MixPanelManager.Instance.AutoFlushCache = true;
                MixPanelManager.Instance.Flush(flushInBackground); //Manually flush everything
            }
        }
    }

    private void ReinitializeMixPanelManager(bool flushInBackground)
    {
        if (MixPanelManager.Instance != null) {
            MixPanelManager.Instance.CacheEvents = CACHE_EVENTS;
            MixPanelManager.Instance.AutoFlushCache = true;
            MixPanelManager.Instance.Flush(flushInBackground);
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Undecided counts as enabled, so events and super properties keep flowing to MixPanelManager
    /// while the decision is pending.
    /// </summary>
    private bool MixPanelEnabled
    {
        get
        {
            return _mixPanelEnabled ?? true;
        }
    }

    public AnalyticsSystem AnalyticsSystem
    {
        get
        {
            return AnalyticsSystem.MixPanel;
        }
    }

    public bool SupportsSuperProperties
    {
        get
        {
            return true;
        }
    }

    public void Setup()
    {
        if (!MixPanelEnabled) {
            Log.Debug(this, "Not initializing MixPanel as it has been disabled by settings");
            return;
        }

        // Prevents a second CreateInstance and stops the log forwarding handlers below from being
        // added twice.
        if (_hasInitialized) {
            Log.Debug(this, "Already initialized");
            return;
        }

        string mixPanelAPIKey = UnityEngine.Debug.isDebugBuild ? "YOUR_MIXPANEL_DEVELOPMENT_TOKEN" : "YOUR_MIXPANEL_PRODUCTION_TOKEN";
        if (UnityEngine.Debug.isDebugBuild) {
            Log.Debug(this, "Initializing MixPanel with development API Token");
        } else {
            Log.Debug(this, "Initializing MixPanel with production API Token");
        }

        MixPanelManager.OnLogDebug += (message) => { Log.Debug(MixPanelManager.Instance, message); };
        MixPanelManager.OnLogWarning += (message) => { Log.Warning(MixPanelManager.Instance, message); };
        MixPanelManager.OnLogError += (message) => { Log.Error(MixPanelManager.Instance, message); };

        bool autoFlushCache = !_mixPanelEnabled.HasValue ? true : true;    //Buffered events cannot be sent with iOS_Lib, only updated properties
        bool forceNonBufferSendingOfDataOnly = _mixPanelEnabled != null; //This allows us to avoid caching updated properties until we determine the MixPanel enabled status.
        MixPanelManager.CreateInstance(mixPanelAPIKey, CACHE_EVENTS, autoFlushCache, UnityEngine.Debug.isDebugBuild);
        // Parents the MixPanelManager object under the AnalyticsManager's GameObject, so
        // AnalyticsManager.instance must exist when Setup runs.
        MixPanelManager.Instance.transform.parent = AnalyticsManager.instance.transform;

        _hasInitialized = true;
    }

    public void Teardown()
    {

    }

    public void SetSuperProperty(string key, object value)
    {
        if (!MixPanelEnabled) {
            return;
        }

        MixPanelManager.Instance.SetSuperProperty(key, value);
    }

    public void RemoveSuperProperty(string key)
    {
        if (!MixPanelEnabled) {
            return;
        }

        MixPanelManager.Instance.RemoveSuperProperty(key);
    }

    public void StartSession()
    {

    }

    public void EndSession()
    {
        if (!MixPanelEnabled) {
            return;
        }

        // AnalyticsManager calls EndSession on pause. While undecided, the last check runs here
        // with a foreground flush, whereas the pre-pause event handler flushes in the background.
        if (_mixPanelEnabled == null) {
            PerformPrePauseLastEnabledCheck(false);
        }
    }

    private void SylatroEvent_OnBeforeManualApplicationPause()
    {
        // If undecided, the final check runs with a background flush. If decided and enabled, it
        // only flushes in the background. If disabled, nothing happens.
        if (_mixPanelEnabled == null) {
            Log.Debug(this, "Flushing MixPanel in the background before a advertisement show");
            PerformPrePauseLastEnabledCheck(true);
        } else if (MixPanelEnabled && MixPanelManager.Instance != null) {
            Log.Debug(this, "Flushing MixPanel in the background before a advertisement show");
            MixPanelManager.Instance.Flush(true);
        }
    }

    public void LogEvent(string eventName)
    {
        if (!MixPanelEnabled) {
            return;
        }

        MixPanelManager.Instance.LogEvent(eventName);
    }

    public void LogEvent(string eventName, Dictionary<string, object> parameters)
    {
        if (!MixPanelEnabled) {
            return;
        }

        MixPanelManager.Instance.LogEvent(eventName, parameters);
    }

    public void LogTimedEventStart(string eventName)
    {

    }

    public void LogTimedEventStart(string eventName, Dictionary<string, object> parameters)
    {

    }

    public void LogTimedEventEnd(string eventName)
    {

    }

    public void LogTimedEventEnd(string eventName, Dictionary<string, object> parameters)
    {

    }
    #endregion
}
