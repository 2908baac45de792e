// Stand-in for BepInEx 5's configuration: a settings file of "[Section]" and "Key = value"
// lines that is really read and written, entries bound to it, value ranges and keyboard
// shortcuts. Values that nothing binds stay as orphans until they are saved back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                Reload();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public ICollection<ConfigDefinition> Keys => _entries.Keys;
        public ConfigEntryBase this[ConfigDefinition key] => _entries[key];

        /// <summary>Values read from the file that no entry has bound yet.</summary>
        private Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        /// <summary>
        /// BepInEx rejects a type that its TOML converter cannot handle with an ArgumentException;
        /// this stub binds any type.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            if (_entries.TryGetValue(definition, out var existing))
            {
                return (ConfigEntry<T>) existing;
            }
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            if (OrphanedEntries.TryGetValue(definition, out var stored))
            {
                entry.SetSerializedValue(stored);
                OrphanedEntries.Remove(definition);
            }
            _entries[definition] = entry;
            if (SaveOnConfigSet)
            {
                Save();
            }
            return entry;
        }

        /// <summary>
        /// Unlike BepInEx, this Reload does not first clear earlier orphaned values and raises no
        /// ConfigReloaded event.
        /// </summary>
        public void Reload()
        {
            var section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                var eq = line.IndexOf('=');
                if (line.StartsWith("#") || eq < 0)
                {
                    continue;
                }
                var definition = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                var value = line.Substring(eq + 1).Trim();
                if (_entries.TryGetValue(definition, out var entry))
                {
                    entry.SetSerializedValue(value);
                }
                else
                {
                    OrphanedEntries[definition] = value;
                }
            }
        }

        /// <summary>
        /// BepInEx also writes a header naming the plug-in and, for each entry, comment lines with
        /// its setting type, default value and acceptable values; this stub writes only the
        /// description line.
        /// </summary>
        public void Save()
        {
            var lines = _entries.Values
                .Select(e => new { e.Definition, Value = e.GetSerializedValue(), Note = e.Description?.Description })
                .Concat(OrphanedEntries.Select(o => new { Definition = o.Key, o.Value, Note = (string) null }));
            var text = new StringBuilder();
            foreach (var section in lines.GroupBy(l => l.Definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                text.AppendLine("[" + section.Key + "]");
                foreach (var line in section)
                {
                    text.AppendLine();
                    if (!string.IsNullOrEmpty(line.Note))
                    {
                        text.AppendLine("## " + line.Note);
                    }
                    text.AppendLine(line.Definition.Key + " = " + line.Value);
                }
                text.AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        internal void Changed()
        {
            if (SaveOnConfigSet)
            {
                Save();
            }
        }
    }

    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        /// <summary>
        /// BepInEx throws ArgumentException for sections or keys with characters such as '=',
        /// brackets, quotes or line breaks, or with surrounding whitespace; this stub takes any
        /// string.
        /// </summary>
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other)
        {
            return other != null && Section == other.Section && Key == other.Key;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ConfigDefinition);
        }

        public override int GetHashCode()
        {
            return (Section + "\n" + Key).GetHashCode();
        }

        public override string ToString()
        {
            return Section + "." + Key;
        }
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// BepInEx throws ArgumentException unless minValue is lower than maxValue; this stub
        /// accepts any pair.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            var v = (T) value;
            return MinValue.CompareTo(v) > 0 ? MinValue : MaxValue.CompareTo(v) < 0 ? MaxValue : v;
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue()
        {
            var value = BoxedValue;
            return value is bool b ? (b ? "true" : "false")
                : value is KeyboardShortcut k ? k.Serialize()
                : value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture)
                : value?.ToString() ?? "";
        }

        /// <summary>Takes the value from its text; text that does not read as the setting's type leaves the value as it was.</summary>
        public void SetSerializedValue(string value)
        {
            try
            {
                BoxedValue = SettingType == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(value)
                    : SettingType.IsEnum ? Enum.Parse(SettingType, value, true)
                    : Convert.ChangeType(value, SettingType, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                // BepInEx catches any exception here and logs a warning through its own logging;
                // this stub catches only these three kinds and writes to the console.
                Console.WriteLine("[BepInEx] " + Definition + ": \"" + value + "\" is not a " + SettingType.Name);
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            _value = Clamp(defaultValue);
        }

        /// <summary>Kept inside the entry's acceptable values; a change is saved when the file saves on every set.</summary>
        public T Value
        {
            get => _value;
            // BepInEx also raises SettingChanged on the entry and on its ConfigFile after a
            // change; this stub has no such events.
            set
            {
                var clamped = Clamp(value);
                if (!Equals(clamped, _value))
                {
                    _value = clamped;
                    ConfigFile.Changed();
                }
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T) value;
        }

        private T Clamp(T value)
        {
            var range = Description?.AcceptableValues;
            return range != null ? (T) range.Clamp(value) : value;
        }
    }

    public struct KeyboardShortcut
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut();
        private readonly KeyCode[] _keys;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            _keys = new[] { mainKey }.Concat(modifiers).ToArray();
        }

        public KeyCode MainKey => _keys != null && _keys.Length > 0 ? _keys[0] : KeyCode.None;
        public IEnumerable<KeyCode> Modifiers => _keys != null ? _keys.Skip(1) : Enumerable.Empty<KeyCode>();

        /// <summary>"LeftControl + F8": modifiers first, the main key last; empty when unbound.</summary>
        public string Serialize()
        {
            return MainKey == KeyCode.None ? "" : string.Join(" + ", Modifiers.Concat(new[] { MainKey }));
        }

        public static KeyboardShortcut Deserialize(string text)
        {
            var keys = text.Split('+').Select(k => k.Trim()).Where(k => k.Length > 0)
                .Select(k => (KeyCode) Enum.Parse(typeof(KeyCode), k, true)).ToArray();
            return keys.Length == 0 ? Empty : new KeyboardShortcut(keys[keys.Length - 1], keys.Take(keys.Length - 1).ToArray());
        }

        public override string ToString()
        {
            return Serialize();
        }
    }
}
