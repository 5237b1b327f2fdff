// The host's world with the plug-in loaded once for the whole test assembly, and a clean world
// before each test.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using Example;
using Splatform;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NameMoreThings.Tests;

public abstract class WorldTest
{
    private static bool s_started;
    private static long s_session = 1L;

    protected WorldTest()
    {
        if (!s_started)
        {
            s_started = true;
            Host.Start(Path.Combine(Path.GetTempPath(), "NameMoreThings-" + Guid.NewGuid().ToString("N")));
        }

        foreach (GameObject go in Host.Spawned)
        {
            UnityEngine.Object.Destroy(go);
        }
        Host.Spawned.Clear();
        // A new session's ZDOs and mirrors, so nothing named by an earlier test is tracked or sent.
        new ZDOMan(++s_session);
        Game.instance.Start();
        foreach (FieldInfo field in typeof(ModConfig).GetFields())
        {
            ConfigEntryBase entry = (ConfigEntryBase)field.GetValue(null);
            entry.BoxedValue = entry.DefaultValue;
        }
        ZInput.m_gamepadActive = ZInput.m_nonClassicFunctionality = false;
        Player.m_localPlayer = Host.Player;
        Host.Player.m_placeMode = false;
        Host.Player.transform.position = Vector3.zero;
        Host.Camera.transform.position = Vector3.zero;
        TextInput.instance.m_panel.SetActive(false);
        MessageHud.instance.m_lastMessage = null;
        Minimap.instance.m_mode = Minimap.MapMode.Large;
        PlatformManager.DistributionPlatform.PrivilegeProvider.m_denied = false;
        PlatformManager.DistributionPlatform.LocalUser.IsSignedIn = false;
        PlatformManager.DistributionPlatform.UIProvider.ResolvePrivilege.m_opened = null;
        CensorShittyWords.m_censoredWords.Clear();
        // A second's frame refreshes the door and portal pins, so an earlier test's are gone.
        Engine.Step(1f);
    }

    protected static NamedObject Spawn(string prefab, Vector3 position, string name = null)
    {
        NamedObject target = Host.Spawn(prefab, position).GetComponent<NamedObject>();
        if (name != null)
        {
            target.SetName(name);
        }
        return target;
    }

    /// <summary>The player looks at the target and presses the Name key.</summary>
    protected static void PressNameKey(Component target)
    {
        Host.Player.m_hovering = target.gameObject;
        Input.Press(KeyCode.N);
        Engine.Step();
    }

    protected static void PressEnter(string typed = null)
    {
        if (typed != null)
        {
            TextInput.instance.m_inputField.text = typed;
        }
        Input.Press(KeyCode.Return);
        Engine.Step();
    }
}
