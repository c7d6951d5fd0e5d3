// Stand-in for Prime31's Flurry plug-in (Android): prints "Flurry: <event> {params}" and keeps the logged events.
using System.Collections.Generic;
using UnityEngine;

public static class FlurryAndroid
{
    public static readonly List<string> LoggedEvents = new List<string>();
    public static bool IsSessionStarted { get; private set; }

    /// <summary>
    /// apiKey and both ad flags are ignored and nothing is sent, where the real plug-in starts a
    /// Flurry session reporting to that key.
    /// </summary>
    public static void onStartSession(string apiKey, bool initializeInAppAds, bool enableTestAds) { IsSessionStarted = true; }

    public static void onEndSession() { IsSessionStarted = false; }

    public static void logEvent(string eventName, bool isTimed)
    {
        Log(eventName + " {}");
    }

    public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
    {
        var pairs = new List<string>();
        if (parameters != null) foreach (var p in parameters) pairs.Add(p.Key + ": " + p.Value);
        Log(eventName + " {" + string.Join(", ", pairs.ToArray()) + "}");
    }

    public static void endTimedEvent(string eventName)
    {
        Debug.Log("Flurry: end " + eventName);
    }

    static void Log(string entry)
    {
        LoggedEvents.Add(entry);
        Debug.Log("Flurry: " + entry);
    }
}
