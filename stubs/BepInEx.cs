// Stand-in for BepInEx, the mod loader: only the attributes, plug-in base class, logger and
// config file that the mod uses, written from how it calls them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version argument is dropped, so this stub has no Version property, unlike BepInEx,
        /// which parses the version string into one.
        /// </summary>
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        /// <summary>
        /// The GUID is ignored here, unlike BepInEx, which keeps it as the dependency's GUID.
        /// </summary>
        public BepInDependency(string dependencyGuid) { }
    }

    /// <summary>Base of every plug-in: gives it a logger and its config file, as the loader does.</summary>
    public abstract class BaseUnityPlugin
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            // The path here is relative to the working directory, whereas BepInEx places the file
            // under its own config folder.
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes "[Level: Source] message" lines to the console, every level shown.</summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogDebug(object data) => Log("Debug", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level}: {SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// A config file of "[section]" and "key = value" lines. Bound entries take their value from the
    /// file when it holds their key; the file is written again with every bound entry.
    /// </summary>
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), string> _read = new();
        private readonly Dictionary<(string, string), ConfigEntryBase> _entries = new();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath))
                return;
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && equals > 0)
                    _read[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            if (_entries.TryGetValue((section, key), out ConfigEntryBase existing))
                return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            if (_read.TryGetValue((section, key), out string text))
            {
                try { entry.SetSilently((T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)); }
                catch (FormatException) { }
            }
            _entries[(section, key)] = entry;
            Save();
            return entry;
        }

        /// <summary>
        /// Only bound entries are written, so keys read from the file but never bound are lost
        /// here; BepInEx keeps such unbound entries when it saves.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            var lines = new List<string>();
            foreach (var group in _entries.Values.GroupBy(e => e.Section))
            {
                lines.Add("[" + group.Key + "]");
                foreach (ConfigEntryBase entry in group)
                {
                    lines.Add("");
                    if (entry.Description?.Description != null)
                        lines.Add("## " + entry.Description.Description);
                    lines.Add(entry.Key + " = " + Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture));
                }
                lines.Add("");
            }
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, string section, string key, ConfigDescription description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription description)
            : base(configFile, section, key, description)
        {
            SetSilently(defaultValue);
        }

        public event EventHandler SettingChanged;

        public override object BoxedValue => _value;

        /// <summary>Kept inside the description's range; a change is saved and raises SettingChanged.</summary>
        public T Value
        {
            get => _value;
            set
            {
                if (!SetSilently(value))
                    return;
                ConfigFile.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal bool SetSilently(T value)
        {
            if (Description?.AcceptableValues != null)
                value = (T)Description.AcceptableValues.Clamp(value);
            bool changed = !EqualityComparer<T>.Default.Equals(_value, value);
            _value = value;
            return changed;
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// No check that the minimum is below the maximum, unlike BepInEx, which throws on such a
        /// range.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
            => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }
}
