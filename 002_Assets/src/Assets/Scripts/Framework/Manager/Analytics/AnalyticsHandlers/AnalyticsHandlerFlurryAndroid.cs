/*
 * Forwards analytics calls to the Flurry plugin on Android. Sessions map to onStartSession and
 * onEndSession, events map to logEvent, and timed events map to logEvent with its timed flag set,
 * closed by endTimedEvent. Parameter dictionaries are converted to string-to-string maps first.
 * Super properties are not supported, so those methods do nothing.
 */
using System.Collections.Generic;

public class AnalyticsHandlerFlurryAndroid: IAnalyticsHandler
{
    /// <summary>
    /// Guards StartSession so the plugin session opens once until EndSession runs. AnalyticsManager
    /// starts sessions both in its Awake and again on every resume.
    /// </summary>
    private bool _SessionIsStarted;

    public AnalyticsSystem AnalyticsSystem
    {
        get
        {
            return AnalyticsSystem.Android_Flurry;
        }
    }

    public bool SupportsSuperProperties
    {
        get
        {
            return false;
        }
    }

    public void Setup()
    {

    }

    public void Teardown()
    {

    }

    public void SetSuperProperty(string key, object value)
    {

    }

    public void RemoveSuperProperty(string key)
    {

    }

    public void StartSession()
    {
        if (!_SessionIsStarted)
        {
            _SessionIsStarted = true;
            FlurryAndroid.onStartSession("YOUR_FLURRY_API_KEY", false, false);
        }
    }

    public void EndSession()
    {
        _SessionIsStarted = false;
        FlurryAndroid.onEndSession();
    }

    public void LogEvent(string eventName)
    {
        FlurryAndroid.logEvent(eventName, false);
    }

    public void LogEvent(string eventName, Dictionary<string, object> parameters)
    {
        FlurryAndroid.logEvent(eventName, AnalyticsManager.ConvertDictionaryToStringString(parameters), false);
    }

    public void LogTimedEventStart(string eventName)
    {
        // True as the last argument marks the event as timed; the plain LogEvent overloads pass
        // false.
        FlurryAndroid.logEvent(eventName, true);
    }

    public void LogTimedEventStart(string eventName, Dictionary<string, object> parameters)
    {
        FlurryAndroid.logEvent(eventName, AnalyticsManager.ConvertDictionaryToStringString(parameters), true);
    }

    public void LogTimedEventEnd(string eventName)
    {
        FlurryAndroid.endTimedEvent(eventName);
    }

    public void LogTimedEventEnd(string eventName, Dictionary<string, object> parameters)
    {
        FlurryAndroid.endTimedEvent(eventName);
    }
}
