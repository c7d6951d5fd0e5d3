// Stand-in for UnityEngine.PlayerPrefs: key/value store persisted as JSON (PlayerPrefs.json under persistentDataPath) on Save, pause and quit.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static readonly object s_lock = new object();
        static Store s_store;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Store Data
        {
            get
            {
                if (s_store == null) Reload();
                return s_store;
            }
        }

        internal static void Reload()
        {
            lock (s_lock)
            {
                Store store = null;
                // In this stub the values live in one JSON file under persistentDataPath, which is
                // read on first access, and a file that cannot be parsed gives an empty store with
                // only a warning; Unity keeps PlayerPrefs in platform storage instead, such as the
                // registry on Windows.
                try { if (File.Exists(FilePath)) store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)); }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs file unreadable, starting empty: " + e.Message); }
                s_store = store ?? new Store();
            }
        }

        static void Remove(Store s, string key) { s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { lock (s_lock) { int v; return Data.ints.TryGetValue(key, out v) ? v : defaultValue; } }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { lock (s_lock) { float v; return Data.floats.TryGetValue(key, out v) ? v : defaultValue; } }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { lock (s_lock) { string v; return Data.strings.TryGetValue(key, out v) ? v : defaultValue; } }
        public static void SetInt(string key, int value) { lock (s_lock) { Remove(Data, key); Data.ints[key] = value; } }
        public static void SetFloat(string key, float value) { lock (s_lock) { Remove(Data, key); Data.floats[key] = value; } }
        public static void SetString(string key, string value) { lock (s_lock) { Remove(Data, key); Data.strings[key] = value ?? ""; } }
        public static bool HasKey(string key) { lock (s_lock) { Store s = Data; return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key); } }
        public static void DeleteKey(string key) { lock (s_lock) Remove(Data, key); }
        public static void DeleteAll() { lock (s_lock) s_store = new Store(); }
        // Stand-in only: every key with its value, for the start's `prefs` command.
        public static SortedDictionary<string, object> All()
        {
            lock (s_lock)
            {
                SortedDictionary<string, object> all = new SortedDictionary<string, object>(StringComparer.Ordinal);
                foreach (KeyValuePair<string, int> kv in Data.ints) all[kv.Key] = kv.Value;
                foreach (KeyValuePair<string, float> kv in Data.floats) all[kv.Key] = kv.Value;
                foreach (KeyValuePair<string, string> kv in Data.strings) all[kv.Key] = kv.Value;
                return all;
            }
        }

        public static void Save()
        {
            lock (s_lock)
            {
                string tmp = FilePath + ".tmp";
                File.WriteAllText(tmp, JsonConvert.SerializeObject(Data, Formatting.Indented));
                File.Move(tmp, FilePath, true);
            }
        }
    }
}
