// Stand-in for UnityEngine.PlayerPrefs: key/value preferences kept in Application.persistentDataPath/PlayerPrefs.json.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{

    public static partial class PlayerPrefs
    {
        static readonly object s_Lock = new object();
        static Dictionary<string, JValue> s_Values;
        static string s_LoadedFrom;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, JValue> Values
        {
            get
            {
                var path = FilePath;
                if (s_Values != null && s_LoadedFrom == path) return s_Values;
                s_Values = new Dictionary<string, JValue>();
                s_LoadedFrom = path;
                try
                {
                    if (File.Exists(path))
                        foreach (var p in JObject.Parse(File.ReadAllText(path)).Properties()) if (p.Value is JValue v) s_Values[p.Name] = v;
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: unreadable " + path + ": " + e.Message); }
                return s_Values;
            }
        }

        public static void SetInt(string key, int value) { lock (s_Lock) Values[key] = new JValue(value); }
        public static void SetString(string key, string value) { lock (s_Lock) Values[key] = new JValue(value ?? ""); }
        public static int GetInt(string key, int defaultValue) { lock (s_Lock) return Values.TryGetValue(key, out var v) && v.Type == JTokenType.Integer ? (int)(long)v.Value : defaultValue; }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) { lock (s_Lock) return Values.TryGetValue(key, out var v) && v.Type == JTokenType.String ? (string)v.Value : defaultValue; }
        public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) Values.Remove(key); }
        public static void Save()
        {
            lock (s_Lock)
            {
                if (s_Values == null) return;
                var o = new JObject();
                foreach (var kv in s_Values) o[kv.Key] = kv.Value;
                var tmp = FilePath + ".tmp";
                File.WriteAllText(tmp, o.ToString(Formatting.Indented));
                if (File.Exists(FilePath)) File.Delete(FilePath);
                File.Move(tmp, FilePath);
            }
        }
    }
}
