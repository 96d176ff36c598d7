// Stand-in for the mod loader BepInEx (IL2CPP flavour): the plug-in base class with its log and its config file
// (<GUID>.cfg in Paths.ConfigPath, "key = value" lines under [Section] headers, each after its description),
// and the chainloader's table of loaded plug-ins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    public static class Paths
    {
        public static string ConfigPath { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        /// <summary>
        /// This stub writes straight to the console, whereas BepInEx's ManualLogSource passes each
        /// message to the log listeners registered with its Logger.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");

        public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string Section, string Key), string> values = new();
        private readonly Dictionary<(string Section, string Key), string> descriptions = new();
        private readonly HashSet<(string Section, string Key)> bound = new();

        /// <summary>Reads the file when it exists, keeping every value and the comment lines above it.</summary>
        public ConfigFile(string path, bool saveOnInit)
        {
            this.path = path;
            if (File.Exists(path))
            {
                var section = "";
                var comments = new List<string>();
                foreach (var line in File.ReadAllLines(path).Select(line => line.Trim()))
                {
                    if (line.StartsWith('[')) section = line.Trim('[', ']');
                    else if (line.StartsWith('#')) comments.Add(line);
                    else if (line.Contains('='))
                    {
                        var parts = line.Split('=', 2);
                        var key = (section, parts[0].Trim());
                        values[key] = parts[1].Trim();
                        if (comments.Count > 0) descriptions[key] = string.Join(Environment.NewLine, comments);
                        comments.Clear();
                    }
                }
            }
            if (saveOnInit) Save();
        }

        /// <summary>The value already in the file for this section and key, else the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            values.TryAdd((section, key), Format(defaultValue));
            bound.Add((section, key));
            descriptions[(section, key)] = $"## {description.Replace("\n", Environment.NewLine + "## ")}{Environment.NewLine}# Default value: {Format(defaultValue)}";
            Save();
            return new ConfigEntry<T>(this, (section, key));
        }

        /// <summary>The entry of a setting bound on this object; a value only read from the file is not one.</summary>
        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            entry = bound.Contains((section, key)) ? new ConfigEntry<T>(this, (section, key)) : null;
            return entry != null;
        }

        /// <summary>
        /// This stub converts the stored text with Convert.ChangeType on every read, whereas
        /// BepInEx turns config text into typed values through its TomlTypeConverter.
        /// </summary>
        internal T Get<T>((string, string) key) => (T)Convert.ChangeType(values[key], typeof(T), CultureInfo.InvariantCulture);

        internal void Set<T>((string, string) key, T value)
        {
            values[key] = Format(value);
            Save();
        }

        private static string Format<T>(T value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        private void Save()
        {
            var text = new StringBuilder();
            foreach (var section in values.Keys.Select(key => key.Section).Distinct())
            {
                text.AppendLine($"[{section}]");
                foreach (var key in values.Keys.Where(key => key.Section == section))
                {
                    text.AppendLine();
                    if (descriptions.TryGetValue(key, out var description)) text.AppendLine(description);
                    text.AppendLine($"{key.Key} = {values[key]}");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
        }
    }

    /// <summary>A view on one setting of its file: setting the value saves the file.</summary>
    public class ConfigEntry<T>
    {
        private readonly ConfigFile file;
        private readonly (string, string) key;

        internal ConfigEntry(ConfigFile file, (string, string) key)
        {
            this.file = file;
            this.key = key;
        }

        public T Value
        {
            get => file.Get<T>(key);
            set => file.Set(key, value);
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), false);
        }

        public abstract void Load();
    }

    public class IL2CPPChainloader
    {
        public static IL2CPPChainloader Instance { get; } = new();

        /// <summary>The loaded plug-ins by GUID.</summary>
        public Dictionary<string, BasePlugin> Plugins { get; } = new();
    }
}
