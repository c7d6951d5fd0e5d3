using UnityEngine;

// Android platform factory: picks the handlers the Android player uses.
public static partial class SylatroConfigurationAndroid
{
    public static ILogHandler GetLogHandler()
    {
        if (Application.isEditor)
        {
            return new LogHandlerUnityEditor();
        }
        return new LogHandlerAndroidNative();
    }
}
