// Stand-in for BepInEx's log: lines go to the console with the plug-in's name.
using System;

namespace BepInEx.Logging;

public class ManualLogSource
{
    public ManualLogSource(string sourceName) => SourceName = sourceName;

    public string SourceName { get; }

    public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
}
