// Stand-in for BepInEx, the mod loader library: the plug-in attributes, the plug-in base class, the table of loaded plug-ins, a console log and a working config file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            // Kept as a string here, whereas BepInEx parses it into a System.Version.
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    /// <summary>
    /// ConfigPath is settable here, whereas in BepInEx its setter is private and the loader fills
    /// it.
    /// </summary>
    public static class Paths
    {
        /// <summary>The folder of the plug-ins' config files; the host may point it elsewhere.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"));
            Logger = new ManualLogSource(metadata.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>The loaded plug-ins by GUID; filled by the host.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        /// <summary>
        /// Writes straight to the console, whereas BepInEx hands the message to its log listeners.
        /// </summary>
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType) => ValueType = valueType;

        public Type ValueType { get; }
        public abstract object Clamp(object value);
        public abstract bool IsValid(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// There is no check of the bounds here, whereas BepInEx throws when minValue is not below
        /// maxValue.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            var v = (T)value;
            return v.CompareTo(MinValue) < 0 ? MinValue : v.CompareTo(MaxValue) > 0 ? MaxValue : v;
        }

        public override bool IsValid(object value) => value is T v && v.CompareTo(MinValue) >= 0 && v.CompareTo(MaxValue) <= 0;

        public override string ToDescriptionString() => FormattableString.Invariant($"# Acceptable value range: From {MinValue} to {MaxValue}");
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

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, object defaultValue, ConfigDescription description)
        {
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        public string Section { get; }
        public string Key { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }

        /// <summary>Reads the value from the config file's text: bool, number in invariant culture or enum name. Text it can't read keeps the value.</summary>
        internal void SetSerializedValue(string text)
        {
            var type = DefaultValue.GetType();
            try
            {
                BoxedValue = !type.IsEnum ? Convert.ChangeType(text, type, CultureInfo.InvariantCulture)
                    : Enum.IsDefined(type, text) ? Enum.Parse(type, text) : throw new FormatException();
            }
            catch (Exception e) when (e is FormatException or OverflowException) { }
        }

        internal static string Serialize(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description) : base(section, key, defaultValue, description)
            => Value = defaultValue;

        /// <summary>Setting clamps the value through the description's acceptable values.</summary>
        public T Value
        {
            get => value;
            // Setting the value here neither raises SettingChanged nor saves the file, unlike
            // BepInEx with SaveOnConfigSet on.
            set => this.value = Description?.AcceptableValues is { } acceptable ? (T)acceptable.Clamp(value) : value;
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public class ConfigFile
    {
        private readonly Dictionary<(string Section, string Key), string> savedValues = new();
        private readonly List<ConfigEntryBase> entries = new();

        /// <summary>Reads the values the file holds, when it exists.</summary>
        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (var line in File.ReadAllLines(configPath).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.IndexOf('=') is var at and > 0)
                    savedValues[(section, line.Substring(0, at).Trim())] = line.Substring(at + 1).Trim();
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>A setting with the file's value, or the default; the file is written back with it.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // Binding the same section and key twice makes a second entry here, written twice,
            // whereas BepInEx returns the entry already bound.
            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription);
            if (savedValues.TryGetValue((section, key), out var text)) entry.SetSerializedValue(text);
            entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            var lines = new List<string>();
            foreach (var section in entries.GroupBy(e => e.Section))
            {
                lines.Add($"[{section.Key}]");
                foreach (var entry in section)
                {
                    lines.Add("");
                    lines.AddRange(entry.Description?.Description.Split('\n').Select(l => ("## " + l).TrimEnd()) ?? Enumerable.Empty<string>());
                    if (entry.Description?.AcceptableValues is { } acceptable) lines.Add(acceptable.ToDescriptionString());
                    lines.Add("# Default value: " + ConfigEntryBase.Serialize(entry.DefaultValue));
                    lines.Add($"{entry.Key} = {ConfigEntryBase.Serialize(entry.BoxedValue)}");
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }
}
