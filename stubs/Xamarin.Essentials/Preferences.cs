// Stand-in for Xamarin.Essentials.Preferences (replaces the served package, whose netstandard build throws on this
// platform): string values kept as JSON in StandIn.DataDirectory/preferences.json, read lazily, written on each change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object _lock = new object();
        static Dictionary<string, string> _values;
        static string _loadedFrom;

        static string FilePath => Path.Combine(StandIn.DataDirectory, "preferences.json");

        static Dictionary<string, string> Values
        {
            get
            {
                var path = FilePath;
                if (_values == null || _loadedFrom != path)
                {
                    _values = File.Exists(path)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                        : new Dictionary<string, string>();
                    _loadedFrom = path;
                }
                return _values;
            }
        }

        static void Save()
        {
            Directory.CreateDirectory(StandIn.DataDirectory);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(_values, Formatting.Indented));
        }

        public static bool ContainsKey(string key)
        {
            lock (_lock)
                return Values.ContainsKey(key);
        }

        public static string Get(string key, string defaultValue)
        {
            lock (_lock)
                return Values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            lock (_lock)
            {
                if (value == null)
                    Values.Remove(key);
                else
                    Values[key] = value;
                Save();
            }
        }
    }
}
