/*
 * Checks the plug-in's whole lifetime in the host world. Loading writes a config file with four
 * sections and eighteen keys, registers translations, binds the Name key, adds a NamedObject to a
 * spawned boat and applies Harmony patches. Destroying the plug-in's object stops its file watcher
 * and removes its patches. A second test edits the config file on disk, then steps frames until
 * the new value is seen and checks that the reload was logged.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Example;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace NameMoreThings.Tests;

public class PluginTests : WorldTest
{
    [Fact]
    public void Load_WritesConfigTranslatesBindsKeyAndPatches_DestroyUnpatches()
    {
        string[] lines = File.ReadAllLines(Host.Plugin.Config.ConfigFilePath);
        Assert.Equal(4, lines.Count(l => l.StartsWith('[')));
        // Only "key = value" lines match; config comment lines start with '#', which \w does not
        // match.
        Assert.Equal(18, lines.Count(l => Regex.IsMatch(l, @"^\w+ = ")));
        Assert.Equal("Name boat", Localization.instance.Localize("$namemorethings_name_boat"));
        Assert.Equal("N", ZInput.instance.GetBoundKeyString("Name", true));
        Assert.NotNull(Host.Spawn("Karve", Vector3.zero).GetComponent<NamedObject>());

        // Only class-level HarmonyPatch attributes are read, each resolved to the method it names
        // on its declaring type.
        MethodBase[] targets = typeof(Plugin).Assembly.GetTypes()
            .Select(t => t.GetCustomAttribute<HarmonyPatch>()?.info)
            .Where(info => info != null)
            .Select(info => (MethodBase)AccessTools.Method(info.declaringType, info.methodName))
            .ToArray();
        Assert.Equal(10, targets.Length);
        Assert.All(targets, m => Assert.Contains(Plugin.PluginGUID, Harmony.GetPatchInfo(m).Owners));

        FileSystemWatcher watcher = (FileSystemWatcher)typeof(Plugin)
            .GetField("_configWatcher", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Host.Plugin);
        UnityEngine.Object.Destroy(Host.Plugin.gameObject);
        Assert.False(watcher.EnableRaisingEvents);
        // GetPatchInfo returns null once no patch is left on a method, so null counts as having no
        // owners.
        Assert.All(targets, m => Assert.DoesNotContain(Plugin.PluginGUID, Harmony.GetPatchInfo(m)?.Owners.ToArray() ?? []));
        // Loaded again for the other tests.
        Host.Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    [Fact]
    public void EditedConfigFile_IsReloadedOnALaterFrame_Clamped()
    {
        string path = Host.Plugin.Config.ConfigFilePath;
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // Console output is captured so the reload message can be found afterwards.
        Console.SetOut(log);
        try
        {
            // Writing 500 reads back 300 because the value is clamped to its maximum.
            foreach ((string written, float read) in new[] { ("50", 50f), ("500", 300f) })
            {
                File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), "MaxDistance = .*", "MaxDistance = " + written));
                // The file change is picked up on a later frame, so this waits up to 300 rounds of
                // a 10 ms sleep and a frame, about three seconds.
                for (int i = 0; i < 300 && ModConfig.LabelMaxDistance.Value != read; i++)
                {
                    Thread.Sleep(10);
                    Engine.Step();
                }
                Assert.Equal(read, ModConfig.LabelMaxDistance.Value);
            }
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("Config reloaded", log.ToString());
    }
}
