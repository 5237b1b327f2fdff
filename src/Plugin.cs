/*
 * Entry point on client and server. Awake binds the config and registers the English strings. It
 * then adds the Name input button, applies every Harmony patch in the assembly and starts watching
 * the config file. The watcher only sets a volatile flag from its own thread. Update, on the main
 * thread, reloads the config when that flag is set and then ticks NameTracker and NameDialog each
 * frame. OnDestroy stops the watcher and removes the patches.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace NameMoreThings
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.VersionCheckOnly, VersionStrictness.Minor)]
    [BepInProcess("valheim.exe")]
    [BepInProcess("valheim_server.exe")]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.galrovan.NameMoreThings";
        public const string PluginName = "NameMoreThings";
        public const string PluginVersion = "1.2.0";

        internal static ManualLogSource Log;
        internal static ButtonConfig NameButton;

        private Harmony _harmony;
        private FileSystemWatcher _configWatcher;
        private volatile bool _configFileChanged;

        private void Awake()
        {
            Log = Logger;
            ModConfig.Bind(Config);
            AddTranslations();

            // Patches looks up this button by its Name to show the bound key in hover text.
            NameButton = new ButtonConfig
            {
                Name = "Name",
                Config = ModConfig.NameKey
            };
            InputManager.Instance.AddButton(PluginGUID, NameButton);

            _harmony = Harmony.CreateAndPatchAll(Assembly.GetExecutingAssembly(), PluginGUID);
            WatchConfigFile();
        }

        private void Update()
        {
            if (_configFileChanged)
            {
                // The flag is cleared before reloading, so a change that arrives during the reload
                // sets it again and causes another reload on the next frame.
                _configFileChanged = false;
                Config.Reload();
                Log.LogInfo("Config reloaded");
            }
            NameTracker.Update();
            NameDialog.Update();
        }

        private void OnDestroy()
        {
            _configWatcher?.Dispose();
            _harmony?.UnpatchSelf();
        }

        private static void AddTranslations()
        {
            CustomLocalization loc = LocalizationManager.Instance.GetLocalization();
            // AddTranslation takes the language by reference, so it needs a local variable.
            string language = "English";
            // The keys leave out the $ prefix that the hover text and dialog strings use to refer
            // to them.
            loc.AddTranslation(ref language, new System.Collections.Generic.Dictionary<string, string>
            {
                { "namemorethings_topic_boat", "Boat name" },
                { "namemorethings_topic_door", "Door name" },
                { "namemorethings_name_boat", "Name boat" },
                { "namemorethings_name_door", "Name door" },
                { "namemorethings_display", "Display options" },
                { "namemorethings_show_name", "Show name above boat" },
                { "namemorethings_show_on_map", "Show on map" }
            });
        }

        private void WatchConfigFile()
        {
            string path = Config.ConfigFilePath;
            // The watcher looks only at the config file's own name in its directory.
            _configWatcher = new FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path))
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
                IncludeSubdirectories = false,
                EnableRaisingEvents = true
            };
            // Watcher events arrive on a worker thread, so the handlers only set the flag and
            // leave Config to be reloaded in Update.
            _configWatcher.Changed += (_, _) => _configFileChanged = true;
            _configWatcher.Created += (_, _) => _configFileChanged = true;
            _configWatcher.Renamed += (_, _) => _configFileChanged = true;
        }
    }
}
