// Stand-in for the Unity engine, written from this project's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
        Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
        Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
        ChineseTraditional, Hindi, Unknown
    }

    public static class Application
    {
        public static event Action quitting;

        // Read each time, so the data folder can change while the process runs.
        internal static string DataDir
        {
            get
            {
                // Taken from TEETH_DATA_DIR or a fixed folder under the user profile; Unity builds
                // persistentDataPath from the company and product names.
                string dir = Environment.GetEnvironmentVariable("TEETH_DATA_DIR");
                return string.IsNullOrEmpty(dir)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "Teeth")
                    : dir;
            }
        }

        public static string persistentDataPath
        {
            get
            {
                string dir = DataDir;
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo c = CultureInfo.CurrentUICulture;
                while (!c.IsNeutralCulture && !c.Parent.Equals(CultureInfo.InvariantCulture)) c = c.Parent;
                if (c.TwoLetterISOLanguageName == "zh")
                    return c.Name.Contains("Hant") || CultureInfo.CurrentUICulture.Name.Contains("Hant")
                        ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                return Enum.TryParse(c.EnglishName, out SystemLanguage lang) ? lang : SystemLanguage.Unknown;
            }
        }

        /// <summary>
        /// Only raises quitting and leaves the process running; Unity's public Application.Quit
        /// also closes the player.
        /// </summary>
        internal static void Quit() { quitting?.Invoke(); }
    }

    public static class Debug
    {
        /// <summary>
        /// Goes to standard error with a prefix; Unity sends it to the Console and the player log.
        /// </summary>
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; } = true;
    }

    // In memory; Save writes playerprefs.json in the data folder, read back at first use there.
    public static class PlayerPrefs
    {
        private const string FileName = "playerprefs.json";
        private static Dictionary<string, object> s_Values;
        private static string s_Dir;

        private static Dictionary<string, object> Values
        {
            get
            {
                string dir = Application.DataDir;
                // Values are reloaded from disk whenever the data folder changes, so unsaved
                // values kept for the old folder are dropped; Unity's PlayerPrefs has no such
                // switch.
                if (s_Values != null && s_Dir == dir) return s_Values;
                s_Dir = dir;
                s_Values = new Dictionary<string, object>();
                string path = Path.Combine(dir, FileName);
                if (!File.Exists(path)) return s_Values;
                JsonObject all = JsonNode.Parse(File.ReadAllText(path)).AsObject();
                foreach (KeyValuePair<string, JsonNode> kv in all["ints"].AsObject()) s_Values[kv.Key] = kv.Value.GetValue<int>();
                foreach (KeyValuePair<string, JsonNode> kv in all["floats"].AsObject()) s_Values[kv.Key] = kv.Value.GetValue<float>();
                foreach (KeyValuePair<string, JsonNode> kv in all["strings"].AsObject()) s_Values[kv.Key] = kv.Value.GetValue<string>();
                return s_Values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) { return Values.TryGetValue(key, out object v) && v is string s ? s : ""; }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value; }

        public static void Save()
        {
            var ints = new JsonObject();
            var floats = new JsonObject();
            var strings = new JsonObject();
            foreach (KeyValuePair<string, object> kv in Values)
            {
                if (kv.Value is int i) ints[kv.Key] = i;
                else if (kv.Value is float f) floats[kv.Key] = f;
                else strings[kv.Key] = (string)kv.Value;
            }
            var all = new JsonObject { ["ints"] = ints, ["floats"] = floats, ["strings"] = strings };
            File.WriteAllText(Path.Combine(Application.persistentDataPath, FileName), all.ToJsonString());
        }
    }
}
