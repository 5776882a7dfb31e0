// Stand-in for BepInEx (BepInEx.dll), which no registry serves here: only the members that the
// plugin and the example call. The configuration part does the real work: each plugin's entries live
// in <game root>/BepInEx/config/<GUID>.cfg, in the "[Section]" then "Key = value" text form.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public static class Paths
    {
        public static string GameRootPath { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version argument is dropped and there is no Version property, unlike BepInEx, which
        /// parses the version and exposes it.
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
    public sealed class BepInProcess : Attribute
    {
        /// <summary>
        /// The process name is ignored, so nothing limits which process loads the plugin, whereas
        /// BepInEx loads it only in the named process.
        /// </summary>
        public BepInProcess(string processName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            /// <summary>
            /// Only SoftDependency is declared, whereas BepInEx also has HardDependency.
            /// </summary>
            SoftDependency = 2
        }

        /// <summary>
        /// The GUID and flags are ignored, so no dependency is checked or ordered, unlike BepInEx.
        /// </summary>
        public BepInDependency(string guid, DependencyFlags flags)
        {
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.GameRootPath, "BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }

        protected ManualLogSource Logger { get; }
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

        public void LogInfo(object data)
        {
            Log("Info", data);
        }

        public void LogWarning(object data)
        {
            Log("Warning", data);
        }

        private void Log(string level, object data)
        {
            Console.WriteLine($"[{level,-7}:{_sourceName}] {data}");
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
    }

    public sealed class ConfigDescription
    {
        /// <summary>
        /// The acceptable values are ignored, so entries are never limited to a range or list as
        /// they are in BepInEx.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            Tags = tags ?? new object[0];
        }

        public string Description { get; }

        public object[] Tags { get; }
    }

    public sealed class ConfigDefinition
    {
        internal ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }

        public string Key { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(ConfigDefinition definition, Type settingType, ConfigDescription description)
        {
            Definition = definition;
            SettingType = settingType;
            Description = description;
        }

        public ConfigDefinition Definition { get; }

        public Type SettingType { get; }

        public ConfigDescription Description { get; }

        public abstract object BoxedValue { get; set; }

        /// <summary>The value as the file holds it; booleans are written in lower case.</summary>
        internal string SerializedValue
        {
            get
            {
                var text = TypeDescriptor.GetConverter(SettingType).ConvertToInvariantString(BoxedValue);
                return BoxedValue is bool ? text.ToLowerInvariant() : text;
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T value, ConfigDescription description)
            : base(definition, typeof(T), description)
        {
            _file = file;
            _value = value;
        }

        public event EventHandler SettingChanged;

        /// <summary>Only a different value raises SettingChanged and writes the file.</summary>
        public T Value
        {
            get { return _value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                _file.Save();
            }
        }

        public override object BoxedValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }
    }

    public sealed class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        private readonly string _path;
        private readonly Dictionary<(string Section, string Key), string> _stored =
            new Dictionary<(string Section, string Key), string>();
        private readonly List<KeyValuePair<ConfigDefinition, ConfigEntryBase>> _entries =
            new List<KeyValuePair<ConfigDefinition, ConfigEntryBase>>();

        /// <summary>Reads the values already in the file; "#" starts a comment line.</summary>
        internal ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            var section = string.Empty;
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                var equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && equals > 0)
                    _stored[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }

        /// <summary>
        /// The file's value wins over the default unless it can't be read as a T; the file is written
        /// back afterwards.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var value = defaultValue;
            if (_stored.TryGetValue((section, key), out var text))
            {
                try { value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text); }
                catch (FormatException) { }
            }
            var definition = new ConfigDefinition(section, key);
            var entry = new ConfigEntry<T>(this, definition, value, configDescription);
            // Binding the same section and key twice adds a second entry here, whereas BepInEx
            // hands back the entry already bound.
            _entries.Add(new KeyValuePair<ConfigDefinition, ConfigEntryBase>(definition, entry));
            Save();
            return entry;
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void Save()
        {
            var text = new StringBuilder();
            foreach (var section in _entries.GroupBy(pair => pair.Key.Section))
            {
                text.Append('[').Append(section.Key).AppendLine("]");
                foreach (var pair in section)
                    text.Append("## ").AppendLine(pair.Value.Description.Description)
                        .Append(pair.Key.Key).Append(" = ").AppendLine(pair.Value.SerializedValue).AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            // Only bound entries are written, so values that were read from the file but never
            // bound are lost, whereas BepInEx keeps them as orphaned entries and writes them back.
            File.WriteAllText(_path, text.ToString());
        }
    }
}
