/*
 * Fans analytics calls out to every handler returned by
 * SylatroConfigurationAndroid.GetAnalyticsHandlers. Awake sets up each handler and starts its
 * session, and Start destroys the object when the list is empty. Application pause ends every
 * session and resume restarts them. The public static methods do nothing when no instance exists;
 * otherwise they route to private loops that call each handler in array order, and super property
 * calls reach only handlers that report support. The first settings result, successful or not,
 * copies SplitTestGroup into a super property and then unsubscribes.
 */
using System.Collections.Generic;

public class AnalyticsManager: SingletonMonoBehaviour<AnalyticsManager>, ISylatroManager
{
    public void SetupPreInstantiation()
    {

    }

    #region Private Vars
    /// <summary>
    /// Filled once in Awake and read by every loop. An empty array makes every call a no-op.
    /// </summary>
    private IAnalyticsHandler[] _iAnalyticsHandlers;
    #endregion

    #region ISylatroManager
    public bool CanBeInstantiated
    {
        get
        {
            return true;
        }
    }
    #endregion

    #region MonoBehavior
    protected override void Awake()
    {
        base.Awake();

        // Subscribed before the handlers are set up, so a settings result arriving later still
        // reaches UpdateSplitTestGroupInHandlers. Both handlers remove both subscriptions, so only
        // the first result is acted on.
        SettingsUpdateManager.OnSettingsUpdated += SettingsUpdateManager_OnSettingsUpdated;
        SettingsUpdateManager.OnSettingsNotUpdated += SettingsUpdateManager_OnSettingsNotUpdated;

        // Which handlers run is decided entirely by SylatroConfigurationAndroid, and the count may
        // be zero.
        _iAnalyticsHandlers = SylatroConfigurationAndroid.GetAnalyticsHandlers();
        if (_iAnalyticsHandlers.Length > 0)
        {
            foreach (IAnalyticsHandler handler in _iAnalyticsHandlers)
            {
                // Setup runs before StartSession for each handler, and handlers are processed one
                // after another in array order.
                handler.Setup();

                //Send initial debug events
                Log.Debug(this, "Loaded analytics handler of type {0} for system {1}", handler.GetType().Name, handler.AnalyticsSystem);
                Log.Debug(this, "Starting session with analytics handler of type {0} for system {1}", handler.GetType().Name, handler.AnalyticsSystem);

                handler.StartSession();
            }
        }
    }

    private void Start()
    {
        // With no handlers, every call would be a no-op, so the manager removes its whole
        // GameObject.
        if (_iAnalyticsHandlers.Length == 0)
        {
            Log.Warning(this, "No analytics handlers were loaded, destroying instance...");
            Destroy(gameObject);
        }
    }

    private void OnApplicationPause(bool didPause)
    {
        // The Flurry handler ignores a start while its session is already open. MixPanel uses
        // EndSession for its final enabled check.
        if (didPause)
        {
            EndSession();
        }
        else
        {
            StartSession();
        }
    }
    #endregion

    #region Event Handlers
    private void SettingsUpdateManager_OnSettingsUpdated()
    {
        UpdateSplitTestGroupInHandlers();

        //Unsubscribe now settings are stable
        SettingsUpdateManager.OnSettingsUpdated -= SettingsUpdateManager_OnSettingsUpdated;
        SettingsUpdateManager.OnSettingsNotUpdated -= SettingsUpdateManager_OnSettingsNotUpdated;
    }

    private void SettingsUpdateManager_OnSettingsNotUpdated()
    {
        // The group is applied from whatever value is stored. If that value is empty, the property
        // is removed.
        UpdateSplitTestGroupInHandlers();

        //Properties probably not cached due to timeout, unsubscribe anyway
        SettingsUpdateManager.OnSettingsUpdated -= SettingsUpdateManager_OnSettingsUpdated;
        SettingsUpdateManager.OnSettingsNotUpdated -= SettingsUpdateManager_OnSettingsNotUpdated;
    }

