// Stand-in for BepInEx's config: reads BepInEx/config/<plug-in id>.cfg if it exists, as the loader does.
using System.Globalization;
using UnityEngine;

namespace BepInEx.Configuration;

public class ConfigFile
{
    // "Section.Key" to the value's text.
    readonly Dictionary<string, string> values = [];

    public ConfigFile(string path)
    {
        // A missing file is only skipped here, while BepInEx also writes the file with each bound
        // setting's default.
        if (!File.Exists(path)) return;
        var section = "";
        foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
        {
            var pair = line.Split('=', 2);
            if (line.StartsWith("[")) section = line.Trim('[', ']');
            else if (pair.Length == 2 && !line.StartsWith("#")) values[$"{section}.{pair[0].Trim()}"] = pair[1].Trim();
        }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
    {
        var entry = new ConfigEntry<T>(configDescription.AcceptableValues) { Value = defaultValue };
        if (values.TryGetValue($"{section}.{key}", out var text))
        {
            // An unparseable value throws here, where BepInEx logs a warning and keeps the
            // default.
            entry.Value = (T)(typeof(T) == typeof(KeyboardShortcut)
                ? new KeyboardShortcut(text == "" ? KeyCode.None : Enum.Parse<KeyCode>(text))
                : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
        }
        return entry;
    }
}

public class ConfigEntry<T>(AcceptableValueBase? acceptableValues)
{
    T value = default!;

    // As the loader does, a value is held in its acceptable range.
    public T Value
    {
        get => value;
        set => this.value = acceptableValues == null ? value : (T)acceptableValues.Clamp(value!);
    }
}

public class ConfigDescription(string description, AcceptableValueBase? acceptableValues = null)
{
    public string Description = description;
    public AcceptableValueBase? AcceptableValues = acceptableValues;
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
}

public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
{
    public override object Clamp(object value) =>
        minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;
}

public struct KeyboardShortcut(KeyCode mainKey)
{
    public static readonly KeyboardShortcut Empty = new();
    public KeyCode MainKey => mainKey;

    public bool IsDown() => Input.GetKeyDown(mainKey);
}
