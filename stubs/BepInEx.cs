// Stand-in for BepInEx 5, the mod loader: only what FullRecycle calls. Logs go to the console and the
// config file lives at BepInEx/config/<GUID>.cfg under the working directory, as in a game folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID, string MinimumDependencyVersion)
        {
        }
    }

    public abstract class BaseUnityPlugin
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{_sourceName}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{_sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigDescription
    {
        public ConfigDescription(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section, Key, Description;
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// This is a plain property here. In BepInEx, setting Value raises SettingChanged and saves
        /// the file, so writes made after Bind are never saved by this stub.
        /// </summary>
        public T Value { get; set; }
        internal override string Text => Value is bool value ? (value ? "true" : "false") : Convert.ToString(Value, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<(string, string), string> _stored = new Dictionary<(string, string), string>();
        private readonly Dictionary<(string, string), ConfigEntryBase> _entries = new Dictionary<(string, string), ConfigEntryBase>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path))
                return;

            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(line => line.Trim()))
            {
                int split = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (split > 0 && !line.StartsWith("#"))
                    _stored[(section, line.Substring(0, split).Trim())] = line.Substring(split + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            if (_entries.TryGetValue((section, key), out ConfigEntryBase bound))
                return (ConfigEntry<T>)bound;

            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = configDescription?.Description, Value = defaultValue };
            if (_stored.TryGetValue((section, key), out string stored))
                entry.Value = (T)Convert.ChangeType(stored, typeof(T), CultureInfo.InvariantCulture);

            _entries[(section, key)] = entry;
            Save();
            return entry;
        }

        /// <summary>
        /// Writes only the description line and key = value for each entry, without the file header
        /// and the setting type and default value lines that BepInEx writes.
        /// </summary>
        private void Save()
        {
            var text = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.Values.GroupBy(entry => entry.Section))
            {
                text.AppendLine($"[{section.Key}]").AppendLine();
                foreach (ConfigEntryBase entry in section)
                    text.AppendLine($"## {entry.Description}").AppendLine($"{entry.Key} = {entry.Text}").AppendLine();
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, text.ToString());
        }
    }
}
