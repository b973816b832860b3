// Stand-in for the loader's cfg files: entries bound by section and key, read from the file on
// disk when the file is made and again on Reload. Nothing is written back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        private Dictionary<(string, string), string> values;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath;
            values = Read();
        }

        /// <summary>An entry holding the value that the file had for the key when last read, or the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue)
        {
            var entry = new ConfigEntry<T> { Section = section, Key = key, Value = defaultValue };
            entries.Add(entry);
            if (values.TryGetValue((section, key), out string text)) entry.SetSerializedValue(text);
            return entry;
        }

        /// <summary>Sets every bound entry that the file on disk holds to the value there.</summary>
        public void Reload()
        {
            values = Read();
            foreach (ConfigEntryBase entry in entries)
            {
                if (values.TryGetValue((entry.Section, entry.Key), out string text)) entry.SetSerializedValue(text);
            }
        }

        /// <summary>'key = value' lines under their [section]; '#' starts a comment. A missing file holds nothing.</summary>
        private Dictionary<(string, string), string> Read()
        {
            var read = new Dictionary<(string, string), string>();
            string section = "";
            foreach (string raw in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    read[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
            return read;
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; internal set; }

        public string Key { get; internal set; }

        internal abstract void SetSerializedValue(string text);
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value { get; set; }

        /// <summary>A value that does not read as T leaves the entry as it was.</summary>
        internal override void SetSerializedValue(string text)
        {
            try
            {
                Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
            }
        }
    }
}
