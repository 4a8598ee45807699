// Stand-in for Unity's UnityEngine.RemoteSettings: values from the local JSON object file named by RemoteSettings.file; Updated raised once at startup.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();

        public static event UpdatedEventHandler Updated;

        /// <summary>Path of a JSON object file ({"key": value, ...}); null = no remote settings. Default: $REMOTE_SETTINGS_FILE.</summary>
        public static string file = Environment.GetEnvironmentVariable("REMOTE_SETTINGS_FILE");

        static Dictionary<string, JsonElement> loadedValues = null;

        /// <summary>As Unity keeps the last fetched values, they can be read before the startup load (the file is read at first use).</summary>
        static Dictionary<string, JsonElement> values
        {
            get
            {
                if (loadedValues == null) Load();
                return loadedValues;
            }
        }

        /// <summary>Called by the engine once after the scene's objects woke: loads the file, then raises Updated.</summary>
        internal static void LoadAndRaise()
        {
            Load();
            UpdatedEventHandler handler = Updated;
            if (handler != null)
                handler();
        }

        static void Load()
        {
            loadedValues = new Dictionary<string, JsonElement>();
            if (!string.IsNullOrEmpty(file))
            {
                try
                {
                    Dictionary<string, JsonElement> loaded = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file));
                    if (loaded != null)
                        loadedValues = loaded;
                }
                catch (Exception e)
                {
                    if (!(e is IOException || e is JsonException || e is UnauthorizedAccessException))
                        throw;
                    Debug.LogWarning("RemoteSettings: cannot read " + file + ": " + e.Message);
                }
            }
        }

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            JsonElement e;
            if (values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number)
            {
                int i;
                return e.TryGetInt32(out i) ? i : (int)e.GetDouble();
            }
            return defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            JsonElement e;
            if (values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number)
                return (float)e.GetDouble();
            return defaultValue;
        }

        public static bool GetBool(string key, bool defaultValue = false)
        {
            JsonElement e;
            if (values.TryGetValue(key, out e))
            {
                if (e.ValueKind == JsonValueKind.True) return true;
                if (e.ValueKind == JsonValueKind.False) return false;
                if (e.ValueKind == JsonValueKind.Number) return e.GetDouble() != 0;
            }
            return defaultValue;
        }
    }
}
