// Stand-in for UnityEngine (engine core): PlayerPrefs, kept in memory and saved as JSON to
// <Application.persistentDataPath>/PlayerPrefs.json (on Save(), at the end of each frame after a change, and on quit).
// The file is read again whenever persistentDataPath changes (GAME_DATA_DIR); EngineLoop.Reset() forces a reload.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Values are held in a dictionary guarded by a lock, so any thread may read or write them
    /// here, whereas Unity's PlayerPrefs methods must be called from the main thread.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly object s_lock = new object();
        static Dictionary<string, object> s_values;
        static string s_file;
        static bool s_dirty;

        static Dictionary<string, object> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_values != null && file == s_file) return s_values;
                s_file = file;
                s_values = new Dictionary<string, object>();
                s_dirty = false;
                if (File.Exists(file))
                {
                    try
                    {
                        foreach (var p in JObject.Parse(File.ReadAllText(file)).Properties())
                            s_values[p.Name] = p.Value.Type == JTokenType.Integer ? (object)p.Value.Value<int>()
                                : p.Value.Type == JTokenType.Float ? (object)p.Value.Value<float>() : p.Value.ToString();
                    }
                    catch (JsonException e) { Debug.LogWarning("PlayerPrefs: unreadable " + file + ": " + e.Message); }
                }
                return s_values;
            }
        }

        static void Set(string key, object value) { lock (s_lock) { Values[key] = value; s_dirty = true; } }
        static T Get<T>(string key, T defaultValue) { lock (s_lock) return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue; }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => Get(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static float GetFloat(string key) => Get(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static string GetString(string key) => Get(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static bool HasKey(string key) { lock (s_lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_lock) if (Values.Remove(key)) s_dirty = true; }
        public static void DeleteAll() { lock (s_lock) { Values.Clear(); s_dirty = true; } }

        public static void Save()
        {
            lock (s_lock)
            {
                var values = Values;
                File.WriteAllText(s_file, JsonConvert.SerializeObject(values, Formatting.Indented));
                s_dirty = false;
            }
        }

        internal static void SaveIfDirty() { if (s_dirty) Save(); }
        internal static void Reload() { lock (s_lock) { s_values = null; s_dirty = false; } }
    }
}
