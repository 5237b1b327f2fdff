// Stand-in for the game's own objects (global namespace): the game, the player, boats, rudders,
// doors, pieces and wards, each doing only its own part of what the plug-in meets.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Game : MonoBehaviour
{
    public static Game instance;
    public bool m_started;

    private void Awake() => instance = this;

    /// <summary>The world is up; the host calls it once the session starts.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() => m_started = true;
}

public class Character : MonoBehaviour
{
    public void Message(MessageHud.MessageType type, string msg) => MessageHud.instance.ShowMessage(type, msg);
}

public class Humanoid : Character
{
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    /// <summary>Saved with the character.</summary>
    public Dictionary<string, string> m_customData = new();
    /// <summary>What the player looks at, and whether a piece is being placed: the host sets them.</summary>
    public GameObject m_hovering;
    public bool m_placeMode;

    public GameObject GetHoverObject() => m_hovering;
    public bool TakeInput() => !TextInput.IsVisible();
    public bool InPlaceMode() => m_placeMode;
}

public class Ship : MonoBehaviour
{
    public ZNetView m_nview;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => m_nview = GetComponent<ZNetView>();
}

/// <summary>The rudder, a child of its ship.</summary>
public class ShipControlls : MonoBehaviour
{
    public Ship m_ship;
    public float m_maxUseRange = 10f;
    /// <summary>Who holds the controls.</summary>
    public Humanoid m_user;

    private void Awake() => m_ship = GetComponentInParent<Ship>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        if (repeat)
        {
            return false;
        }
        m_user = character;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => "[E] Steer";

    public bool InUseDistance(Humanoid human) => Vector3.Distance(human.transform.position, transform.position) < m_maxUseRange;
}

public class Door : MonoBehaviour
{
    public ZNetView m_nview;
    public bool m_open;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => m_nview = GetComponent<ZNetView>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold)
        {
            return false;
        }
        m_open = !m_open;
        return true;
    }

    /// <summary>Empty while the door has no valid view.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => !m_nview || !m_nview.IsValid() ? "" : m_open ? "[E] Close" : "[E] Open";
}

public class Piece : MonoBehaviour
{
    public Sprite m_icon;
}

/// <summary>A ward: inside its radius only permitted players have access.</summary>
public class PrivateArea : MonoBehaviour
{
    public static readonly List<PrivateArea> m_allAreas = new();

    public float m_radius = 32f;
    public List<Player> m_permitted = new();

    private void Awake() => m_allAreas.Add(this);
    private void OnDestroy() => m_allAreas.Remove(this);

    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true)
    {
        return m_allAreas.All(area => area.m_permitted.Contains(Player.m_localPlayer)
            || Vector3.Distance(area.transform.position, point) > area.m_radius + radius);
    }
}
