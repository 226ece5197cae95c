/*
 * Stand-in for the BepInEx mod loader's plugin API: the plugin attribute, the plugin base class with
 * its logger and its config file, and a config file that reads BepInEx/config/<GUID>.cfg, binds
 * each setting to the value found there or to its default, and writes every bound setting back
 * with its description.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;
        public void LogInfo(object data) => System.Console.WriteLine($"[Info: {SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>(T value)
    {
        /// <summary>
        /// Setting Value here only stores it; in BepInEx the setter also raises SettingChanged and,
        /// with SaveOnConfigSet on by default, saves the file.
        /// </summary>
        public T Value { get; set; } = value;
    }

    public class ConfigFile
    {
        private readonly string _path;
        // Values read from the file, keyed by "Section.Key".
        private readonly Dictionary<string, string> _read = [];
        private readonly List<(string Section, string Key, string Description, Func<object> Value)> _bound = [];

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            var section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.IndexOf('=') is var eq and > 0)
                    _read[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        // Enums are stored by name, everything else in invariant culture.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(defaultValue);
            if (_read.TryGetValue(section + "." + key, out var text))
                entry.Value = (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
            // Binding the same section and key again adds a second entry here, where BepInEx hands
            // back the entry already bound.
            _bound.Add((section, key, description, () => entry.Value));
            Save();
            return entry;
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            using var writer = new StreamWriter(_path);
            foreach (var section in _bound.GroupBy(b => b.Section))
            {
                writer.WriteLine($"[{section.Key}]");
                writer.WriteLine();
                foreach (var (_, key, description, value) in section)
                {
                    // Only the description goes above each setting; BepInEx also writes the
                    // setting's type and default value there.
                    writer.WriteLine("# " + description);
                    writer.WriteLine($"{key} = {Convert.ToString(value(), CultureInfo.InvariantCulture)}");
                    writer.WriteLine();
                }
            }
        }
    }
}
