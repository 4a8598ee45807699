// Stand-in for Unity's UnityEngine.PlayerPrefs: in memory, read lazily from PlayerPrefs.json under Application.persistentDataPath; Save writes it back.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        public const string FileName = "PlayerPrefs.json";

        // One key holds one kind of value, as in Unity.
        class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store store = null;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, FileName); }
        }

        static JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        static Store Data
        {
            get
            {
                if (store == null)
                    store = Load();
                return store;
            }
        }

        static Store Load()
        {
            string path = FilePath;
            if (File.Exists(path))
            {
                try
                {
                    Store loaded = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), jsonOptions);
                    if (loaded != null)
                    {
                        if (loaded.ints == null) loaded.ints = new Dictionary<string, int>();
                        if (loaded.floats == null) loaded.floats = new Dictionary<string, float>();
                        if (loaded.strings == null) loaded.strings = new Dictionary<string, string>();
                        return loaded;
                    }
                }
                catch (JsonException e)
                {
                    Debug.LogWarning("PlayerPrefs: unreadable " + path + ": " + e.Message);
                }
            }
            return new Store();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int value;
            return Data.ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string value;
            return Data.strings.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            DeleteKey(key);
            Data.ints[key] = value;
        }

        public static void SetString(string key, string value)
        {
            DeleteKey(key);
            Data.strings[key] = value ?? "";
        }

        public static bool HasKey(string key)
        {
            Store d = Data;
            return d.ints.ContainsKey(key) || d.floats.ContainsKey(key) || d.strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Store d = Data;
            d.ints.Remove(key);
            d.floats.Remove(key);
            d.strings.Remove(key);
        }

        public static void Save()
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(Data, jsonOptions));
        }
    }
}
