// Stand-in for the Plugin.Settings library (Xam.Plugins.Settings, not served here): the key/value store
// behind GalveLix.Helpers.Settings, kept in a file in the device's data folder (MELLATEC_DATA_DIR).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
        void Remove(string key);
        bool Contains(string key);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        static FileSettings current;

        public static ISettings Current
        {
            get
            {
                var path = FileSettings.StorePath();
                // Unlike the library, which keeps one lazily created instance, a new store is
                // loaded from the file whenever the data folder points somewhere else.
                if (current == null || current.Path != path)
                    current = new FileSettings(path);
                return current;
            }
        }
    }

    /// <summary>One "key=value" line a setting, values escaped; the file is rewritten on each change.</summary>
    class FileSettings : ISettings
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public readonly string Path;

        public static string StorePath()
        {
            var folder = Environment.GetEnvironmentVariable("MELLATEC_DATA_DIR");
            if (string.IsNullOrEmpty(folder))
                folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MellaTec");
            return System.IO.Path.Combine(folder, "settings.txt");
        }

        public FileSettings(string path)
        {
            Path = path;
            if (!File.Exists(path))
                return;
            foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
            {
                var at = line.IndexOf('=');
                if (at > 0)
                    values[line.Substring(0, at)] = Uri.UnescapeDataString(line.Substring(at + 1));
            }
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            lock (values)
                return values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public bool GetValueOrDefault(string key, bool defaultValue)
        {
            var value = GetValueOrDefault(key, (string)null);
            // Booleans are stored as the text True or False and read back with bool.Parse, unlike
            // the library on Android, which keeps them as typed preferences.
            return value == null ? defaultValue : bool.Parse(value);
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            if (value == null)
            {
                Remove(key);
                return true;
            }
            lock (values)
            {
                values[key] = value;
                Save();
            }
            return true;
        }

        public bool AddOrUpdateValue(string key, bool value)
        {
            return AddOrUpdateValue(key, value.ToString());
        }

        public void Remove(string key)
        {
            lock (values)
                if (values.Remove(key))
                    Save();
        }

        public bool Contains(string key)
        {
            lock (values)
                return values.ContainsKey(key);
        }

        void Save()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            var text = new StringBuilder();
            foreach (var pair in values)
                text.Append(pair.Key).Append('=').Append(Uri.EscapeDataString(pair.Value)).Append('\n');
            File.WriteAllText(Path, text.ToString(), Encoding.UTF8);
        }
    }
}
