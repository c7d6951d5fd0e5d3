/*
 * Keeps an in-memory, string-keyed store of typed settings that every getter and setter goes
 * through, backed by a storage handler chosen for the platform. Awake loads the store from that
 * handler, registers a merge callback for external updates, and hooks remote setting updates to
 * Save. Mutators only raise IsDirty, and Save, pausing and quitting write the serialized store
 * back. A read that misses in memory falls through to PlayerPrefs on the foreground thread and is
 * migrated into the store. The rest builds site links and exposes named settings with defaults,
 * several of which combine other settings.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ZensaLor;

/// <summary>
/// A class to store and access persistent game settings.
/// 
/// Also stores and provides access to external configuration parameters
/// as specified in SylatroConfiguration.
/// </summary>
public class SettingsManager : SingletonMonoBehaviour<SettingsManager>, ISylatroManager
{
    /// <summary>
    /// Member names are turned into text through ToString in GetVersionedSiteUrl, so renaming a
    /// member changes the site value in the generated link.
    /// </summary>
    public enum SiteUrl
    {
        news,
        rate,
        more,

        /// <summary>
        /// Marked obsolete as an error, so any reference to gift fails to compile.
        /// </summary>
        [System.Obsolete("Do not use this", true)]
        gift,

        twitter,
        facebook,
        settings,
        contact,
        receiptvalidator
    }

    /// <summary>
    /// Used by the one-argument getters and when reading PlayerPrefs, so a missing key reads as 0,
    /// 0.0 or an empty string.
    /// </summary>
    private const int DEFAULT_INT = 0;
    private const float DEFAULT_FLOAT = 0.0f;
    private const string DEFAULT_STRING = "";

    /// <summary>
    /// Assigned in Awake, and every read and save goes through it, so nothing may load or save
    /// settings before Awake has run.
    /// </summary>
    private static ISettingsStorageHandler _settingsStorageHandler;

    /// <summary>
    /// Shared by all static accessors; writers, saves and the merge callback lock on this
    /// dictionary object itself. Awake replaces it with the store loaded from storage.
    /// </summary>
    private static Dictionary<string, SettingData> _settings
        = new Dictionary<string, SettingData>();

    // Reward item for join mailing list, cached
    private static RewardItem _joinMailingListRewardItem = null;

    /// <summary>
    /// Nothing needs preparing before this manager's prefab is instantiated.
    /// </summary>
    void ISylatroManager.SetupPreInstantiation()
    {
    }

    /// <summary>
    /// Always true, so the object manager does not skip this prefab on this manager's account.
    /// </summary>
    bool ISylatroManager.CanBeInstantiated
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Set by every mutation and by the merge of external updates, and cleared only by the two save
    /// paths, which lets Save skip writing when nothing has changed.
    /// </summary>
    private static bool IsDirty
    {
        get;
        set;
    }

    protected override void Awake()
    {
        base.Awake();

        // Create an appropriate settings storage handler, i.e. the last-level
        // destination of settings as last written by the game
        _settingsStorageHandler = SylatroConfigurationAndroid.GetSettingsStorageHandler();

        // Pass in an action to be executed if a settings update is found in an 
        // external storage location (such as a settings cache handler)
        _settingsStorageHandler.Setup(SettingsStorageHandler_OnStoreUpdatedExternally);

        Log.Debug(this, "Loaded settings storage handler of type {0}",
            _settingsStorageHandler.GetType().Name);

        // Initialize the settings dictionary that collects and stores all settings
        _settings = ReadSettingsFromStorage();

        // Log all settings for debugging purposes
        foreach (var key in _settings.Keys)
        {
            Log.Debug(this, "Found setting key {0} with value {1}", key, _settings[key]);
        }

        // Subscribe to settings updates, so we can save changes as we receive updates
        SettingsUpdateManager.OnSettingsUpdated += () => Save();

        // This must run after the store is loaded, because IsUpgradeInstall reads
        // INSTALLED_VERSION from it; a new install, with no stored version, also returns here.
        // Writing an empty string stores an explicit value, so the getter no longer yields its "0"
        // default, and it marks the store dirty.
        if (!IsUpgradeInstall)
        {
            return;
        }

        // If this is an upgrade install, clear remote settings id so that we don't skip
        // the next default settings update.
        SettingUpdateId = string.Empty;
    }

    /// <summary>
    /// Unity passes true when the app goes to the background. The parameterless Save takes the
    /// foreground path, so the write completes within this call.
    /// </summary>
    public void OnApplicationPause(bool didPause)
    {
        if (didPause)
        {
            // Background thread saving may not work here ...
            Save();
        }
    }

    /// <summary>
    /// Final synchronous save; it does nothing if no change is pending.
    /// </summary>
    private void OnApplicationQuit()
    {
        Save();
    }

    /// <summary>
    /// Called by the storage handler when its store changes outside this manager. Entries are
    /// merged key by key on their timestamps: an external value replaces the local one only if it
    /// is strictly newer, so on a tie the local value stays. Keys missing locally are added, and
    /// local-only keys are kept. Example: local stamp 100 and external 120 → replaced; external 100
    /// → kept.
    /// </summary>
    private static void SettingsStorageHandler_OnStoreUpdatedExternally()
    {
        // Lock settings while we retrieve and merge new data.
        lock (_settings)
        {
            Log.Debug(SettingsManager.instance,
                "OnStoreUpdatedExternally: Merging settings updates into local store");

            // Rereads the whole store through the handler. A read or parse failure yields an empty
            // dictionary, which merges nothing.
            var externalSettings = ReadSettingsFromStorage();

            // Track the number of new or updated settings, for debugging
            var updatedSettingsCount = 0;

            // Iterate over all updated settings
            foreach (var entry in externalSettings)
            {
                // Get the existing local setting, if any
                SettingData existingSetting = null;
                if (_settings.TryGetValue(entry.Key, out existingSetting))
                {
                    // If the new data value is newer, then replace it
                    if (entry.Value.TimeStamp > existingSetting.TimeStamp)
                    {
                        Log.Debug(SettingsManager.instance,
                            "OnStoreUpdatedExternally: Found update setting {0} with old value {1} and new value {2}",
                            entry.Key, existingSetting, entry.Value);
                        _settings[entry.Key] = entry.Value;
                        updatedSettingsCount++;
                        // This will cause the next timed SettingsManager.Save() to save the updated values
                        IsDirty = true;
                    }
                }
                else
                {
                    Log.Debug(SettingsManager.instance,
                        "OnStoreUpdatedExternally: Found new setting {0} with value {1}",
                            entry.Key, entry.Value);
                    _settings.Add(entry.Key, entry.Value);
                    updatedSettingsCount++;
                    // This will cause the next timed SettingsManager.Save() to save the updated values
                    IsDirty = true;
                }
            }

            Log.Debug(SettingsManager.instance,
                "OnStoreUpdatedExternally: Found {0} new and updated settings", updatedSettingsCount);
        }
    }

    /// <summary>
    /// Checks only the in-memory store and never looks in PlayerPrefs, so a key that exists only
    /// there reports false.
    /// </summary>
    public static bool HasKey(string key)
    {
        lock (_settings)
        {
            return _settings.ContainsKey(key);
        }
    }

    /// <summary>
    /// Remove returns false for an absent key, so the flag is raised only when something was
    /// actually removed, and it is never cleared here.
    /// </summary>
    public static void DeleteKey(string key)
    {
        lock (_settings)
        {
            IsDirty |= _settings.Remove(key);
        }
    }

    /// <summary>
    /// Always marks dirty, even on an already empty store, so the next Save writes an empty store.
    /// </summary>
    public static void DeleteAll()
    {
        lock (_settings)
        {
            _settings.Clear();
            IsDirty = true;
        }
    }

    /// <summary>
    /// Returns without writing when nothing has changed. With saveInBackgroundThread, the store is
    /// snapshotted on a background coroutine and written later on the foreground thread. Otherwise
    /// it is serialized and written before this call returns.
    /// </summary>
    public static void Save(bool saveInBackgroundThread = false)
    {
        if (!IsDirty)
        {
            Log.Debug(SettingsManager.instance,
                "Not saving settings to storage, nothing has changed");
            return;
        }

        if (saveInBackgroundThread)
        {
            CoroutineManager.StartCoroutine("SettingsManager", CoroutineManager.ThreadType.Background,
                SaveInternalBackground());
        }
        else
        {
            SaveInternalForeground();
        }
    }

    /// <summary>
    /// Serializing, writing and clearing the flag all happen under the lock, so no setter can slip
    /// a change in between the snapshot and the flag reset.
    /// </summary>
    private static void SaveInternalForeground()
    {
        Log.Debug(SettingsManager.instance, "Saving settings to storage");

        lock (_settings)
        {
            byte[] serializedSettings = SettingsSerializer.Serialize(_settings);
            _settingsStorageHandler.SaveData(serializedSettings);
            IsDirty = false;
        }
    }

    /// <summary>
    /// The dirty flag is cleared together with the snapshot. Any change made after the lock is
    /// released sets the flag again and is written by a later Save.
    /// </summary>
    private static IEnumerator SaveInternalBackground()
    {
        Log.Debug(SettingsManager.instance, "Saving settings to storage in background thread");

        byte[] serializedSettings = null;

        lock (_settings)
        {
            serializedSettings = SettingsSerializer.Serialize(_settings);
            IsDirty = false;
        }

        // Move to the foreground before saving. Unity and Android
        // do not play nice where shared preferences are concerned.
        yield return new MoveToForegroundThread();

        // Runs after the coroutine has moved to the foreground thread and outside the lock,
        // writing the snapshot taken earlier.
        _settingsStorageHandler.SaveData(serializedSettings);
    }

    /// <summary>
    /// Returns an empty dictionary when the handler has no data, when deserialization gives null,
    /// or when anything throws, so Awake and the merge never receive null.
    /// </summary>
    private static Dictionary<string, SettingData> ReadSettingsFromStorage()
    {
        try
        {
            var data = _settingsStorageHandler.ReadData();

            if (data == null)
            {
                return new Dictionary<string, SettingData>();
            }

            return SettingsSerializer.Deserialize(data) ?? new Dictionary<string, SettingData>();
        }
        catch (Exception ex)
        {
            Log.Error(SettingsManager.instance,
                "Unable to process settings store data, falling back to empty store: {0}", ex);
            return new Dictionary<string, SettingData>();
        }
    }

    /// <summary>
    /// The one-argument getters fall back to 0.0f, 0 or an empty string when the key is found
    /// nowhere.
    /// </summary>
    public static float GetFloat(string key)
    {
        return GetFloat(key, DEFAULT_FLOAT);
    }

    public static float GetFloat(string key, float defaultValue)
    {
        return GetValueOrPullFromLowerStore(_settings, key, defaultValue);
    }

    /// <summary>
    /// Like SetInt and SetString, this replaces any existing entry wholesale, whatever type it
    /// held, and marks the store dirty.
    /// </summary>
    public static void SetFloat(string key, float value)
    {
        lock (_settings)
        {
            IsDirty = true;
            _settings[key] = new SettingData(value);
        }
    }

    public static int GetInt(string key)
    {
        return GetInt(key, DEFAULT_INT);
    }

    public static int GetInt(string key, int defaultValue)
    {
        return GetValueOrPullFromLowerStore(_settings, key, defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        lock (_settings)
        {
            IsDirty = true;
            _settings[key] = new SettingData(value);
        }
    }

    public static string GetString(string key)
    {
        return GetString(key, DEFAULT_STRING);
    }

    public static string GetString(string key, string defaultValue)
    {
        return GetValueOrPullFromLowerStore(_settings, key, defaultValue);
    }

    public static void SetString(string key, string value)
    {
        lock (_settings)
        {
            IsDirty = true;
            _settings[key] = new SettingData(value);
        }
    }

    /// <summary>
    /// Lookup order: the in-memory store first, then PlayerPrefs (foreground thread only), then
    /// defaultValue. A stored value is converted with TryGetValueAs, which receives defaultValue as
    /// its fallback. On a background thread a miss returns defaultValue without touching
    /// PlayerPrefs.
    /// </summary>
    private static T GetValueOrPullFromLowerStore<T>(
        Dictionary<string, SettingData> settings,
        string key,
        T defaultValue)
    {
        SettingData settingData = null;
        settings.TryGetValue(key, out settingData);

        if (settingData == null)
        {
            // PlayerPrefs is a Unity API meant for the main thread, so background readers skip the
            // lower store.
            if (CoroutineManager.IsInForegroundThread)
            {
                // If this setting is not found in the in memory settings store we may
                // wish to pull it from PlayerPrefs or any other lower store such as
                // a legacy settings storage container, i.e. one used for an upgrade
                // from version 1 to a later version.
                // Returns defaultValue if still not found
                return PullValueFromLowerStore(key, defaultValue);
            }
        }
        else
        {
            // Existing setting found, just try and return it
            return settingData.TryGetValueAs<T>(defaultValue);
        }

        // Return the default value
        return defaultValue;
    }

    /// <summary>
    /// Copies a value found in PlayerPrefs into the in-memory store and marks it dirty. The next
    /// Save then persists it, and later reads are served from memory; PlayerPrefs itself is left
    /// unchanged.
    /// </summary>
    private static T PullValueFromLowerStore<T>(
        string key,
        T defaultValue)
    {
        var valueSet = false;
        var storedValue = defaultValue;

        if (!valueSet && PlayerPrefs.HasKey(key))
        {
            // This setting is not yet in the local store but exists
            // in PlayerPrefs, move it over.
            valueSet = true;
            storedValue = GetValueFromPlayerPrefs<T>(key);
        }

        if (valueSet)
        {
            lock (_settings)
            {
                IsDirty = true;
                _settings.Add(key, new SettingData(storedValue));
            }

            return storedValue;
        }

        return defaultValue;
    }

    /// <summary>
    /// T is expected to be int, float or string. Any other T is read as a string, and the cast
    /// fails unless T can hold a string.
    /// </summary>
    private static T GetValueFromPlayerPrefs<T>(string key)
    {
        if (typeof(T) == typeof(int))
        {
            return (T)(object)PlayerPrefs.GetInt(key, DEFAULT_INT);
        }
        else if (typeof(T) == typeof(float))
        {
            return (T)(object)PlayerPrefs.GetFloat(key, DEFAULT_FLOAT);
        }
        else
        {
            return (T)(object)PlayerPrefs.GetString(key, DEFAULT_STRING);
        }
    }

    /// <summary>
    /// Opens the same store details link as ShowRateGameDialog.
    /// </summary>
    public static void ShowUpdateGameDialog()
    {
        Application.OpenURL(GetSiteUrl(SiteUrl.rate));
    }

    public static void ShowRateGameDialog()
    {
        Application.OpenURL(GetSiteUrl(SiteUrl.rate));
    }

    /// <summary>
    /// SiteUrl.rate gives a store details link keyed by the package name. Every other site fills a
    /// redirect template whose host depends on Debug.isDebugBuild, using the lowercased,
    /// URL-escaped device model, a fixed app name and the site value from GetVersionedSiteUrl.
    /// </summary>
    public static string GetSiteUrl(SiteUrl site)
    {
        if (site == SiteUrl.rate)
        {
            return string.Format("market://details?id={0}", SylatroNative.GetBundleIdentifier());
        }

        var url =
        Debug.isDebugBuild
            ? @"http://192.168.1.20/sylatro/go?app={APPNAME}-android&device={DEVICETYPE}&site={SITE}"
            : @"http://sylatro.example/go?app={APPNAME}-android&device={DEVICETYPE}&site={SITE}";

        url = url.Replace("{DEVICETYPE}", WWW.EscapeURL(SystemInfo.deviceModel.ToString().ToLower()));

        url = url.Replace("{APPNAME}", "zombitsu");
        // The site value is inserted unescaped, so the extra query parameter added for settings
        // becomes a parameter of its own in the final link.
        url = url.Replace("{SITE}", GetVersionedSiteUrl(site));

        return url;
    }

    /// <summary>
    /// Only settings gets a suffix and the short app version; for example, version 1.4.2 gives
    /// "settings-v2&amp;appversion=1.4.2". Other sites give the bare enum name, such as "news".
    /// </summary>
    private static string GetVersionedSiteUrl(SiteUrl site)
    {
        switch (site)
        {
            case SiteUrl.settings:
                return string.Concat(site.ToString(), "-v2",
                    "&appversion=", SylatroNative.GetApplicationVersion().ToStringShort());

            default:
                return site.ToString();
        }
    }

    /// <summary>
    /// Does nothing in release builds. PlayerPrefs is emptied first, so later reads cannot migrate
    /// old values back. DeleteAll marks the store dirty, so Save writes it out before the
    /// application quits.
    /// </summary>
    public static void ResetGame()
    {
        // Only allowed in debug builds
        if (Debug.isDebugBuild)
        {
            PlayerPrefs.DeleteAll();
            DeleteAll();

            // Leaves an explicit empty value under this key in the otherwise empty store.
            SetString("UNLOCKED_ACHIEVEMENTS_CACHE", string.Empty);

            PlayerPrefs.Save();
            Save();

            Application.Quit();
        }
    }

    #region Commonly Used Settings

    /// <summary>
    /// A float count of seconds; GetTotalSessionMinutes derives whole minutes from it.
    /// </summary>
    public static float TotalSessionSeconds
    {
        get
        {
            return GetFloat("TOTAL_SESSION_TIME", 0.0f);
        }
        set
        {
            SetFloat("TOTAL_SESSION_TIME", value);
        }
    }

    /// <summary>
    /// The cast truncates toward zero: 150 seconds gives 2.5, which becomes 2.
    /// </summary>
    public static int GetTotalSessionMinutes()
    {
        // Round float to minutes as int
        return (int)(SettingsManager.TotalSessionSeconds / 60.0f);
    }

    /// <summary>
    /// With no stored install date InstalledDate is the current time, giving 0. Partial days are
    /// truncated, so 47 hours counts as 1.
    /// </summary>
    public static int GetTotalInstalledDays()
    {
        TimeSpan diff = DateTime.Now.Subtract(InstalledDate);

        return (int)diff.TotalDays;
    }

    /// <summary>
    /// Stored as an int 1 or 0. Only a stored 1 reads as true, so any other number means disabled,
    /// and an unset key defaults to enabled. The other boolean settings below follow the same
    /// pattern, each with its own default.
    /// </summary>
    public static bool SoundEnabled
    {
        get
        {
            return GetInt("SOUND_ENABLED", 1) == 1;
        }
        set
        {
            SetInt("SOUND_ENABLED", value ? 1 : 0);
        }
    }

    public static bool MusicEnabled
    {
        get
        {
            return GetInt("MUSIC_ENABLED", 1) == 1;
        }
        set
        {
            SetInt("MUSIC_ENABLED", value ? 1 : 0);
        }
    }

    /// <summary>
    /// Defaults to "0" when unset; Awake sets it to an empty string on upgrade installs.
    /// </summary>
    public static string SettingUpdateId
    {
        get
        {
            return GetString("SETTING_UPDATE_ID", "0");
        }
        set
        {
            SetString("SETTING_UPDATE_ID", value);
        }
    }

    /// <summary>
    /// The default is 24*60*60 = 86400, one day if read as seconds.
    /// </summary>
    public static float SettingUpdateTTL
    {
        get
        {
            return GetFloat("SETTING_UPDATE_TTL", 24.0f * 60.0f * 60.0f);
        }
        set
        {
            SetFloat("SETTING_UPDATE_TTL", value);
        }
    }

    /// <summary>
    /// Read-only here; the default is 10 when unset.
    /// </summary>
    public static float SettingUpdateDownloadTimeout
    {
        get
        {
            return GetFloat("SETTINGS_UPDATE_DOWNLOAD_TIMEOUT", 10.0f);
        }
    }

    public static bool HasMadeExternalPurchase
    {
        get
        {
            return SettingsManager.GetInt("HAS_MADE_EXTERNAL_PURCHASE", 0) == 1;
        }
        set
        {
            SettingsManager.SetInt("HAS_MADE_EXTERNAL_PURCHASE", value ? 1 : 0);
        }
    }

    /// <summary>
    /// The default is a single string of entries separated by '#'.
    /// </summary>
    public static string DailyRewardItems
    {
        get
        {
            return GetString("DAILY_REWARD_ITEMS", "Coins500#Coins1k#Coins2k#Coins4k#Coins10k");
        }
        set
        {
            SetString("DAILY_REWARD_ITEMS", value);
        }
    }

    /// <summary>
    /// In the default value, entries are separated by '#' and fields within an entry by ','.
    /// </summary>
    public static string LocalNotificationRewardItems
    {
        get
        {
            return GetString("LOCAL_NOTIFICATION_REWARD_ITEMS", "1,Coins500#2,Coins1K#3,Coins2k,ExampleItem#4,Gems10");
        }
        set
        {
            SetString("LOCAL_NOTIFICATION_REWARD_ITEMS", value);
        }
    }

    /// <summary>
    /// Ads are on only when the flag is 1, remove-ads was not bought, and it is not the case that
    /// an external purchase was made while post-purchase ads are off. Example: flag 1, no
    /// remove-ads, external purchase made, post-purchase 1 → true; with post-purchase 0 → false.
    /// The setter writes only the flag, so reading it back can still give false.
    /// </summary>
    public static bool AdvertisingEnabled
    {
        get
        {
            var enabled = GetInt("ADVERTISING_ENABLED", 1);
            return enabled == 1 && !AdvertisingRemoveAdsIsPurchased
                && !(HasMadeExternalPurchase && !AdvertisingsEnabledPostPurchase);
        }
        set
        {
            SetInt("ADVERTISING_ENABLED", value ? 1 : 0);
        }
    }

    public static bool IsPaidApp
    {
        get
        {
            return GetInt("IS_PAID_APP", 0) == 1;
        }
        set
        {
            SetInt("IS_PAID_APP", value ? 1 : 0);
        }
    }

    public static bool AdvertisingRemoveAdsIsPurchased
    {
        get
        {
            return GetInt("ADVERTISING_REMOVE_ADS_PURCHASED", 0) == 1;
        }
        set
        {
            SetInt("ADVERTISING_REMOVE_ADS_PURCHASED", value ? 1 : 0);
        }
    }

    public static bool AdvertisingsEnabledPostPurchase
    {
        get
        {
            return GetInt("ADVERTISING_ENABLED_POST_PURCHASE", 1) == 1;
        }
        set
        {
            SetInt("ADVERTISING_ENABLED_POST_PURCHASE", value ? 1 : 0);
        }
    }

    public static bool AdvertisingShowGameRelaunchInterstitial
    {
        get
        {
            return GetInt("ADVERTISING_SHOW_GAME_RELAUNCH_INTERSTITIAL", 1) == 1;
        }
    }

    public static bool AdvertisingShowGameLaunchInterstitial
    {
        get
        {
            return GetInt("ADVERTISING_SHOW_GAME_LAUNCH_INTERSTITIAL", 0) == 1;
        }
    }

    public static bool GameLaunchInterstialAffectsShowFrequency
    {
        get
        {
            return GetInt("GAME_LAUNCH_INTERSTITIAL_AFFECTS_SHOW_FREQUENCY", 0) == 1;
        }
    }

    /// <summary>
    /// Stored and read as a float, then truncated to int, so 300.9 returns 300. The other
    /// int-valued timing settings below do the same.
    /// </summary>
    public static int AdvertisingInterstitialShowFrequency
    {
        get
        {
            return (int)GetFloat("ADVERTISING_INTERSTITIAL_SHOW_FREQUENCY", 300.0f);
        }
    }

    public static int AdvertisingInterstitialCacheTimeout
    {
        get
        {
            return (int)GetFloat("ADVERTISING_INTERSTITIAL_CACHE_TIMEOUT", 10.0f);
        }
    }

    public static int AdvertisingInterstitialDelayFromGameInstall
    {
        get
        {
            return (int)GetFloat("ADVERTISING_INTERSTITIAL_DELAY_FROM_GAME_INSTALL", 600.0f);
        }
    }

    /// <summary>
    /// An empty or unrecognized stored name falls back to the given default.
    /// </summary>
    public static AdvertisingSystem AdvertisingSystemInterstitial
    {
        get
        {
            return GetAdvertisingSystemEnum(
                GetString("ADVERTISING_SYSTEM_INTERSTITIAL", string.Empty),
                AdvertisingSystem.Chartboost);
        }
    }

    public static AdvertisingSystem AdvertisingSystemBanner
    {
        get
        {
            return GetAdvertisingSystemEnum(
                GetString("ADVERTISING_SYSTEM_BANNER", string.Empty),
                AdvertisingSystem.OpenClik);
        }
    }

    public static AdvertisingSystem AdvertisingSystemMoreScreen
    {
        get
        {
            return GetAdvertisingSystemEnum(
                GetString("ADVERTISING_SYSTEM_MORE_SCREEN", string.Empty),
                AdvertisingSystem.PlayHaven);
        }
    }

    /// <summary>
    /// If the chosen system is not usable on the current device, AdColony is returned instead.
    /// </summary>
    public static AdvertisingSystem AdvertisingSystemVideo
    {
        get
        {
            var advertisingSystemVideo = GetAdvertisingSystemEnum(
                GetString("ADVERTISING_SYSTEM_VIDEO", string.Empty),
                AdvertisingSystem.HeyZap);
            return IsAdvertisingSystemUsableOnCurrentDevice(advertisingSystemVideo) ?
    advertisingSystemVideo : AdvertisingSystem.AdColony;
        }
    }

    private static bool IsAdvertisingSystemUsableOnCurrentDevice(AdvertisingSystem advertisingSystem)
    {
        return true;
    }

    /// <summary>
    /// The stored name is parsed with Enum.Parse ignoring case, so "heyzap" yields HeyZap. Empty or
    /// undefined names return the default.
    /// </summary>
    private static AdvertisingSystem GetAdvertisingSystemEnum(string desiredAdvertisingSystem,
        AdvertisingSystem defaultAdvertisingSystem)
    {
        if (EnumUtil.IsDefinedCaseInsensitive(typeof(AdvertisingSystem), desiredAdvertisingSystem))
        {
            return (AdvertisingSystem)Enum.Parse(typeof(AdvertisingSystem), desiredAdvertisingSystem, true);
        }
        else
        {
            return defaultAdvertisingSystem;
        }
    }

    public static bool FeedbackButtonVisible
    {
        get
        {
            return GetInt("FEEDBACK_BUTTON_VISIBLE", 1) == 1;
        }
        set
        {
            SetInt("FEEDBACK_BUTTON_VISIBLE", value ? 1 : 0);
        }
    }

    public static bool NewsButtonVisible
    {
        get
        {
            return GetInt("NEWS_BUTTON_VISIBLE", 1) == 1;
        }
        set
        {
            SetInt("NEWS_BUTTON_VISIBLE", value ? 1 : 0);
        }
    }

    /// <summary>
    /// Also false when the more-screen system is None, whatever the stored flag says.
    /// </summary>
    public static bool MoreGameButtonVisible
    {
        get
        {
            return (GetInt("MORE_GAMES_BUTTON_VISIBLE", 1) == 1)
                && !(SettingsManager.AdvertisingSystemMoreScreen == AdvertisingSystem.None);
        }
        set
        {
            SetInt("MORE_GAMES_BUTTON_VISIBLE", value ? 1 : 0);
        }
    }

    /// <summary>
    /// Also false once a mailing-list email is stored, so the setter alone cannot re-enable the
    /// button after the player has joined.
    /// </summary>
    public static bool ButtonJoinMailingListEnabled
    {
        get
        {
            return (GetInt("BUTTON_JOIN_MAILING_LIST_ENABLED", 0) == 1)
                && !HasVerifiedJoinMailingListAddress;
        }
        set
        {
            SetInt("BUTTON_JOIN_MAILING_LIST_ENABLED", value ? 1 : 0);
        }
    }

    [System.Obsolete("Depricated, use JoinMailingListRewardItem")]
    public static int JoinMailingListCoinBonus
    {
        get
        {
            return (int)GetFloat("JOIN_MAILING_LIST_COIN_BONUS", 5000.0f);
        }
    }

    /// <summary>
    /// The cached item is rebuilt when there is none yet, when the configured key has changed, or
    /// when the player now owns it and it is not the Coins5000 fallback. A configured item that is
    /// invalid or already owned is replaced by Coins5000. Example: configured "Coins5000" and not
    /// owned → built once, then returned from the cache on each later call.
    /// </summary>
    public static RewardItem JoinMailingListRewardItem
    {
        get
        {
            var rewardItemKey = GetString("JOIN_MAILING_LIST_REWARD_ITEM", "Coins5000");
            if (_joinMailingListRewardItem == null ||
                rewardItemKey != _joinMailingListRewardItem.Key ||
                (_joinMailingListRewardItem.PlayerOwnsItem &&
                    _joinMailingListRewardItem.Key != "Coins5000"))
            {
                _joinMailingListRewardItem = new RewardItem(rewardItemKey);

                if (!_joinMailingListRewardItem.IsValid ||
                    _joinMailingListRewardItem.PlayerOwnsItem)
                {
                    _joinMailingListRewardItem = new RewardItem("Coins5000");
                }
            }

            return _joinMailingListRewardItem;
        }
    }

    public static int MoreGamesNotifierNumberMinHideDays
    {
        get
        {
            return (int)GetFloat("MORE_GAMES_NOTIFIER_NUMBER_MIN_HIDE_DAYS", 3.0f);
        }
    }

    /// <summary>
    /// True once JoinedMailingListEmail holds a non-empty string; its null default means the player
    /// has not joined.
    /// </summary>
    public static bool HasVerifiedJoinMailingListAddress
    {
        get
        {
            return !string.IsNullOrEmpty(SettingsManager.JoinedMailingListEmail);
        }
    }

    public static string JoinedMailingListEmail
    {
        get
        {
            return SettingsManager.GetString("JOINED_MAILING_LIST_EMAIL", null);
        }
        set
        {
            SettingsManager.SetString("JOINED_MAILING_LIST_EMAIL", value);
        }
    }

    /// <summary>
    /// Defaults to 1 when unset.
    /// </summary>
    public static int MatchCount
    {
        get
        {
            return SettingsManager.GetInt("MATCH_COUNT", 1);
        }
        set
        {
            SettingsManager.SetInt("MATCH_COUNT", value);
        }
    }

    public static bool ValidatePurchaseReceipts
    {
        get
        {
            // Default to true
            return SettingsManager.GetInt("VALIDATE_PURCHASE_RECEIPTS", 1) == 1;
        }
    }

    public static string GodModeGestureSequence
    {
        get
        {
            return SettingsManager.GetString("GOD_MODE_GESTURE_SEQUENCE", string.Empty);
        }
    }

    public static string AvailableStoreProducts
    {
        get
        {
            return SettingsManager.GetString("AVAILABLE_STORE_PRODUCTS", string.Empty);
        }
    }


    public static bool HasAvailableStoreProducts
    {
        get
        {
            return !string.IsNullOrEmpty(SettingsManager.AvailableStoreProducts);
        }
    }

    /// <summary>
    /// The default is 60*60 = 3600.
    /// </summary>
    public static float ProductCacheListLifespan
    {
        get
        {
            return GetFloat("PRODUCT_CACHE_LIST_LIFESPAN", 60 * 60);
        }
    }

    /// <summary>
    /// Stored as an int count of seconds through SetInt. InstalledDate reads it back and treats -1
    /// as unset.
    /// </summary>
    public static void SetReadOnlySettingInstalledDate()
    {
        // Keep UTC time, conversion is done when retrieving.
        SettingsManager.SetInt("INSTALLED_DATE", EvlanixMath.GetUTCNowSeconds());
    }

    /// <summary>
    /// Sets the readonly setting for the installed app version equal to the
    /// current version string.
    /// 
    /// If an older version is stored, this is treated as an upgrade installation,
    /// in which case the previously installed remote settings id is cleared on startup.
    /// </summary>
    public static void SetReadOnlySettingInstalledVersion()
    {
        SettingsManager.SetString("INSTALLED_VERSION",
            SylatroNative.GetApplicationVersion().ToStringShort());
    }

    /// <summary>
    /// Determines whether this is a new install or an upgrade install.
    /// </summary>
    /// <value><c>true</c> if new install; otherwise, <c>false</c>.</value>
    public static bool IsNewInstall
    {
        // A missing INSTALLED_VERSION reads as an empty string, which is what marks a new install.
        get
        {
            return InstalledVersion == string.Empty;
        }
    }

    /// <summary>
    /// True when a version is stored and it differs from the current short version; for example,
    /// stored "1.2.0" while running 1.3.0 gives true. The comparison is plain text inequality, so
    /// any stored version that differs counts, lower or higher.
    /// </summary>
    public static bool IsUpgradeInstall
    {
        get
        {
            return !IsNewInstall &&
                InstalledVersion != SylatroNative.GetApplicationVersion().ToStringShort();
        }
    }

    /// <summary>
    /// Gets the installed date for the game, either recent or as it was originally installed.
    /// These are internally stored as UTC time, as a regular int that is seconds since the epoch.
    /// </summary>
    /// <value>The installed date.</value>
    public static System.DateTime InstalledDate
    {
        get
        {
            // -1 is the value for no stored date, in which case the current local time is
            // returned.
            var seconds = SettingsManager.GetInt("INSTALLED_DATE", -1);
            if (seconds == -1)
            {
                return DateTime.Now;
            }

            var installedDate = EvlanixMath.UTCSecondsToDateTime(seconds);
            return installedDate;
        }
    }

    /// <summary>
    /// Gets the installed version for the game.
    /// </summary>
    /// <value>The installed version.</value>
    public static string InstalledVersion
    {
        get
        {
            return SettingsManager.GetString("INSTALLED_VERSION", string.Empty);
        }
    }

    /// <summary>
    /// A linear, exact, case-sensitive match against each configured key.
    /// </summary>
    public static bool IsReadOnlySettingKey(string key)
    {
        foreach (string readOnlyKey in SylatroConfiguration.SETTINGSMANAGER_READONLY_SETTING_KEYS)
        {
            if (key == readOnlyKey)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same exact, case-sensitive linear match, against the write-once key list.
    /// </summary>
    public static bool IsWriteOnceSetting(string key)
    {
        foreach (string writeOnceKey in SylatroConfiguration.SETTINGSMANAGER_WRITEONCE_SETTING_KEYS)
        {
            if (key == writeOnceKey)
            {
                return true;
            }
        }

        return false;
    }



    #endregion
}
