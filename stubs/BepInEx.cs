// Stand-in for BepInEx, the plug-in loader: the plug-in's attributes, and a base class that gives a
// plug-in its log and its config file from its BepInPlugin attribute.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = Version;
    }

    public string GUID { get; }
    public string Name { get; }
    public string Version { get; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency : Attribute
{
    public BepInDependency(string DependencyGUID) => this.DependencyGUID = DependencyGUID;

    public string DependencyGUID { get; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInProcess : Attribute
{
    public BepInProcess(string ProcessName) => this.ProcessName = ProcessName;

    public string ProcessName { get; }
}

public static class Paths
{
    /// <summary>Where config files go: a folder under the working directory unless a host or a
    /// test points it elsewhere.</summary>
    public static string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        Info = GetType().GetCustomAttribute<BepInPlugin>();
        Logger = new ManualLogSource(Info.Name);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, Info.GUID + ".cfg"), true, Info);
    }

    public BepInPlugin Info { get; }
    public ConfigFile Config { get; }
    protected ManualLogSource Logger { get; }
}
