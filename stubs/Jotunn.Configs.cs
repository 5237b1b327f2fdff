// Stand-in for Jotunn's button config: a named button whose key follows a config entry.
using BepInEx.Configuration;
using UnityEngine;

namespace Jotunn.Configs;

public class ButtonConfig
{
    public string Name { get; set; }
    public ConfigEntry<KeyCode> Config { get; set; }
}
