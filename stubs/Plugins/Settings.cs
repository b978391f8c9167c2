// Stand-in for Plugin.Settings: the app's saved values, kept as JSON in a file under the user's
// local application data folder, so they last from one start to the next.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();

        class FileSettings : ISettings
        {
            readonly string path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                "Plugin.Settings.json");

            Dictionary<string, object> Load() => File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path))
                : new Dictionary<string, object>();

            T Get<T>(string key, T defaultValue) =>
                Load().TryGetValue(key, out object value) && value != null ? (T)Convert.ChangeType(value, typeof(T)) : defaultValue;

            bool Set(string key, object value)
            {
                var values = Load();
                values[key] = value;
                File.WriteAllText(path, JsonConvert.SerializeObject(values));
                return true;
            }

            /// <summary>
            /// The fileName argument is ignored here, so every value shares one file, while in the
            /// real Plugin.Settings it picks a separate named store.
            /// </summary>
            public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => Get(key, defaultValue);
            public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key, defaultValue);
            public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, value);
            public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value);
        }
    }
}