    private void UpdateSplitTestGroupInHandlers()
    {
        string key = "SplitTestGroup";
        string splitTestGroup = SettingsManager.GetString(key);
        // An empty or missing group removes the property rather than sending an empty value.
        if (string.IsNullOrEmpty(splitTestGroup)) {
            RemoveSuperPropertyInternal(key);
        } else {
            SetSuperPropertyInternal(key, splitTestGroup);
        }
    }
    #endregion

    #region Session Methods
    private void StartSession()
    {
        Log.Debug(this, "StartSession()");
        foreach (IAnalyticsHandler handler in _iAnalyticsHandlers)
        {
            Log.Debug(this, "Starting session with analytics handler of type {0} for system {1}", handler.GetType().Name, handler.AnalyticsSystem);
            handler.StartSession();
        }
    }

    private void EndSession()
    {
        Log.Debug(this, "EndSession()");
        foreach (IAnalyticsHandler handler in _iAnalyticsHandlers)
        {
            Log.Debug(this, "Ending session with analytics handler of type {0} for system {1}", handler.GetType().Name, handler.AnalyticsSystem);
            handler.EndSession();
        }
    }

    private void Teardown()
    {
        Log.Debug(this, "Teardown");
        foreach (IAnalyticsHandler handler in _iAnalyticsHandlers)
        {
            handler.Teardown();
        }
    }
    #endregion

    #region Log Event Methods
    private void LogEventInternal(string eventName)
    {
        Log.Debug(this, "LogEventInternal(eventName: {0})", eventName);
        foreach (IAnalyticsHandler handler in _iAnalyticsHandlers)
        {
            handler.LogEvent(eventName);
        }
    }

    private void LogEventInternal(string eventName, Dictionary<string, object> parameters)
    {
        Log.Debug(this, "LogEventInternal(eventname: {0}, parameters: {1})", eventName, parameters.ToStringEx());
        foreach (IAnalyticsHandler handler in _iAnalyticsHandlers)
        {
            handler.LogEvent(eventName, parameters);
        }
    }

    private void LogTimedEventStart(string eventName)
    {
        Log.Debug(this, "LogTimedEventStart(eventName: {0})", eventName);
        foreach (IAnalyticsHandler handler in _iAnalyticsHandlers)
        {
            handler.LogTimedEventStart(eventName);
        }
    }

    private void LogTimedEventStart(string eventName, Dictionary<string, object> parameters)
    {
        Log.Debug(this, "LogTimedEventStart(eventName: {0}, paramters: {1})", eventName, parameters.ToStringEx());
        foreach (IAnalyticsHandler handler in _iAnalyticsHandlers)
        {
            handler.LogTimedEventStart(eventName, parameters);
        }
    }

    private void LogTimedEventEnd(string eventName)
    {
        Log.Debug(this, "LogTimedEventEnd(eventName: {0})", eventName);
        foreach (IAnalyticsHandler handler in _iAnalyticsHandlers)
        {
            handler.LogTimedEventEnd(eventName);
        }
    }

    private void LogTimedEventEnd(string eventName, Dictionary<string, object> parameters)
    {
        Log.Debug(this, "LogTimedEventEnd(eventName: {0}, parameters: {1})", eventName, parameters.ToStringEx());
        foreach (IAnalyticsHandler handler in _iAnalyticsHandlers)
        {
            handler.LogTimedEventEnd(eventName, parameters);
        }
    }
    #endregion

    #region Super Property Methods
    /// <summary>
    /// Handlers whose SupportsSuperProperties is false, such as the Flurry and test bench handlers,
    /// are skipped rather than called.
    /// </summary>
    private void SetSuperPropertyInternal(string key, object value)
    {
        foreach (IAnalyticsHandler handler in _iAnalyticsHandlers)
        {
            if (handler.SupportsSuperProperties)
            {
                handler.SetSuperProperty(key, value);
            }
        }
    }

