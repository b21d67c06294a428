// Stand-in for Unity's PlayerPrefs: a real store kept as JSON in Application.persistentDataPath, written from the game's calls.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // key -> [kind ("i" or "s"), value]
        static Dictionary<string, string[]> store;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string[]> Store
        {
            get
            {
                if (store == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    store = File.Exists(loadedFrom) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(loadedFrom)) : new Dictionary<string, string[]>();
                }
                return store;
            }
        }

        /// <summary>Forgets the memory copy; the next access reloads from the current data path.</summary>
        public static void HostReset() => store = null;

        static string Get(string key, string kind) => Store.TryGetValue(key, out var v) && v[0] == kind ? v[1] : null;
        /// <summary>
        /// Every change rewrites the whole file at once, whereas Unity keeps changes in memory
        /// until Save is called or the application quits.
        /// </summary>
        static void Set(string key, string kind, string value) { Store[key] = new[] { kind, value }; Save(); }

        public static int GetInt(string key, int defaultValue = 0) => Get(key, "i") is string s ? int.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key, "s") ?? defaultValue;
        public static void SetInt(string key, int value) => Set(key, "i", value.ToString(CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, "s", value ?? "");
        public static bool HasKey(string key) => Store.ContainsKey(key);
        public static void DeleteKey(string key) { if (Store.Remove(key)) Save(); }
        public static void DeleteAll() { Store.Clear(); Save(); }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Store));
        }
    }
}
