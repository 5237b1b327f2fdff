/*
 * Checks how named objects are tracked for the map. Far creates bare ZDOs with no game object,
 * holding a name under the given key and a uid of 42, so only the server's sweep can find them. A
 * sweep fills NameTracker.Remotes with one dictionary per kind. A routed list from the server
 * replaces a client's dictionary, but only when it has the expected version and kind. Pins cover
 * near and far boats, merge same-named doors, and move and hide with the map settings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace NameMoreThings.Tests;

public class TrackingTests : WorldTest
{
    private const string ListRpc = "NameMoreThings_List";

    private static ZDO Far(string prefab, Vector3 position, int key, string name)
    {
        // The prefab's stable hash is what the tracker later reports as Remote.Prefab.
        ZDO zdo = ZDOMan.instance.CreateNewZDO(position, prefab.GetStableHashCode());
        zdo.Set(key, name);
        zdo.Set(NameData.UidKey, 42L);
        return zdo;
    }

    /// <summary>
    /// Builds a list message of the given version and kind, with a final zero, which the last test
    /// shows leaves an accepted list empty.
    /// </summary>
    private static ZPackage List(int version, int kind)
    {
        ZPackage pkg = new ZPackage();
        pkg.Write(version);
        pkg.Write(kind);
        pkg.Write(0);
        return pkg;
    }

    [Fact]
    public void Server_SweepsFarBoatsAndTaggedPortals_IntoEveryClientsLists()
    {
        ZDO boat = Far("Karve", new Vector3(3000f, 0f, -2000f), NameData.NameKey, "Far Away");
        ZDO portal = Far("portal_wood", new Vector3(500f, 0f, 0f), ZDOVars.s_tag, "Home");
        // Past the pause between sweeps.
        Engine.Step(61f);
        NameTracker.Remote far = NameTracker.Remotes[(int)NamedKind.Boat][boat.m_uid];
        Assert.Equal(("Far Away", new Vector3(3000f, 0f, -2000f), "Karve".GetStableHashCode(), 42L), (far.Name, far.Position, far.Prefab, far.Uid));
        Assert.Equal("Home", NameTracker.Remotes[(int)NamedKind.Portal][portal.m_uid].Name);

        ZDOMan.instance.DestroyZDO(boat);
        // Once the ZDO is gone, one more update interval is enough for the next sweep to drop the
        // boat.
        Engine.Step(ModConfig.MapUpdateInterval.Value);
        Assert.Empty(NameTracker.Remotes[(int)NamedKind.Boat]);
    }

    [Fact]
    public void Lists_OfAnotherVersionOrKindOrFromAnotherSender_AreIgnored()
    {
        Dictionary<ZDOID, NameTracker.Remote> boats = NameTracker.Remotes[(int)NamedKind.Boat];
        // This placeholder shows whether a list was applied, because applying the empty list
        // removes it.
        boats[new ZDOID(9L, 9u)] = new NameTracker.Remote { Name = "Kept" };
        long server = ZRoutedRpc.instance.GetServerPeerID();
        // Version 1, kind 3 and a sender that is not the server are each rejected, so the
        // placeholder stays.
        ZRoutedRpc.instance.HandleRoutedRPC(server, ListRpc, List(1, 0));
        ZRoutedRpc.instance.HandleRoutedRPC(server, ListRpc, List(2, 3));
        ZRoutedRpc.instance.HandleRoutedRPC(server + 1, ListRpc, List(2, 0));
        Assert.Single(boats);
        ZRoutedRpc.instance.HandleRoutedRPC(server, ListRpc, List(2, 0));
        Assert.Empty(boats);
    }

    [Fact]
    public void MapPins_ForNearAndFarBoats_MergeSameNamedDoorsAndPortals()
    {
        Spawn("Karve", new Vector3(0f, 0f, 10f), "Sea Wolf");
        Far("Karve", new Vector3(3000f, 0f, 0f), NameData.NameKey, "Far Away");
        Spawn("wood_door", new Vector3(100f, 0f, 0f), "Hall");
        Spawn("wood_door", new Vector3(140f, 0f, 0f), "Hall");
        Spawn("wood_door", new Vector3(120f, 0f, 10f), "Barn");
        foreach (float x in new[] { 500f, 510f, 520f })
        {
            Far("portal_wood", new Vector3(x, 0f, 0f), ZDOVars.s_tag, "P" + x);
        }
        Engine.Step(61f);
        // The extra second lets the door and portal pins refresh after the sweep.
        Engine.Step(1f);

        // Pins are sorted by x. The two "Hall" doors at 100 and 140 become one pin at 120, "Barn"
        // keeps its own, and the three portals within 20 units come out as one unnamed pin at 510.
        var pins = Minimap.instance.m_pins.Select(p => (p.m_name, p.m_pos, p.m_icon.name)).OrderBy(p => p.m_pos.x).ToArray();
        Assert.Equal(new[]
        {
            ("Sea Wolf", new Vector3(0f, 0f, 10f), "Karve"),
            ("Hall", new Vector3(120f, 0f, 0f), "wood_door"),
            ("Barn", new Vector3(120f, 0f, 10f), "wood_door"),
            ("", new Vector3(510f, 0f, 0f), "portal_wood"),
            ("Far Away", new Vector3(3000f, 0f, 0f), "Karve"),
        }, pins);
    }

    [Fact]
    public void Pins_SlideToMovedBoats_FollowTheMinimapSetting_GoWithTheMap()
    {
        NamedObject boat = Spawn("Karve", Vector3.zero, "Sea Wolf");
        Engine.Step();
        boat.transform.position = new Vector3(1000f, 0f, 0f);
        Engine.Step(1f);
        // A pin slides toward its boat instead of jumping: one second after the boat moves 1000
        // units, the pin has covered 200.
        Assert.Equal(new Vector3(200f, 0f, 0f), Assert.Single(Minimap.instance.m_pins).m_pos);

        // In small-map mode, pins follow ShowOnMinimap, and turning MapEnabled off removes them
        // all.
        Minimap.instance.m_mode = Minimap.MapMode.Small;
        ModConfig.ShowOnMinimap.Value = false;
        Engine.Step();
        Assert.Empty(Minimap.instance.m_pins);
        ModConfig.ShowOnMinimap.Value = true;
        Engine.Step();
        Assert.Single(Minimap.instance.m_pins);
        ModConfig.MapEnabled.Value = false;
        Engine.Step();
        Assert.Empty(Minimap.instance.m_pins);
    }
}
