// The host's part, as BepInEx and the game would play it: a listen server's world, the plug-in
// loaded into it, and the player's hands on the keys.
using System.Collections.Generic;
using GUIFramework;
using NameMoreThings;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example;

public static class Host
{
    public static Plugin Plugin;
    public static Player Player;
    public static Camera Camera;
    /// <summary>Everything spawned into the world, so a test can clear it.</summary>
    public static readonly List<GameObject> Spawned = new();

    /// <summary>Makes the world, loads the plug-in with its config in configFolder (BepInEx's
    /// own folder when null), then starts the game.</summary>
    public static void Start(string configFolder = null)
    {
        if (configFolder != null)
        {
            BepInEx.Paths.ConfigPath = configFolder;
        }

        Camera.main = Camera = new GameObject("Main Camera").AddComponent<Camera>();
        Add<ZNet>();
        new ZDOMan(1L);
        new ZRoutedRpc(1L);
        ZNetScene scene = Add<ZNetScene>();
        scene.m_prefabs.Add(Prefab("Karve", typeof(ZNetView), typeof(Ship)));
        Transform rudder = new GameObject("rudder", typeof(ShipControlls)).transform;
        rudder.SetParent(scene.m_prefabs[0].transform);
        rudder.localPosition = new Vector3(0f, 1f, -3f);
        Transform mast = new GameObject("mast", typeof(MeshRenderer)).transform;
        mast.SetParent(scene.m_prefabs[0].transform);
        mast.GetComponent<MeshRenderer>().size = new Vector3(0.5f, 8f, 0.5f);
        mast.localPosition = new Vector3(0f, 4f, 0f);
        scene.m_prefabs.Add(Prefab("wood_door", typeof(ZNetView), typeof(Door)));
        scene.m_prefabs.Add(Prefab("portal_wood", typeof(ZNetView)));

        Player = Add<Player>();
        Player.m_localPlayer = Player;
        Add<MessageHud>();
        Add<Minimap>().m_mode = Minimap.MapMode.Large;
        Minimap.instance.m_icons[Minimap.PinType.Icon3] = new Sprite { name = "Icon3" };

        EnemyHud hud = Add<EnemyHud>();
        hud.m_hudRoot = new GameObject("huds", typeof(RectTransform));
        hud.m_baseHud = new GameObject("BaseHud", typeof(RectTransform));
        hud.m_baseHud.SetActive(false);
        Child<TextMeshProUGUI>(hud.m_baseHud, "Name");

        TextInput input = Add<TextInput>();
        input.m_panel = new GameObject("panel", typeof(RectTransform), typeof(Image));
        ((RectTransform)input.m_panel.transform).sizeDelta = new Vector2(600f, 220f);
        input.m_panel.SetActive(false);
        input.m_topic = Child<TextMeshProUGUI>(input.m_panel, "topic");
        input.m_inputField = Child<GuiInputField>(input.m_panel, "InputField");
        GameObject cancel = Child<Image>(input.m_panel, "Cancel").gameObject;
        Child<TextMeshProUGUI>(cancel, "Text").text = "Cancel";
        Child<TextMeshProUGUI>(Child<Image>(cancel, "gamepad_hint").gameObject, "Text").text = "B";

        Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        Add<Game>().Start();
    }

    /// <summary>A copy of the prefab, awake at the position.</summary>
    public static GameObject Spawn(string prefab, Vector3 position)
    {
        GameObject go = Object.Instantiate(ZNetScene.instance.GetPrefab(prefab.GetStableHashCode()));
        go.transform.position = position;
        go.SetActive(true);
        Spawned.Add(go);
        return go;
    }

    /// <summary>The player looks at the object, presses the Name key, types the name and presses
    /// Enter.</summary>
    public static void Name(GameObject target, string name)
    {
        Player.m_hovering = target;
        Input.Press(KeyCode.N);
        Engine.Step();
        TextInput.instance.m_inputField.text = name;
        Input.Press(KeyCode.Return);
        Engine.Step();
    }

    private static T Add<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

    private static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform);
        return child.AddComponent<T>();
    }

    /// <summary>Inactive, with a piece icon of its name.</summary>
    private static GameObject Prefab(string name, params System.Type[] components)
    {
        GameObject prefab = new GameObject(name);
        prefab.SetActive(false);
        foreach (System.Type type in components)
        {
            prefab.AddComponent(type);
        }
        prefab.AddComponent<Piece>().m_icon = new Sprite { name = name };
        return prefab;
    }
}
