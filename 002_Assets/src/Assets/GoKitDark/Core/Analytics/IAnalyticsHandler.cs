/*
 * Contract for an analytics backend identified by AnalyticsSystem. Setup and Teardown bracket its
 * use, and sessions are started and ended through it. Events are logged once or as timed start and
 * end pairs, each optionally with a parameter dictionary.
 */
using System.Collections.Generic;

public interface IAnalyticsHandler
{
    AnalyticsSystem AnalyticsSystem { get; }
    bool SupportsSuperProperties { get; }

    void Setup();
    void Teardown();
    void StartSession();
    void EndSession();
    void SetSuperProperty(string key, object value);
    void RemoveSuperProperty(string key);
    void LogEvent(string eventName);
    void LogEvent(string eventName, Dictionary<string, object> parameters);
    void LogTimedEventStart(string eventName);
    void LogTimedEventStart(string eventName, Dictionary<string, object> parameters);
    void LogTimedEventEnd(string eventName);
    void LogTimedEventEnd(string eventName, Dictionary<string, object> parameters);
}
