// Stands in for BepInEx 6 (IL2CPP loader): the config file with its real file format, the log, the paths, the chainloader
// and the plug-in base class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;

namespace BepInEx
{
    public static partial class Paths
    {
        public static string ConfigPath { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public partial class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public object Instance { get; set; }
    }
}

namespace BepInEx.Bootstrap
{
    public abstract partial class BaseChainloader<TPlugin>
    {
        public Dictionary<string, PluginInfo> Plugins { get; } = new();
        public event Action Finished;

        // Every plug-in loaded: the host raises it once
        public void Finish() => Finished?.Invoke();
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Only three levels here, unlike BepInEx, whose LogLevel is a flags enum that also has None,
    /// Fatal, Message, Debug and All.
    /// </summary>
    public enum LogLevel { Error, Warning, Info }

    public partial class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }

        /// <summary>
        /// Writes straight to the console, unlike BepInEx, whose log source hands each message to
        /// the registered log listeners.
        /// </summary>
        public void Log(LogLevel level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract partial class BasePlugin
    {
        // Every behaviour a plug-in added, for the host to call each frame as Unity would
        public static readonly List<MonoBehaviour> Behaviours = new();

        protected BasePlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false, meta);
        }

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        public abstract void Load();

        // The behaviour is made through its IntPtr constructor, as the interop does, on a GameObject of its own
        public T AddComponent<T>() where T : Il2CppObjectBase
        {
            var go = new GameObject(typeof(T).Name);
            var made = (T)(object)go.AddComponent(typeof(T));
            if (made is MonoBehaviour b) Behaviours.Add(b);
            return made;
        }
    }

    public partial class IL2CPPChainloader : BaseChainloader<BasePlugin>
    {
        public static IL2CPPChainloader Instance { get; } = new();
    }
}

namespace BepInEx.Configuration
{
    public partial record ConfigDefinition(string Section, string Key);

    public partial class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        { Description = description ?? ""; AcceptableValues = acceptableValues; }
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract partial class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public partial class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            if (minValue.CompareTo(maxValue) >= 0) throw new ArgumentException("minValue has to be lower than maxValue");
            MinValue = minValue; MaxValue = maxValue;
        }
        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        public override string ToDescriptionString() => $"# Acceptable value range: From {MinValue} to {MaxValue}";
    }

    public partial class SettingChangedEventArgs : EventArgs { }

    public abstract partial class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file; Definition = definition; SettingType = settingType; DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("");
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => Toml.Write(BoxedValue);

        // A value the type can't take leaves the setting as it was
        public void SetSerializedValue(string value)
        {
            // A value that fails to parse is dropped silently here, where BepInEx logs a warning
            // naming the setting.
            try { BoxedValue = Toml.Read(value, SettingType); }
            catch (Exception) { }
        }

        protected object Clamp(object value) => Description.AcceptableValues != null ? Description.AcceptableValues.Clamp(value) : value;

        internal void Write(StringBuilder to)
        {
            if (Description.Description.Length > 0) to.AppendLine("## " + Description.Description.Replace("\n", "\n## "));
            to.AppendLine("# Setting type: " + SettingType.Name);
            to.AppendLine("# Default value: " + Toml.Write(DefaultValue));
            if (Description.AcceptableValues != null) to.AppendLine(Description.AcceptableValues.ToDescriptionString());
            else if (SettingType.IsEnum) to.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(SettingType)));
            to.AppendLine($"{Definition.Key} = {GetSerializedValue()}");
        }
    }

    public sealed partial class ConfigEntry<T> : ConfigEntryBase
    {
        T _value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description)
        { _value = (T)Clamp(defaultValue); }

        public T Value
        {
            get => _value;
            set
            {
                value = (T)Clamp(value);
                if (Equals(_value, value)) return;
                _value = value;
                ConfigFile.OnSettingChanged();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    // The file's value text, as BepInEx's TOML-like converter writes and reads it
    static class Toml
    {
        /// <summary>
        /// Strings escape only backslash, newline and tab here, where BepInEx's converter also
        /// escapes quotes, carriage returns and other control characters.
        /// </summary>
        internal static string Write(object v) => v switch
        {
            bool b => b ? "true" : "false",
            string s => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\t", "\\t"),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => v?.ToString() ?? ""
        };

        internal static object Read(string s, Type t) =>
            t == typeof(string) ? s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\")
            : t.IsEnum ? Enum.Parse(t, s, true)
            : Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
    }

    public partial class ConfigFile
    {
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new();
        readonly BepInPlugin _owner;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            _owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        // Lines of the file no Bind has claimed, kept so that Save writes them back
        protected Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new();
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var def = new ConfigDefinition(section, key);
            if (_entries.TryGetValue(def, out var had))
                return had as ConfigEntry<T> ?? throw new InvalidOperationException($"{section}.{key} is bound as {had.SettingType.Name}");
            var entry = new ConfigEntry<T>(this, def, defaultValue, configDescription);
            _entries[def] = entry;
            if (OrphanedEntries.Remove(def, out string text)) entry.SetSerializedValue(text);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        // Every line read again: bound entries take their value, the rest are kept as orphans
        public void Reload()
        {
            OrphanedEntries.Clear();
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line[1..^1]; continue; }
                string[] kv = line.Split('=', 2);
                if (kv.Length != 2) continue;
                var def = new ConfigDefinition(section, kv[0].Trim());
                if (_entries.TryGetValue(def, out var entry)) entry.SetSerializedValue(kv[1].Trim());
                else OrphanedEntries[def] = kv[1].Trim();
            }
        }

        public void Save()
        {
            var text = new StringBuilder();
            if (_owner != null)
                text.AppendLine($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}")
                    .AppendLine($"## Plugin GUID: {_owner.GUID}").AppendLine();
            var all = _entries.Select(e => (e.Key, Entry: e.Value, Text: (string)null))
                .Concat(OrphanedEntries.Select(o => (o.Key, Entry: (ConfigEntryBase)null, Text: o.Value)));
            foreach (var section in all.GroupBy(e => e.Key.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                text.AppendLine($"[{section.Key}]").AppendLine();
                foreach (var e in section)
                {
                    if (e.Entry != null) e.Entry.Write(text);
                    else text.AppendLine($"{e.Key.Key} = {e.Text}");
                    text.AppendLine();
                }
            }
            string dir = Path.GetDirectoryName(ConfigFilePath);
            if (dir != null) Directory.CreateDirectory(dir);
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        internal void OnSettingChanged()
        {
            if (SaveOnConfigSet) Save();
            // The event arguments carry nothing here, where BepInEx's SettingChangedEventArgs
            // gives the changed entry as ChangedSetting.
            SettingChanged?.Invoke(this, new SettingChangedEventArgs());
        }
    }
}
