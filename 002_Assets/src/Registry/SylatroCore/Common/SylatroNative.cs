/*
 * Wraps a native Android plugin object, which the static constructor fetches from a Java class's
 * static instance method, and only on Android. Each method first checks the platform: on Android
 * it calls the plugin method of the matching name, and elsewhere it returns a fixed value, null or
 * false, or does nothing. Version strings from the plugin are parsed into System.Version, and any
 * parse failure is logged and yields 0.0.0.0.
 */
using UnityEngine;
using System;

public static class SylatroNative
{
    /// <summary>
    /// Stays null off Android; every use is behind a platform check.
    /// </summary>
    static private AndroidJavaObject _plugin;

    #region Static Constructor

    static SylatroNative()
    {
        // Bypass if not running on Android
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }

        using (var pluginClass = new AndroidJavaClass(
            "com.zensalor.skynetsdk.SylatroNative"))
        {
            _plugin = pluginClass.CallStatic<AndroidJavaObject>("instance");
        }
    }

    #endregion

    /// <summary>
    /// Takes the text after the last dot, so "a.b.game" gives "game". With no dot, LastIndexOf
    /// returns -1, so the whole identifier is returned.
    /// </summary>
    public static string GetApplicationIdentifier()
    {
        var fullBundleIdentifier = GetBundleIdentifier();
        var applicationIdentifier = fullBundleIdentifier.Substring(fullBundleIdentifier.LastIndexOf(".") + 1);

        return applicationIdentifier;
    }

    public static string GetBundleIdentifier()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return _plugin.Call<string>("GetPackageName");
        }
        else
        {
            return "com.zensalor.zombitsu";
        }
    }

    public static Version GetApplicationVersion()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            var versionString = _plugin.Call<string>(
                "GetVersionName");

            try
            {
                return new Version(versionString);
            }
            catch (Exception ex)
            {
                Log.Error(string.Empty, "Unable to parse application version string of {0}: {1}",
                    versionString, ex);
            }
        }

        return new Version(0, 0, 0, 0);
    }

    public static string GetApplicationName()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return _plugin.Call<string>("GetApplicationName");
        }
        else
        {
            return "zombitsu";
        }
    }

    public static string GetSystemLocale()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return _plugin.Call<string>("GetSystemLocale");
        }
        else
        {
            return "en-US";
        }
    }

    public static Version GetSystemVersion()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            var versionString = _plugin.Call<string>(
                "GetSystemVersion");

            try
            {
                return new Version(versionString);
            }
            catch (Exception ex)
            {
                Log.Error(string.Empty, "Unable to parse system version string of {0}: {1}",
                    versionString, ex);
            }
        }

        return new Version(0, 0, 0, 0);
    }

    #region Local and Push Notifications

    public static void ClearAllDisplayedNotifications()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            _plugin.Call("ClearAllDisplayedNotifications");
        }
    }

    /// <summary>
    /// Returns true only when the plugin hands back a non-null string. Off Android the out value
    /// stays null and the result is false; TryGetLocalNotificationData works the same way.
    /// </summary>
    public static bool TryGetPushNotificationData(out string notificationData)
    {
        notificationData = null;

        if (Application.platform == RuntimePlatform.Android)
        {
            notificationData = _plugin.Call<string>("TryGetPushNotificationData");
        }

        return notificationData != null;
    }

    /// <summary>
    /// Passes the UrbanAirship config options to the native plugin and
    /// registers for push notifications.
    /// </summary>
    public static void RegisterForUAPushNotifications(string appKey,
        string appSecret,
        string gcmSender,
        bool inProduction)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            _plugin.Call("RegisterForUAPushNotifications", appKey, appSecret, gcmSender, inProduction);
        }
    }

    public static void CancelLocalNotification(int id)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            _plugin.Call("CancelLocalNotification", id);
        }
    }

    /// <summary>
    /// secondsFromNow is a long and is passed through unchanged together with the text fields.
    /// </summary>
    public static void ScheduleLocalNotification(int id,
        string title,
        string subtitle,
        string tickerText,
        string data,
        long secondsFromNow)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            _plugin.Call("ScheduleLocalNotification", id, title, subtitle, tickerText, data, secondsFromNow);
        }
    }

    public static bool TryGetLocalNotificationData(out string notificationData)
    {
        notificationData = null;

        if (Application.platform == RuntimePlatform.Android)
        {
            notificationData = _plugin.Call<string>("TryGetLocalNotificationData");
        }

        return notificationData != null;
    }

    #endregion

    /// <summary>
    /// LoadImage replaces the 1x1 placeholder's size and pixels with the decoded image. A null byte
    /// array from the plugin is logged as an error and yields null.
    /// </summary>
    public static Texture2D TryGetSplashImage()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return null;
        }

        var splashImageBytes = _plugin.Call<byte[]>("TryGetSplashImage");

        if (splashImageBytes != null)
        {
            Texture2D tex = new Texture2D(1, 1);
            tex.LoadImage(splashImageBytes);
            tex.Apply();

            Log.Debug(string.Empty, "Loaded splash image byte array with length {0}",
                splashImageBytes != null ? splashImageBytes.Length.ToString() : "null");

            return tex;
        }

        Log.Error(string.Empty, "Failed to load splash image byte array");

        return null;
    }

    #region Util

    /// <summary>
    /// Always false off Android.
    /// </summary>
    public static bool CanOpenUrl(string url)
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return false;
        }

        return _plugin.Call<bool>("CanOpenUrl", url);
    }

    #endregion
}
