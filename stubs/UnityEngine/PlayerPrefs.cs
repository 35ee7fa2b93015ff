// Stand-in for Unity's PlayerPrefs: typed values per key (int, float or string), visible at once,
// written to a small text file under StandIn.PersistentDataPath by Save() and read back on first use
// after a StandIn.Reset (which clears what is in memory; the file belongs to the per-test folder).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        internal const string FileName = "PlayerPrefs.txt";

        private static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        private static bool s_Loaded;

        static PlayerPrefs()
        {
            StandIn.Resetting += () => { s_Values.Clear(); s_Loaded = false; };
        }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static bool HasKey(string key)
        {
            Load();
            return key != null && s_Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Load();
            if (key != null) s_Values.Remove(key);
        }

        public static void DeleteAll()
        {
            Load();
            s_Values.Clear();
        }

        // One line per key: type letter (i, f, s), the key and the value, URL-escaped, tab-separated.
        public static void Save()
        {
            Load();
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in s_Values)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string value = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                sb.Append(type).Append('\t').Append(Uri.EscapeDataString(kv.Key)).Append('\t').Append(Uri.EscapeDataString(value)).Append('\n');
            }
            Directory.CreateDirectory(StandIn.PersistentDataPath);
            File.WriteAllText(FilePath, sb.ToString());
        }

        private static string FilePath { get { return Path.Combine(StandIn.PersistentDataPath, FileName); } }

        // A value of another type than asked for reads as the default (an int key read as a string gives "").
        private static T Get<T>(string key, T defaultValue)
        {
            Load();
            object value;
            if (key != null && s_Values.TryGetValue(key, out value) && value is T) return (T)value;
            return defaultValue;
        }

        private static void Set(string key, object value)
        {
            if (key == null) throw new ArgumentNullException("key");
            Load();
            s_Values[key] = value;
        }

        private static void Load()
        {
            if (s_Loaded) return;
            s_Loaded = true;
            if (!File.Exists(FilePath)) return;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Uri.UnescapeDataString(parts[1]);
                string text = Uri.UnescapeDataString(parts[2]);
                if (parts[0] == "i") s_Values[key] = int.Parse(text, CultureInfo.InvariantCulture);
                else if (parts[0] == "f") s_Values[key] = float.Parse(text, CultureInfo.InvariantCulture);
                else s_Values[key] = text;
            }
        }
    }
}
