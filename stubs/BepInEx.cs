// Stand-in for the BepInEx loader (namespaces BepInEx, BepInEx.Configuration, BepInEx.Logging): only the members that
// the plug-in, the example and the tests call. The config file is read at start and written by Save.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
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
        }

        public string GUID { get; }
        public string Name { get; }
    }

    /// Names the game that the loader starts the plug-in in; the host, the example here, starts it.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName)
        {
        }
    }

    public static class Paths
    {
        /// The loader's config folder; a run sets it.
        public static string ConfigPath { get; set; } = "";
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string Section, string Key), string> valuesInFile = new Dictionary<(string, string), string>();
        private readonly List<(string Section, string Key, string Description, Func<object> Value)> entries =
            new List<(string, string, string, Func<object>)>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            var section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                var equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && equals > 0) valuesInFile[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }

        public bool SaveOnConfigSet { get; set; } = true;

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        /// Takes the value already in the file, if there is one.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var value = valuesInFile.TryGetValue((section, key), out var text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
            var entry = new ConfigEntry<T>(this, value);
            entries.Add((section, key, description, () => entry.Value));
            return entry;
        }

        public void Save()
        {
            var text = new StringBuilder();
            foreach (var section in entries.GroupBy(e => e.Section))
            {
                text.AppendLine($"[{section.Key}]").AppendLine();
                foreach (var entry in section)
                    text.AppendLine($"## {entry.Description}")
                        .AppendLine($"{entry.Key} = {Convert.ToString(entry.Value(), CultureInfo.InvariantCulture)}")
                        .AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, text.ToString());
        }

        internal void OnSettingChanged()
        {
            SettingChanged?.Invoke(this, new SettingChangedEventArgs());
            if (SaveOnConfigSet) Save();
        }
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile file;
        private T value;

        internal ConfigEntry(ConfigFile file, T value)
        {
            this.file = file;
            this.value = value;
        }

        /// A new value raises the file's SettingChanged.
        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                file.OnSettingChanged();
            }
        }
    }

    public class SettingChangedEventArgs : EventArgs
    {
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName) => this.sourceName = sourceName;

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName}] {data}");
    }
}
