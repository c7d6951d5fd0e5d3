// Stand-in for UnityEngine.AndroidJavaClass/AndroidJavaObject: a small table of device answers for the Java calls the game makes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class AndroidDevice
    {
        public static readonly List<object[]> ScheduledNotifications = new List<object[]>();
        public static readonly List<int> CancelledNotifications = new List<int>();
        public static readonly List<object[]> PushRegistrations = new List<object[]>();
        public static int ClearedNotificationCount;
        static readonly List<string> s_payloadsRead = new List<string>();

        internal static void Reset()
        {
            lock (ScheduledNotifications) { ScheduledNotifications.Clear(); CancelledNotifications.Clear(); PushRegistrations.Clear(); ClearedNotificationCount = 0; s_payloadsRead.Clear(); }
        }

        // The notification the app was started from, each kind in its own launch extra as the push plug-in (Urban Airship) and the
        // local-notification plug-in put it (env GAME_PUSH_NOTIFICATION, GAME_LOCAL_NOTIFICATION; unset or empty: none); handed once.
        static string LaunchNotification(string method, string setting)
        {
            string payload = Environment.GetEnvironmentVariable(setting);
            lock (ScheduledNotifications)
            {
                if (string.IsNullOrEmpty(payload) || s_payloadsRead.Contains(method)) return null;
                s_payloadsRead.Add(method);
            }
            return payload;
        }

        internal static object Answer(AndroidJavaObject target, string method, object[] args)
        {
            string cls = target._className;
            if (cls == "com.zensalor.skynetsdk.SylatroNative")
            {
                switch (method)
                {
                    case "instance": return new AndroidJavaObject(cls);
                    case "GetPackageName": return "com.zensalor.zombitsu";
                    case "GetVersionName": return Environment.GetEnvironmentVariable("GAME_APP_VERSION") ?? "1.3.0";
                    case "GetApplicationName": return "Zombitsu";
                    case "GetSystemLocale": return "en_US";
                    case "GetSystemVersion": return "4.4.2";
                    case "TryGetSplashImage": return null;
                    case "CanOpenUrl": return true;
                    case "TryGetPushNotificationData": return LaunchNotification(method, "GAME_PUSH_NOTIFICATION");
                    case "TryGetLocalNotificationData": return LaunchNotification(method, "GAME_LOCAL_NOTIFICATION");
                    case "ScheduleLocalNotification": lock (ScheduledNotifications) ScheduledNotifications.Add(args); return null;
                    case "CancelLocalNotification":
                        lock (ScheduledNotifications)
                        {
                            CancelledNotifications.Add(Convert.ToInt32(args[0]));
                            ScheduledNotifications.RemoveAll(n => n.Length > 0 && Convert.ToInt32(n[0]) == Convert.ToInt32(args[0]));
                        }
                        return null;
                    case "ClearAllDisplayedNotifications": ClearedNotificationCount++; return null;
                    case "RegisterForUAPushNotifications": lock (ScheduledNotifications) PushRegistrations.Add(args); return null;
                }
            }
            else if (cls == "android.util.Log" && (method == "i" || method == "w" || method == "e" || method == "d"))
            {
                Console.WriteLine(method.ToUpperInvariant() + "/" + args[0] + ": " + args[1]);
                return 0;
            }
            else if (cls == "com.unity3d.player.UnityPlayer" && method == "currentActivity") return new AndroidJavaObject("android.app.Activity");
            else if (cls == "android.app.Activity" && method == "getWindowManager") return new AndroidJavaObject("android.view.WindowManager");
            else if (cls == "android.view.WindowManager" && method == "getDefaultDisplay") return new AndroidJavaObject("android.view.Display");
            else if (cls == "android.view.Display" && (method == "getMetrics" || method == "getRealMetrics"))
            {
                AndroidJavaObject dm = args[0] as AndroidJavaObject;
                if (dm != null)
                {
                    dm._fields["widthPixels"] = 1280; dm._fields["heightPixels"] = 720; dm._fields["densityDpi"] = 320;
                    dm._fields["density"] = 2f; dm._fields["xdpi"] = 320f; dm._fields["ydpi"] = 320f;
                }
                return null;
            }
            else if (target._fields.ContainsKey(method)) return target._fields[method];
            // A call the table lacks is printed and gives null (default T after As), whereas the
            // real Unity class throws an AndroidJavaException for a missing Java method.
            Console.WriteLine("AndroidJava stand-in: no answer for " + cls + "." + method + ", returning default");
            return null;
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        internal string _className;
        internal Dictionary<string, object> _fields = new Dictionary<string, object>();

        /// <summary>
        /// args are ignored, so no Java constructor runs; the real class creates the Java object
        /// with them.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) { _className = className; }

        static T As<T>(object value)
        {
            if (value == null) return default(T);
            if (value is T) return (T)value;
            return (T)Convert.ChangeType(value, typeof(T));
        }

        public void Call(string methodName, params object[] args) { AndroidDevice.Answer(this, methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return As<T>(AndroidDevice.Answer(this, methodName, args)); }
        public void CallStatic(string methodName, params object[] args) { AndroidDevice.Answer(this, methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return As<T>(AndroidDevice.Answer(this, methodName, args)); }
        /// <summary>
        /// This reads only fields stored here by Set or by the display-metrics answer, not a Java
        /// field, and a missing one gives default.
        /// </summary>
        public T Get<T>(string fieldName) { object v; return _fields.TryGetValue(fieldName, out v) ? As<T>(v) : default(T); }
        public T GetStatic<T>(string fieldName) { return As<T>(AndroidDevice.Answer(this, fieldName, new object[0])); }
        public void Set<T>(string fieldName, T value) { _fields[fieldName] = value; }
        /// <summary>
        /// Nothing is released here; the real Dispose frees the Java reference.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
