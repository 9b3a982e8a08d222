// Stand-in for Unity's PlayerPrefs: typed values in memory; Save writes one text file that the next run reads back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Values live in a dictionary that is filled from one text file on first access, and Save
    /// rewrites the whole file. Unity keeps prefs in a per-platform store, not in a file whose path
    /// the host can change, and changing FilePath here drops any values not yet saved.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static bool loaded;
        static string filePath = "playerprefs.txt";

        // The saved file; setting it drops what is in memory and reads the new file at next access.
        public static string FilePath
        {
            get { return filePath; }
            set { filePath = value; values.Clear(); loaded = false; }
        }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static void DeleteAll() { Load(); values.Clear(); }

        // One line a key: type (i, f or s), key and value separated by tabs, with \ tab and newlines escaped.
        public static void Save()
        {
            Load();
            var sb = new StringBuilder();
            foreach (var kv in values)
            {
                string type, text;
                if (kv.Value is int) { type = "i"; text = ((int)kv.Value).ToString(CultureInfo.InvariantCulture); }
                else if (kv.Value is float) { type = "f"; text = ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture); }
                else { type = "s"; text = (string)kv.Value; }
                sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(text)).Append('\n');
            }
            File.WriteAllText(filePath, sb.ToString(), new UTF8Encoding(false));
        }

        static T Get<T>(string key, T defaultValue)
        {
            Load();
            object v;
            return values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
        }

        static void Set(string key, object value)
        {
            Load();
            values[key] = value;
        }

        static void Load()
        {
            if (loaded) return;
            loaded = true;
            if (!File.Exists(filePath)) return;
            foreach (string line in File.ReadAllLines(filePath, Encoding.UTF8))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[1]), text = Unescape(parts[2]);
                int i;
                float f;
                if (parts[0] == "i" && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) values[key] = i;
                else if (parts[0] == "f" && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) values[key] = f;
                else if (parts[0] == "s") values[key] = text;
            }
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c != '\\' || i + 1 == s.Length) { sb.Append(c); continue; }
                char n = s[++i];
                sb.Append(n == 't' ? '\t' : n == 'r' ? '\r' : n == 'n' ? '\n' : n);
            }
            return sb.ToString();
        }
    }
}
