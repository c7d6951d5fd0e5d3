// Stand-in for UnityEngine.Resources and TextAsset: text/json/bytes files from 002_Assets/Resources; other assets are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal byte[] _bytes = new byte[0];
        public string text
        {
            get
            {
                string s = System.Text.Encoding.UTF8.GetString(_bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }
        public byte[] bytes { get { return _bytes; } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly string[] s_textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv" };
        static Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        static string s_root;

        internal static string ResourcesRoot
        {
            get
            {
                if (s_root != null) return s_root;
                string env = Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH");
                if (!string.IsNullOrEmpty(env)) return s_root = Path.GetFullPath(env);
                foreach (string start in new string[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                    for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                    {
                        string candidate = Path.Combine(d.FullName, "002_Assets", "Resources");
                        if (Directory.Exists(candidate)) return s_root = candidate;
                    }
                return null;
            }
        }
        internal static string AssetsRoot { get { string r = ResourcesRoot; return r == null ? null : Path.GetDirectoryName(r); } }

        internal static void ResetCache() { s_cache.Clear(); s_root = null; }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        /// <summary>
        /// A path with no matching text file does not give null here, unlike Unity's Load, which
        /// returns null for a missing asset: this stub builds a blank placeholder instead, such as
        /// a new GameObject, a 2x2 texture or a material, and caches it under the type and path.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance ?? typeof(Object);
            string key = type.FullName + ":" + path;
            Object cached;
            if (s_cache.TryGetValue(key, out cached) && cached != null) return cached;
            Object result = null;
            string assetName = Path.GetFileName(path);
            if (type.IsAssignableFrom(typeof(TextAsset)) && ResourcesRoot != null)
                foreach (string ext in s_textExtensions)
                {
                    string file = Path.Combine(ResourcesRoot, path.Replace('/', Path.DirectorySeparatorChar) + ext);
                    if (!File.Exists(file)) continue;
                    TextAsset asset = new TextAsset();
                    asset._bytes = File.ReadAllBytes(file);
                    asset.name = assetName;
                    result = asset;
                    break;
                }
            if (result == null) result = Placeholder(type, assetName);
            if (result != null) s_cache[key] = result;
            return result;
        }

        static Object Placeholder(Type type, string name)
        {
            Object result = null;
            if (type == typeof(Object) || type == typeof(TextAsset)) return null;
            if (type == typeof(GameObject)) result = Prefab.Create(name);
            else if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                result = Prefab.Create(name).AddComponent(type);
            }
            else if (type == typeof(Texture) || type == typeof(Texture2D)) result = new Texture2D(2, 2);
            else if (type == typeof(Material)) result = new Material((Shader)null);
            else if (!type.IsAbstract)
            {
                try { result = (Object)Activator.CreateInstance(type, true); }
                catch (Exception) { return null; }
            }
            if (result != null) result.name = name;
            return result;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (KeyValuePair<string, Object> kv in new List<KeyValuePair<string, Object>>(s_cache))
                if (ReferenceEquals(kv.Value, assetToUnload)) s_cache.Remove(kv.Key);
        }

        /// <summary>
        /// Nothing is freed in this stub and the operation is finished as soon as it is returned,
        /// whereas Unity unloads unreferenced assets in the background.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op._isDone = true; op._progress = 1f;
            return op;
        }
    }
}
