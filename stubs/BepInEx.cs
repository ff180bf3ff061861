// Stand-in for the BepInEx plug-in loader, written for this project and no copy of BepInEx: the
// plug-in attributes, BaseUnityPlugin with its config file under the working folder, and a
// Chainloader that starts plug-in types as the loader does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInIncompatibility(string IncompatibilityGUID) : Attribute
    {
        public string IncompatibilityGUID { get; } = IncompatibilityGUID;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            Config = new ConfigFile(Path.Combine("BepInEx", "config", guid + ".cfg"));
        }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription(string description)
    {
        public string Description { get; } = description;
    }

    public abstract class ConfigEntryBase(string section, string key, ConfigDescription description)
    {
        public string Section { get; } = section;
        public string Key { get; } = key;
        public ConfigDescription Description { get; } = description;
        public abstract object BoxedValue { get; }
    }

    // Setting a value, as a user or a server's synced settings do, tells the entry's file.
    public class ConfigEntry<T>(ConfigFile configFile, string section, string key, T initialValue, ConfigDescription description)
        : ConfigEntryBase(section, key, description)
    {
        private T value = initialValue;

        public T Value
        {
            get => this.value;
            // Setting a value here neither rewrites the file nor skips an unchanged value. In
            // BepInEx the setter returns early on an equal value and, with SaveOnConfigSet on by
            // default, saves the file.
            set { this.value = value; configFile.OnSettingChanged(this); }
        }

        public override object BoxedValue => Value;
    }

    public class ConfigFile
    {
        private readonly Dictionary<(string, string), string> fileValues = new();
        private readonly Dictionary<(string, string), ConfigEntryBase> entries = new();

        public ConfigFile(string path)
        {
            ConfigFilePath = Path.GetFullPath(path);
            if (!File.Exists(ConfigFilePath)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(ConfigFilePath).Select(l => l.Trim()))
            {
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (!line.StartsWith('#') && line.Split('=', 2) is [var key, var value])
                    fileValues[(section, key.Trim())] = value.Trim();
            }
        }

        public string ConfigFilePath { get; }

        public event EventHandler SettingChanged;

        internal void OnSettingChanged(ConfigEntryBase entry) => SettingChanged?.Invoke(entry, EventArgs.Empty);

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            if (entries.TryGetValue((section, key), out var bound)) return (ConfigEntry<T>)bound;
            T value = fileValues.TryGetValue((section, key), out string text)
                ? (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture))
                : defaultValue;
            var entry = new ConfigEntry<T>(this, section, key, value, configDescription);
            entries[(section, key)] = entry;
            Save();
            return entry;
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            using var writer = new StreamWriter(ConfigFilePath);
            foreach (var section in entries.Values.GroupBy(entry => entry.Section).OrderBy(group => group.Key))
            {
                writer.WriteLine($"[{section.Key}]");
                foreach (var entry in section)
                {
                    writer.WriteLine();
                    writer.WriteLine($"## {entry.Description.Description}");
                    writer.WriteLine($"{entry.Key} = {Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture)}");
                }
                writer.WriteLine();
            }
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // Each plug-in type of the assembly goes on a new GameObject, so its Awake runs; then each Start.
        public static List<BaseUnityPlugin> Start(Assembly assembly)
        {
            // BepInEx's Chainloader.Start takes no argument; it finds plug-ins in its plugins
            // folder and checks their dependencies and incompatibilities. This stub starts only
            // the given assembly's types and ignores BepInIncompatibility.
            var plugins = assembly.GetTypes()
                .Where(type => typeof(BaseUnityPlugin).IsAssignableFrom(type) && type.GetCustomAttribute<BepInPlugin>() != null)
                .Select(type => (BaseUnityPlugin)new GameObject(type.FullName).AddComponent(type))
                .ToList();
            foreach (var plugin in plugins)
                plugin.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(plugin, null);
            return plugins;
        }
    }
}
