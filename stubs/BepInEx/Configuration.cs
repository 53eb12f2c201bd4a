// Stand-in for BepInEx's configuration: a file of "[Section]" and "key = value" lines, read, bound
// to typed entries, clamped, saved and reloaded for real. Values that no entry is bound to are kept
// and written back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string Section, string Key), ConfigEntryBase> _entries = new();
        private readonly Dictionary<(string Section, string Key), string> _orphans = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
            if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// Returns the entry already bound to the key, else a new one holding the value read from the
        /// file, else the default.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // BepInEx throws on a section or key that holds characters such as '=', brackets or a
            // line break, but this stub binds any section or key.
            if (_entries.TryGetValue((section, key), out var bound)) return (ConfigEntry<T>)bound;
            var entry = new ConfigEntry<T>(this, defaultValue, configDescription);
            _entries[(section, key)] = entry;
            if (_orphans.Remove((section, key), out var text)) entry.SetSerializedValue(text);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        /// <summary>
        /// Reads the file again; each bound entry takes its value from it, raising SettingChanged when
        /// the value changes.
        /// </summary>
        public void Reload()
        {
            _orphans.Clear();
            string section = "";
            foreach (var line in File.ReadAllLines(ConfigFilePath).Select(line => line.Trim()))
            {
                if (line.StartsWith('[') && line.EndsWith(']'))
                    section = line[1..^1];
                else if (!line.StartsWith('#') && line.IndexOf('=') is var split and > 0)
                {
                    var key = (section, line[..split].Trim());
                    var text = line[(split + 1)..].Trim();
                    if (_entries.TryGetValue(key, out var entry)) entry.SetSerializedValue(text);
                    else _orphans[key] = text;
                }
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            // This stub writes each entry's description as its only comment line, while BepInEx
            // also writes the setting type, the default value and the acceptable values as
            // comments.
            var lines = _entries.Select(pair => (pair.Key, Text: pair.Value.GetSerializedValue(), pair.Value.Description.Description))
                .Concat(_orphans.Select(pair => (pair.Key, Text: pair.Value, Description: (string)null)))
                .GroupBy(item => item.Key.Section)
                .OrderBy(group => group.Key, StringComparer.Ordinal)
                .SelectMany(group => group
                    .SelectMany(item => string.IsNullOrEmpty(item.Description)
                        ? new[] { $"{item.Key.Key} = {item.Text}" }
                        : new[] { $"## {item.Description}", $"{item.Key.Key} = {item.Text}" })
                    .Prepend($"[{group.Key}]")
                    .Append(""));
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDescription description)
        {
            ConfigFile = configFile;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDescription Description { get; }

        internal abstract string GetSerializedValue();
        internal abstract void SetSerializedValue(string text);

        /// <summary>
        /// Backslashes and line breaks are escaped, so a text with new lines stays on one line.
        /// </summary>
        protected static string Escape(string text) => text.Replace("\\", @"\\").Replace("\n", @"\n").Replace("\r", @"\r");

        protected static string Unescape(string text) =>
            Regex.Replace(text, @"\\(.)", match => match.Groups[1].Value switch { "n" => "\n", "r" => "\r", var other => other });
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, T defaultValue, ConfigDescription description) : base(configFile, description)
        {
            _value = Clamp(defaultValue);
        }

        public event EventHandler SettingChanged;

        /// <summary>
        /// Kept inside the description's acceptable values. A change raises SettingChanged, and
        /// saves the file when SaveOnConfigSet is on.
        /// </summary>
        public T Value
        {
            get => _value;
            set
            {
                value = Clamp(value);
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private T Clamp(T value) => Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);

        internal override string GetSerializedValue() =>
            _value is string text ? Escape(text) : Convert.ToString(_value, CultureInfo.InvariantCulture);

        internal override void SetSerializedValue(string text) =>
            Value = typeof(T) == typeof(string) ? (T)(object)Unescape(text) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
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
        /// BepInEx throws when minValue is not below maxValue, but this stub accepts any pair.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }
}
