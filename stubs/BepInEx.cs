/*
 * Stand-in for the mod loader BepInEx 6 (IL2CPP), not the loader itself: the plug-in attributes,
 * its folders, a log source that prints to the console, config files of `Key = value` lines under
 * `[Section]`, the plug-in base class and a chainloader call that creates a plug-in and loads it.
 */
using System.Globalization;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string GUID { get; } = guid;
        public string Name { get; } = name;
        public string Version { get; } = version;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency(string dependencyGuid, string minimumVersion) : Attribute
    {
        public string DependencyGUID { get; } = dependencyGuid;
        public string MinimumVersion { get; } = minimumVersion;
    }

    public static class Paths
    {
        /// The BepInEx folder under the game's folder, here the working directory; made when missing.
        public static string BepInExRootPath =>
            Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx")).FullName;

        public static string ConfigPath => Directory.CreateDirectory(Path.Combine(BepInExRootPath, "config")).FullName;
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");

        public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
    {
        public override object Clamp(object value) =>
            minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;
    }

    public sealed class ConfigDescription(string description, AcceptableValueBase? acceptableValues = null)
    {
        public string Description { get; } = description;
        public AcceptableValueBase? AcceptableValues { get; } = acceptableValues;
    }

    public abstract class ConfigEntryBase(string section, string key)
    {
        public string Section { get; } = section;
        public string Key { get; } = key;

        public event EventHandler? SettingChanged;

        /// Takes the stored text, or the default when none is stored; true when the value changed.
        internal abstract bool Take(string? stored);

        internal void RaiseSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase where T : notnull
    {
        private readonly T _defaultValue;
        private readonly ConfigDescription? _description;

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription? description) : base(section, key)
        {
            Value = _defaultValue = defaultValue;
            _description = description;
        }

        public T Value { get; private set; }

        internal override bool Take(string? stored)
        {
            // The stored text goes through Convert.ChangeType, so text that does not parse throws
            // here and an enum type cannot be read at all; BepInEx converts through its own type
            // converters, which read enums, and logs a warning and keeps the value when stored
            // text cannot be parsed.
            object value = stored is null ? _defaultValue : Convert.ChangeType(stored, typeof(T), CultureInfo.InvariantCulture);
            var held = (T)(_description?.AcceptableValues?.Clamp(value) ?? value);
            if (Equals(held, Value)) return false;
            Value = held;
            return true;
        }
    }

    public sealed class ConfigFile(string configFilePath)
    {
        private readonly List<ConfigEntryBase> _entries = [];

        /// <summary>
        /// Bind only reads the file and never writes it, so no file with the defaults appears;
        /// BepInEx's Bind saves the file after adding an entry while SaveOnConfigSet is on, as it
        /// is by default.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription? configDescription = null)
            where T : notnull
        {
            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription);
            entry.Take(Stored()?.GetValueOrDefault((section, key)));
            _entries.Add(entry);
            return entry;
        }

        /// Reads the file again; each entry whose value changed raises SettingChanged.
        public void Reload()
        {
            var stored = Stored();
            foreach (var entry in _entries)
                if (entry.Take(stored?.GetValueOrDefault((entry.Section, entry.Key)))) entry.RaiseSettingChanged();
        }

        private Dictionary<(string, string), string>? Stored()
        {
            if (!File.Exists(configFilePath)) return null;
            var values = new Dictionary<(string, string), string>();
            var section = "";
            foreach (var line in File.ReadAllLines(configFilePath).Select(l => l.Trim()))
            {
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (!line.StartsWith('#') && line.IndexOf('=') is > 0 and var at)
                    values[(section, line[..at].Trim())] = line[(at + 1)..].Trim();
            }

            return values;
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>()!;
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        public abstract void Load();

        /// Puts a new component into Unity's frame loop.
        public T AddComponent<T>() where T : UnityEngine.MonoBehaviour => UnityEngine.MonoBehaviour.Add<T>();
    }

    public static class IL2CPPChainloader
    {
        /// What the loader does with each plug-in it finds: create it, then call Load.
        public static T LoadPlugin<T>() where T : BasePlugin, new()
        {
            var plugin = new T();
            plugin.Load();
            return plugin;
        }
    }
}
