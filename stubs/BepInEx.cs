// Stand-in for the mod loader (BepInEx 5): the plug-in base class, its logger, its config file and
// the plug-ins loaded in order, written from what src/ calls. Not the mod loader itself.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }

        /// <summary>
        /// The version argument is dropped in this stub; BepInEx parses it into the attribute's
        /// Version property.
        /// </summary>
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; }

        /// <summary>
        /// Flags are ignored in this stub; BepInEx keeps them as the dependency's Flags.
        /// </summary>
        public BepInDependency(string dependencyGUID, DependencyFlags flags = DependencyFlags.HardDependency)
        {
            DependencyGUID = dependencyGUID;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected Logging.ManualLogSource Logger { get; }
        public Configuration.ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new Logging.ManualLogSource(info.Name);
            Config = new Configuration.ConfigFile(
                Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            // This stub registers the plug-in from its own constructor; BepInEx's Chainloader
            // fills PluginInfos itself while scanning plug-ins.
            Bootstrap.Chainloader.PluginInfos[info.GUID] = new PluginInfo { Instance = this };
        }
    }

    public class PluginInfo
    {
        public BaseUnityPlugin Instance { get; set; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>Loads the plug-ins in order of GUID, each after the installed ones it depends on.</summary>
        public static void Start(GameObject manager, params Type[] pluginTypes)
        {
            var byGuid = pluginTypes.ToDictionary(t => t.GetCustomAttribute<BepInPlugin>().GUID);
            foreach (string guid in byGuid.Keys.OrderBy(g => g, StringComparer.Ordinal))
                Load(guid);

            void Load(string guid)
            {
                if (PluginInfos.ContainsKey(guid))
                    return;
                // A dependency that is not installed is simply skipped here. BepInEx refuses to
                // load a plug-in whose hard dependency is missing.
                foreach (var dependency in byGuid[guid].GetCustomAttributes<BepInDependency>())
                    if (byGuid.ContainsKey(dependency.DependencyGUID))
                        Load(dependency.DependencyGUID);
                manager.AddComponent(byGuid[guid]);
            }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{_sourceName}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{_sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path))
                return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0)
                    _saved[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Binding the same key again gives the entry already bound, as a config manager does.
            foreach (var bound in _entries)
                if (bound.Section == section && bound.Key == key)
                    return (ConfigEntry<T>)bound;
            // This stub saves nothing on Bind; BepInEx's Bind also saves the file when
            // SaveOnConfigSet is on, which it is by default.
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            if (_saved.TryGetValue(section + "\n" + key, out string text))
                entry.Load(text);
            _entries.Add(entry);
            return entry;
        }

        public void Save()
        {
            var sb = new StringBuilder();
            string section = null;
            foreach (var entry in _entries)
            {
                if (entry.Section != section)
                    sb.Append(section == null ? "" : "\n").Append('[').Append(entry.Section).Append("]\n");
                section = entry.Section;
                // Only the description and "key = value" are written. BepInEx also writes a file
                // header and setting-type, default-value and range comment lines.
                sb.Append("\n## ").Append(entry.Description.Description).Append('\n')
                  .Append(entry.Key).Append(" = ")
                  .Append(Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture)).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, sb.ToString(), new UTF8Encoding(false));
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public ConfigDescription Description { get; protected set; }
        public abstract object BoxedValue { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
        {
            _file = file;
            Section = section;
            Key = key;
            Description = description;
            _value = Clamp(defaultValue);
        }

        public event EventHandler SettingChanged;

        public override object BoxedValue => _value;

        public T Value
        {
            get => _value;
            set
            {
                T clamped = Clamp(value);
                if (Equals(clamped, _value))
                    return;
                _value = clamped;
                _file.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A value that fails to parse throws here. BepInEx logs a warning and keeps the default
        /// instead.
        /// </summary>
        internal void Load(string text)
        {
            _value = Clamp(typeof(T).IsEnum
                ? (T)Enum.Parse(typeof(T), text)
                : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
        }

        private T Clamp(T value) =>
            Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _min;
        private readonly T _max;

        /// <summary>
        /// No check that min is below max here; BepInEx throws ArgumentException in that case.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            _min = minValue;
            _max = maxValue;
        }

        public override object Clamp(object value)
        {
            var v = (T)value;
            return v.CompareTo(_min) < 0 ? _min : (v.CompareTo(_max) > 0 ? _max : v);
        }
    }
}
