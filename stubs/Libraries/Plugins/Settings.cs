// Stand-in for Xam.Plugins.Settings (not served by any registry): the app's key/values are kept
// in the file settings.json in the working folder, so they survive a restart as on a phone.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public class SettingsImplementation : ISettings
    {
        const string FileName = "settings.json";

        Dictionary<string, string> Load()
        {
            return File.Exists(FileName)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FileName))
                : new Dictionary<string, string>();
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            lock (this)
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        /// <summary>A null value removes the key.</summary>
        public bool AddOrUpdateValue(string key, string value, string fileName = null)
        {
            lock (this)
            {
                var values = Load();
                if (value == null) values.Remove(key);
                else values[key] = value;
                File.WriteAllText(FileName, JsonConvert.SerializeObject(values));
                return true;
            }
        }
    }

    public static class CrossSettings
    {
        public static ISettings Current { get; } = new SettingsImplementation();
    }
}
