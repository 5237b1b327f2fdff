// Stand-in for BepInEx's config: entries bound to a file of [Section] and "Key = value" lines, each
// written with its description, and read back by Reload.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

public class ConfigFile
{
    private readonly BepInPlugin _owner;
    private readonly List<ConfigEntryBase> _entries = new();
    private bool _loading;

    public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
    {
        ConfigFilePath = configPath;
        _owner = ownerMetadata;
        Directory.CreateDirectory(Path.GetDirectoryName(configPath));
        if (saveOnInit && !File.Exists(configPath))
        {
            Save();
        }
    }

    public string ConfigFilePath { get; }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        return Bind(section, key, defaultValue, new ConfigDescription(description));
    }

    /// <summary>A value already in the file wins over the default; the file is then written with
    /// the new entry.</summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
    {
        ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
        _entries.Add(entry);
        Load(new[] { entry });
        Save();
        return entry;
    }

    /// <summary>Reads the file back into the entries without writing it.</summary>
    public void Reload() => Load(_entries);

    /// <summary>
    /// Only entries bound in this run are written, so keys in the file that nothing has bound are
    /// lost, whereas BepInEx keeps them as orphaned entries and writes them back.
    /// </summary>
    public void Save()
    {
        StringBuilder text = new StringBuilder($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}\n## Plugin GUID: {_owner.GUID}\n");
        foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Section))
        {
            text.Append($"\n[{section.Key}]\n");
            foreach (ConfigEntryBase entry in section)
            {
                text.Append($"\n## {entry.Description.Description}\n# Setting type: {entry.SettingType.Name}\n");
                text.Append($"# Default value: {Serialize(entry.DefaultValue)}\n");
                if (entry.Description.AcceptableValues != null)
                {
                    text.Append($"# Acceptable value range: {entry.Description.AcceptableValues.ToDescriptionString()}\n");
                }
                text.Append($"{entry.Key} = {Serialize(entry.BoxedValue)}\n");
            }
        }
        File.WriteAllText(ConfigFilePath, text.ToString());
    }

    internal void OnEntryChanged()
    {
        if (!_loading)
        {
            Save();
        }
    }

    private void Load(IEnumerable<ConfigEntryBase> entries)
    {
        Dictionary<(string, string), string> values = new();
        string section = "";
        foreach (string raw in File.Exists(ConfigFilePath) ? File.ReadAllLines(ConfigFilePath) : Array.Empty<string>())
        {
            string line = raw.Trim();
            int equals = line.IndexOf('=');
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                section = line[1..^1];
            }
            else if (!line.StartsWith('#') && equals > 0)
            {
                values[(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
            }
        }

        _loading = true;
        foreach (ConfigEntryBase entry in entries)
        {
            if (values.TryGetValue((entry.Section, entry.Key), out string value))
            {
                entry.SetSerializedValue(value);
            }
        }
        _loading = false;
    }

    /// <summary>
    /// Convert.ToString writes a bool as True or False, whereas BepInEx's TOML converter writes
    /// true and false.
    /// </summary>
    private static string Serialize(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
}

public abstract class ConfigEntryBase
{
    protected ConfigEntryBase(ConfigFile configFile, string section, string key, object defaultValue, ConfigDescription description)
    {
        ConfigFile = configFile;
        Section = section;
        Key = key;
        DefaultValue = defaultValue;
        Description = description;
    }

    public ConfigFile ConfigFile { get; }
    public string Section { get; }
    public string Key { get; }
    public object DefaultValue { get; }
    public ConfigDescription Description { get; }
    public abstract Type SettingType { get; }
    public abstract object BoxedValue { get; set; }

    /// <summary>A value that doesn't parse as the setting's type keeps the old value.</summary>
    public void SetSerializedValue(string value)
    {
        // A value that won't parse is dropped silently here; BepInEx likewise keeps the old value
        // but also logs a warning.
        try
        {
            BoxedValue = SettingType.IsEnum
                ? Enum.Parse(SettingType, value, true)
                : Convert.ChangeType(value, SettingType, CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is FormatException or ArgumentException or OverflowException)
        {
        }
    }
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T _value;

    internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription description)
        : base(configFile, section, key, defaultValue, description)
    {
        _value = defaultValue;
    }

    public override Type SettingType => typeof(T);

    /// <summary>Clamped to the entry's range; a change is written to the file.</summary>
    public T Value
    {
        get => _value;
        set
        {
            value = (T)(Description.AcceptableValues?.Clamp(value) ?? value);
            if (!Equals(_value, value))
            {
                _value = value;
                ConfigFile.OnEntryChanged();
            }
        }
    }

    public override object BoxedValue { get => Value; set => Value = (T)value; }
}

public class ConfigDescription
{
    /// <summary>
    /// The tags argument is dropped in this stub, unlike BepInEx, whose ConfigDescription keeps it
    /// in its Tags property, so a ConfigurationManagerAttributes passed here cannot be read back.
    /// </summary>
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
    {
        Description = description;
        AcceptableValues = acceptableValues;
    }

    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
    public abstract string ToDescriptionString();
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    /// <summary>
    /// No check on the bounds here, whereas BepInEx's constructor throws an ArgumentException when
    /// the minimum is not below the maximum.
    /// </summary>
    public AcceptableValueRange(T minValue, T maxValue)
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public T MinValue { get; }
    public T MaxValue { get; }

    public override object Clamp(object value)
    {
        return MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }

    public override string ToDescriptionString() => $"From {MinValue} to {MaxValue}";
}
