// Stand-in for BepInEx (the mod loader): the plug-in's settings file `<config folder>/<GUID>.cfg` in the
// loader's text format. Values already in the file are read first, so a user's value wins over the
// default; the file is written again after each Bind and each Value change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using StandIn;

namespace BepInEx.Configuration
{
    internal interface IConfigEntry
    {
        string Section { get; }
        string Key { get; }
        void WriteTo(StringBuilder sb);
    }

    public class ConfigFile
    {
        readonly string path;
        readonly BepInPlugin owner;
        readonly List<IConfigEntry> entries = new List<IConfigEntry>();
        // Values in the file that no Bind has claimed yet (kept and written back, like the loader does).
        readonly List<(string section, string key, string text)> orphans = new List<(string, string, string)>();

        internal ConfigFile(string configPath, BepInPlugin owner)
        {
            path = configPath;
            this.owner = owner;
            if (!File.Exists(path))
            {
                EventLog.Add("config", $"{Path.GetFileName(path)} not found, will be created");
                return;
            }
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                string key = line.Substring(0, eq).Trim();
                orphans.RemoveAll(o => o.section == section && o.key == key);
                orphans.Add((section, key, line.Substring(eq + 1).Trim()));
            }
            EventLog.Add("config", $"{Path.GetFileName(path)} read: {orphans.Count} values");
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.FirstOrDefault(e => e.Section == section && e.Key == key) is IConfigEntry old)
                return old as ConfigEntry<T> ?? throw new ArgumentException($"[{section}] {key} is already bound with another type");
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            int i = orphans.FindIndex(o => o.section == section && o.key == key);
            if (i >= 0)
            {
                string text = orphans[i].text;
                orphans.RemoveAt(i);
                try
                {
                    entry.value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                    if (!Equals(entry.value, defaultValue))
                        EventLog.Add("config", $"{Path.GetFileName(path)} [{section}] {key} = {ToText(entry.value)} (default {ToText(defaultValue)})");
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
                {
                    EventLog.Add("config", $"{Path.GetFileName(path)} [{section}] {key}: cannot read \"{text}\" as {typeof(T).Name}, using default {ToText(defaultValue)}");
                }
            }
            entries.Add(entry);
            Save();
            return entry;
        }

        internal static string ToText(object value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        internal void Save()
        {
            var sb = new StringBuilder();
            if (owner != null)
                sb.Append($"## Settings file was created by plugin {owner.Name} v{owner.Version}\n## Plugin GUID: {owner.GUID}\n\n");
            var all = entries.Select(e => (e.Section, e.Key, write: (Action)(() => e.WriteTo(sb))))
                .Concat(orphans.Select(o => (Section: o.section, Key: o.key, write: (Action)(() => sb.Append($"{o.key} = {o.text}\n")))));
            foreach (var group in all.GroupBy(e => e.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append($"[{group.Key}]\n");
                foreach (var e in group) { sb.Append('\n'); e.write(); }
                sb.Append('\n');
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
        }
    }

    public class ConfigEntry<T> : IConfigEntry
    {
        readonly ConfigFile file;
        readonly T defaultValue;
        readonly string section, key, description;
        internal T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
        {
            this.file = file;
            this.section = section;
            this.key = key;
            this.defaultValue = value = defaultValue;
            this.description = description;
        }

        string IConfigEntry.Section => section;
        string IConfigEntry.Key => key;

        public T Value
        {
            get => value;
            // Each set writes the file again but raises no change event, unlike BepInEx, whose
            // ConfigEntry raises SettingChanged.
            set { this.value = value; file.Save(); }
        }

        void IConfigEntry.WriteTo(StringBuilder sb)
        {
            if (!string.IsNullOrEmpty(description)) sb.Append("## " + description.Replace("\n", "\n## ") + "\n");
            // Enum settings get no line of acceptable values here, unlike BepInEx, which lists the
            // enum's names after the default value.
            sb.Append($"# Setting type: {typeof(T).Name}\n# Default value: {ConfigFile.ToText(defaultValue)}\n{key} = {ConfigFile.ToText(value)}\n");
        }
    }
}
