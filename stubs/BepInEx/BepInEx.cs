// Stand-in for the BepInEx 5 mod loader: the plug-in attribute and base class.
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin(string GUID, string Name, string Version) : Attribute
{
    public string GUID = GUID, Name = Name, Version = Version;
}

public class BaseUnityPlugin : MonoBehaviour
{
    protected ManualLogSource Logger { get; }
    protected ConfigFile Config { get; }

    protected BaseUnityPlugin()
    {
        var info = GetType().GetCustomAttribute<BepInPlugin>();
        Logger = new ManualLogSource(info.Name);
        // Relative to the working directory here; BepInEx uses its own config folder.
        Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
    }
}
