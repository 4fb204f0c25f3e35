// Stand-in for UnityEngine.PlayerPrefs (Unity engine): key-value settings kept in a JSON file in the host's data folder.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values = new Dictionary<string, object>();

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); }
        }

        internal static void Load()
        {
            values = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                : new Dictionary<string, object>();
        }

        /// <summary>
        /// Values reach the file only when this is called. Unity's PlayerPrefs also writes them to
        /// disk when the application quits, and nothing in this class does that.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
        }

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            values.Remove(key);
        }

        public static void DeleteAll()
        {
            values.Clear();
        }

        public static void SetInt(string key, int value)
        {
            values[key] = (long)value;
        }

        public static void SetFloat(string key, float value)
        {
            values[key] = (double)value;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return values.TryGetValue(key, out var v) && v is long l ? (int)l : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return values.TryGetValue(key, out var v) && v is double d ? (float)d : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        }
    }
}
