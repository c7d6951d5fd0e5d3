// Stand-in for UnityEngine.Application: an Android player; scene loading is run by Engine with the scene builders the start registered.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum SystemLanguage { English = 10, Unknown = 42 }

    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate = -1;
        public static bool runInBackground;
        public static ThreadPriority backgroundLoadingPriority = ThreadPriority.Normal;
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static string unityVersion { get { return "4.6.9f1"; } }
        public static string lastOpenedURL;

        public static string persistentDataPath
        {
            get
            {
                // The folder comes from GAME_DATA_PATH or a local data folder and is created on
                // every read, whereas Unity gives a fixed path for each platform.
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = "data";
                path = Path.GetFullPath(path);
                Directory.CreateDirectory(path);
                return path;
            }
        }
        public static string dataPath { get { return Resources.AssetsRoot ?? AppContext.BaseDirectory; } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        public static void OpenURL(string url)
        {
            lastOpenedURL = url;
            // Nothing is opened: the URL is only stored and printed, whereas Unity hands it to the
            // system.
            Console.WriteLine("OpenURL: " + url);
        }

        public static void Quit() { Engine.Quit(); }

        internal static void ResetState()
        {
            targetFrameRate = -1;
            runInBackground = false;
            backgroundLoadingPriority = ThreadPriority.Normal;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            lastOpenedURL = null;
        }

        public static int loadedLevel { get { return Engine.s_loadedLevel; } }
        public static string loadedLevelName { get { return Engine.s_loadedLevelName; } }
        public static int levelCount { get { return Engine.LevelCount; } }
        public static bool isLoadingLevel { get { return Engine.IsLoading; } }
        public static void LoadLevel(int index) { Engine.LoadLevelNow(Engine.SceneIndex(index)); }
        public static void LoadLevel(string name) { Engine.LoadLevelNow(Engine.SceneIndex(name)); }
        public static AsyncOperation LoadLevelAsync(int index) { return Engine.LoadLevelAsync(Engine.SceneIndex(index)); }
        public static AsyncOperation LoadLevelAsync(string name) { return Engine.LoadLevelAsync(Engine.SceneIndex(name)); }
    }
}
