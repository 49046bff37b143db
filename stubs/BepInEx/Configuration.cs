// Stand-in for BepInEx's configuration: a .cfg file of [sections] with described, typed entries.
// Bind writes the file; Reload reads it again and sets every bound entry.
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
        private readonly BepInPlugin? m_owner;
        private readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();
        // The values the file held when it was opened.
        private readonly Dictionary<(string, string), string> m_read;

        public ConfigFile(string configPath, BepInPlugin? owner)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            m_owner = owner;
            m_read = File.Exists(ConfigFilePath) ? ReadValues() : new Dictionary<(string, string), string>();
        }

        public string ConfigFilePath { get; }

        // An entry takes the value the file already holds, else its default; the file is written
        // with every entry bound so far.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(section, key, defaultValue, description);
            // Binding the same section and key again adds a second entry here, unlike BepInEx,
            // which returns the entry already bound.
            if (m_read.TryGetValue((section, key), out string text)) entry.SetSerializedValue(text);
            m_entries.Add(entry);
            Save();
            return entry;
        }

        // Reads the file again; each bound entry whose value changed raises SettingChanged.
        public void Reload()
        {
            Dictionary<(string, string), string> values = ReadValues();
            foreach (ConfigEntryBase entry in m_entries)
            {
                if (values.TryGetValue((entry.Section, entry.Key), out string text)) entry.SetSerializedValue(text);
            }
        }

        private Dictionary<(string, string), string> ReadValues()
        {
            var values = new Dictionary<(string, string), string>();
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.IndexOf('=') is int eq and > 0)
                    values[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
            return values;
        }

        private void Save()
        {
            var text = new StringBuilder();
            if (m_owner != null)
                text.Append($"## Settings file was created by plugin {m_owner.Name} v{m_owner.Version}\n## Plugin GUID: {m_owner.GUID}\n");
            foreach (IGrouping<string, ConfigEntryBase> section in m_entries.GroupBy(entry => entry.Section))
            {
                text.Append($"\n[{section.Key}]\n");
                foreach (ConfigEntryBase entry in section)
                {
                    // Enum entries get no list of acceptable values here, unlike BepInEx, which
                    // writes one below the setting type.
                    text.Append($"\n## {entry.Description}\n# Setting type: {entry.SettingType.Name}\n");
                    text.Append($"# Default value: {ConfigEntryBase.Serialize(entry.DefaultValue)}\n");
                    text.Append($"{entry.Key} = {ConfigEntryBase.Serialize(entry.BoxedValue)}\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, string description)
        {
            Section = section;
            Key = key;
            Description = description;
        }

        public string Section { get; }
        public string Key { get; }
        public string Description { get; }
        public abstract Type SettingType { get; }
        public abstract object DefaultValue { get; }
        public abstract object BoxedValue { get; }

        public event EventHandler? SettingChanged;

        protected void OnSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);

        // Text the file can't be read as leaves the value as it was.
        internal void SetSerializedValue(string text)
        {
            // A value that can't be parsed is dropped here without any log line, unlike BepInEx,
            // which logs a warning.
            try { SetBoxedValue(Deserialize(text, SettingType)); }
            catch (Exception e) when (e is FormatException or ArgumentException or OverflowException) { }
        }

        protected abstract void SetBoxedValue(object value);

        // Flags enums are written as "Building, Mining".
        internal static string Serialize(object value) => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";

        private static object Deserialize(string text, Type type) =>
            type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T m_value;

        internal ConfigEntry(string section, string key, T defaultValue, string description) : base(section, key, description)
        {
            Default = defaultValue;
            m_value = defaultValue;
        }

        public T Default { get; }

        // Setting a different value raises SettingChanged.
        public T Value
        {
            get => m_value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(m_value, value)) return;
                // Setting a value leaves the file as it was here, unlike BepInEx, which saves the
                // file when SaveOnConfigSet is on, as it is by default.
                m_value = value;
                OnSettingChanged();
            }
        }

        public override Type SettingType => typeof(T);
        public override object DefaultValue => Default!;
        public override object BoxedValue => m_value!;

        protected override void SetBoxedValue(object value) => Value = (T)value;
    }

    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers { get; }
    }
}
