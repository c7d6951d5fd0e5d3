/*
 * Implements the analytics handler contract by writing each call and its arguments to the debug
 * log, sending nothing anywhere. The manager's call order can then be followed in the logs. It
 * reports no super property support, so AnalyticsManager skips it when setting or removing super
 * properties.
 */
using System.Collections.Generic;

public class AnalyticsHandlerTestBench: IAnalyticsHandler
{
    public AnalyticsSystem AnalyticsSystem
    {
        get
        {
            return AnalyticsSystem.TestBench;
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
        // AnalyticsManager calls Setup from its Awake, just before StartSession, so this line is
        // logged once per startup.
        Log.Debug(this, "Setup");
    }

    public void Teardown()
    {
        Log.Debug(this, "Teardown");
    }

    public void SetSuperProperty(string name, object value)
    {
        Log.Debug(this, "SetSuperProperty(name: {0}, value: {1})", name, value);
    }

    public void RemoveSuperProperty(string name)
    {
        Log.Debug(this, "RemoveSuperProperty(name: {0})", name);
    }

    public void StartSession()
    {
        Log.Debug(this, "StartSession");
    }

    public void EndSession()
    {
        Log.Debug(this, "EndSession");
    }

    public void LogEvent(string eventName)
    {
        Log.Debug(this, "LogEvent: EventName({0})", eventName);
    }

    public void LogEvent(string eventName, Dictionary<string, object> parameters)
    {
        // AnalyticsManager passes a dictionary here only when its static LogEvent received a
        // non-null one.
        Log.Debug(this, "LogEvent: EventName({0}) Paramters({1})", eventName, parameters.ToStringEx());
    }

    public void LogTimedEventStart(string eventName)
    {
        Log.Debug(this, "LogTimedEventStart: EventName({0})", eventName);
    }

    public void LogTimedEventStart(string eventName, Dictionary<string, object> parameters)
    {
        Log.Debug(this, "LogTimedEventStart: EventName({0}) Parameters({1})", eventName, parameters.ToStringEx());
    }

    public void LogTimedEventEnd(string eventName)
    {
        Log.Debug(this, "LogTimedEventEnd: EventName({0})", eventName);
    }

    public void LogTimedEventEnd(string eventName, Dictionary<string, object> parameters)
    {
        Log.Debug(this, "LogTimedEventEnd: EventName({0}) Paramters({1})", eventName, parameters.ToStringEx());
    }
}
