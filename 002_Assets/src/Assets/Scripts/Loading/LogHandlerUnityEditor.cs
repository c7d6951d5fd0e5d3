/*
 * Implements ILogHandler by passing each message to the matching UnityEngine.Debug log method.
 */
using UnityEngine;

public class LogHandlerUnityEditor : ILogHandler {
    public void LogDebug(string message)
    {
        Debug.Log(message);
    }

    public void LogWarning(string message)
    {
        Debug.LogWarning(message);
    }

    public void LogError(string message)
    {
        Debug.LogError(message);
    }
}
