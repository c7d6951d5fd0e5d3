/*
 * Keeps named stopwatches keyed by the caller's type name and an event name, and logs every
 * elapsed time in a single message. Each public method carries [Conditional("SYLATRO_PROFILER")],
 * so calls to it are dropped unless that symbol is defined where the calling code is compiled.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using ZensaLor;
using Debug = UnityEngine.Debug;
using Stopwatch = ZensaLor.Stopwatch;

public static class SylatroProfiler
{
    private static Dictionary<string, Stopwatch> _stopwatches = new Dictionary<string, Stopwatch>();

    [Conditional("SYLATRO_PROFILER")]
    public static void StartTimer(object caller, string eventName)
    {
        string fullEventName = GetFullEventName(caller, eventName);
        // Starting the same name again replaces its stopwatch, so only the latest run is kept.
        _stopwatches[fullEventName] = Stopwatch.StartNew();
    }

    [Conditional("SYLATRO_PROFILER")]
    public static void StopTimer(object caller, string eventName)
    {
        Stopwatch stopwatch = null;
        string fullEventName = GetFullEventName(caller, eventName);

        // A name that was never started is ignored.
        if (_stopwatches.TryGetValue(fullEventName, out stopwatch))
        {
            stopwatch.Stop();
        }
    }

    [Conditional("SYLATRO_PROFILER")]
    public static void LogResults()
    {
        StringBuilder sb = new StringBuilder();

        foreach (KeyValuePair<string, Stopwatch> pair in _stopwatches)
        {
            // Every stored stopwatch is listed with three decimals, whether stopped or still
            // running.
            sb.AppendFormat("{0}: {1:N3}\n", pair.Key, pair.Value.GetElapsedTime(TimeType.RealTime));
        }

        // The level is meaningless. It's just the only log level that's easy on the eyes.
        Log.Error(string.Empty, sb.ToString());
    }

    private static string GetFullEventName(object caller, string eventName)
    {
        // Only the short type name is used, e.g. "SwipeInput.Start", so same-named classes in
        // different namespaces share entries.
        return string.Format("{0}.{1}", caller.GetType().Name, eventName);
    }
}