    private void RemoveSuperPropertyInternal(string key)
    {
        foreach (IAnalyticsHandler handler in _iAnalyticsHandlers)
        {
            if (handler.SupportsSuperProperties)
            {
                handler.RemoveSuperProperty(key);
            }
        }
    }
    #endregion

    #region Public Methods
    public static void SetSuperProperty(string key, object value)
    {
        // Each public entry point checks the singleton first, so calls made while no instance
        // exists are dropped without logging.
        if (SingletonMonoBehaviour<AnalyticsManager>.instance != null)
        {
            SingletonMonoBehaviour<AnalyticsManager>.instance.SetSuperPropertyInternal(key, value);
        }
    }

    /// <summary>
    /// A null dictionary selects the plain overload, so handlers receive either no parameters or a
    /// non-null dictionary.
    /// </summary>
    public static void LogEvent(string name, Dictionary<string, object> parameters = null)
    {
        if (SingletonMonoBehaviour<AnalyticsManager>.instance != null)
        {
            if (parameters != null)
            {
                SingletonMonoBehaviour<AnalyticsManager>.instance.LogEventInternal(name, parameters);
            }
            else
            {
                SingletonMonoBehaviour<AnalyticsManager>.instance.LogEventInternal(name);
            }
        }
    }

    public static void LogAchievementUnlocked(AchievementType achievementType)
    {
        if (SingletonMonoBehaviour<AnalyticsManager>.instance != null)
        {
            // The achievement name from GetName is embedded in the event name, so each achievement
            // is logged as its own event rather than as a parameter.
            string name = string.Format("Achievement Unlocked: {0}", achievementType.GetName());
            SingletonMonoBehaviour<AnalyticsManager>.instance.LogEventInternal(name);
        }
    }

    public static void LogOpenLocalNofitication(string notificationId, string notificationDays)
    {
        if (SingletonMonoBehaviour<AnalyticsManager>.instance != null)
        {
            string name = "Open Local Notification";
            // Parameter keys are the enum member names from ToString. Both values are passed on as
            // given.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(AnalyticsParameterType.LocalNotificationId.ToString(), notificationId);
            parameters.Add(AnalyticsParameterType.LocalNotificationDays.ToString(), notificationDays);
            SingletonMonoBehaviour<AnalyticsManager>.instance.LogEventInternal(name, parameters);
        }
    }

    [System.Obsolete("This method is depricated and no longer functions")]
    public static void LogMessageShow(string messageName)
    {
        if (SingletonMonoBehaviour<AnalyticsManager>.instance != null)
        {
            string name = string.Format("Message Show: {0}", messageName);
            SingletonMonoBehaviour<AnalyticsManager>.instance.LogEventInternal(name);
        }
    }

    [System.Obsolete("This method is depricated and no longer functions")]
    public static void LogNagShow(string nagId)
    {

    }

    public static bool IsJailBroken()
    {
        return false;
    }

    public static bool IsCracked()
    {
        return false;
    }
    #endregion

    #region Helper Methods
    /// <summary>
    /// Used by the Flurry handler to turn object values into strings. Null input returns null.
    /// Otherwise each value's ToString result is stored under the same key; for example, a value of
    /// 3 under "Level" becomes "3". Every value must be non-null, since ToString is called on it.
    /// </summary>
    public static Dictionary<string, string> ConvertDictionaryToStringString(Dictionary<string, object> parameters)
    {
        if (parameters == null)
        {
            return null;
        } else
        {
            Dictionary<string, string> convertedParameters = new Dictionary<string, string>();
            foreach (var parameter in parameters)
            {
                convertedParameters.Add(parameter.Key, parameter.Value.ToString());
            }
            return convertedParameters;
        }
    }
    #endregion

    public enum PlayLevelEndReason
    {
        Finished = 0,
        Restarted = 1,
        Exited = 2
    }
}
