// Stand-in for the Unity engine's PlayerPrefs (stubs/UnityEngine): a JSON file under Application.persistentDataPath, written by Save.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, JToken> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, JToken> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, JToken>()
                        : new Dictionary<string, JToken>();
                return values;
            }
        }

        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value;
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v.Type == JTokenType.Integer ? (int)v : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out var v) && v.Type == JTokenType.Float ? (float)v : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v.Type == JTokenType.String ? (string)v : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        /// <summary>
        /// Only Save writes the file, so unsaved values are lost when the process ends, whereas
        /// Unity also writes prefs when the application quits.
        /// </summary>
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        internal static void Reload() => values = null;
    }
}
