// Stand-in for the Unity engine: PlayerPrefs, kept in a JSON file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> s_Values;
        private static readonly object s_Lock = new object();

        public static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Forget() { lock (s_Lock) s_Values = null; }

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, JsonElement>();
                try
                {
                    if (File.Exists(FilePath))
                        s_Values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) ?? s_Values;
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs file unreadable, starting empty: " + e.Message); }
                return s_Values;
            }
        }

        private static void Set(string key, object value)
        {
            // Every set writes the whole file straight away through Save. Unity keeps changes in
            // memory until Save is called or the application quits.
            lock (s_Lock) { Values[key] = JsonSerializer.SerializeToElement(value); Save(); }
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue)
        {
            lock (s_Lock)
            {
                if (!Values.TryGetValue(key, out JsonElement e) || e.ValueKind != JsonValueKind.Number) return defaultValue;
                return e.TryGetInt32(out int i) ? i : (int)e.GetDouble();
            }
        }
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue)
        {
            lock (s_Lock) return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? (float)e.GetDouble() : defaultValue;
        }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue)
        {
            lock (s_Lock) return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }
        public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) { if (Values.Remove(key)) Save(); } }
        public static void DeleteAll() { lock (s_Lock) { Values.Clear(); Save(); } }

        public static void Save()
        {
            lock (s_Lock)
            {
                if (s_Values == null) return;
                string tmp = FilePath + ".tmp";
                File.WriteAllText(tmp, JsonSerializer.Serialize(s_Values));
                File.Move(tmp, FilePath, true);
            }
        }
    }
}
