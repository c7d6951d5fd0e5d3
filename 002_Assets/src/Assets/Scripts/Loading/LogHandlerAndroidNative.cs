/*
 * Implements ILogHandler by passing each message through JNI to the static android.util.Log
 * methods under the tag held in TAG; each call does nothing unless the app is running on Android.
 */
using UnityEngine;

public class LogHandlerAndroidNative : ILogHandler
{
    private static string TAG = "Unity";
    private AndroidJavaClass _androidLog;

    public LogHandlerAndroidNative()
    {
        _androidLog = new AndroidJavaClass("android.util.Log");
    }

    public void LogDebug(string message)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // Debug messages are written at info level (Log.i), not Log.d.
            _androidLog.CallStatic<int>("i", TAG, message);
        }
    }

    public void LogWarning(string message)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            _androidLog.CallStatic<int>("w", TAG, message);
        }
    }

    public void LogError(string message)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            _androidLog.CallStatic<int>("e", TAG, message);
        }
    }
}
