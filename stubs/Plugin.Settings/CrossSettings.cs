// Stand-in for the Xam.Plugins.Settings package (Plugin.Settings namespaces): the platform's
// preferences store is a JSON file of key/value strings in the phone's data folder, named by the
// SELRIVIO_DATA_DIR environment variable (the working folder when it is not set).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool AddOrUpdateValue(string key, string value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static bool IsSupported => true;

        public static ISettings Current { get; } = new FileSettings();

        class FileSettings : ISettings
        {
            readonly object fileLock = new object();

            static string FilePath => Path.Combine(Environment.GetEnvironmentVariable("SELRIVIO_DATA_DIR") ?? Directory.GetCurrentDirectory(), "settings.json");

            Dictionary<string, string> Read()
            {
                return File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
            }

            public string GetValueOrDefault(string key, string defaultValue)
            {
                lock (fileLock)
                    return Read().TryGetValue(key, out var value) ? value : defaultValue;
            }

            public bool AddOrUpdateValue(string key, string value)
            {
                lock (fileLock)
                {
                    var values = Read();
                    values[key] = value;
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
                    return true;
                }
            }
        }
    }
}
