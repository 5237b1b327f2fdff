/*
 * On the server, Update each frame resets state when the ZDOMan instance changes, maps ship and
 * door prefab hashes to kinds, sweeps the per-sector object lists a slice at a time to find named
 * objects, and every MapUpdateInterval seconds broadcasts per-kind lists. Clients report freshly
 * named objects through TrackRpc so they are tracked before a sweep reaches them, while a host
 * tracks them directly. Each list package holds a version, a kind index and entries; RPC_List on a
 * client replaces the matching Remotes dictionary wholesale. Boat lists go out every interval,
 * door and portal lists only when changed or after StaticResendInterval. The Ship and Door Awake
 * patches hand each network view to Patches.AddNamedObject.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace NameMoreThings;

/// <summary>
/// Server side: tracks named boats and doors, both from client reports and
/// from a paged sweep of ZDOMan's per-sector lists, and broadcasts lists of
/// them, plus tagged portals, to the clients. Clients keep the received lists
/// in <see cref="Remotes"/>, one mirror per kind.
/// </summary>
internal static class NameTracker
{
    private const string TrackRpc = "NameMoreThings_Track";
    private const string ListRpc = "NameMoreThings_List";
    /// <summary>
    /// Written first in every list; RPC_List drops packages carrying any other value.
    /// </summary>
    private const int PackageVersion = 2;

    // Sweep pacing: non-empty sectors visited per frame, and the pause
    // between full sweeps.
    private const int SectorsPerFrame = 400;
    /// <summary>
    /// After a full sweep no further slice runs until this many seconds have passed.
    /// </summary>
    private const float SweepInterval = 60f;
    private const float StaticResendInterval = 15f;

    /// <summary>
    /// One received entry; Name has already been passed through NameData.Display.
    /// </summary>
    public struct Remote
    {
        public long Uid;
        public string Name;
        public Vector3 Position;
        public int Prefab;
    }

    /// <summary>
    /// Indexed by (int)NamedKind for the boat, door and portal lists; RPC_List rejects indices
    /// outside the array.
    /// </summary>
    public static readonly Dictionary<ZDOID, Remote>[] Remotes =
    {
        new Dictionary<ZDOID, Remote>(),
        new Dictionary<ZDOID, Remote>(),
        new Dictionary<ZDOID, Remote>(),
    };

    /// <summary>
    /// Entries are removed only when their ZDO no longer exists; an object whose name was cleared
    /// stays tracked but is skipped when sending.
    /// </summary>
    private static readonly Dictionary<ZDOID, NamedKind> s_tracked = new Dictionary<ZDOID, NamedKind>();
    private static readonly Dictionary<int, NamedKind> s_prefabKinds = new Dictionary<int, NamedKind>();

    private static ZNetScene s_prefabScene;
    private static ZDOMan s_zdoMan;
    /// <summary>
    /// Next sector to visit, or -1 between sweeps.
    /// </summary>
    private static int s_sweepIndex;
    private static float s_nextSweep;
    private static float s_nextSend;

    private static readonly List<ZDO>[] s_send = { new List<ZDO>(), new List<ZDO>(), new List<ZDO>() };
    private static readonly List<ZDOID> s_gone = new List<ZDOID>();
    /// <summary>
    /// Set when a valid list arrives from the server and reset on Game.Start; until then a client's
    /// NotifyServer sends nothing.
    /// </summary>
    private static bool s_serverHasMod;

    /// <summary>
    /// Per-kind next forced resend time and last sent bytes; only the door and portal slots are
    /// used.
    /// </summary>
    private static readonly float[] s_nextStaticResend = new float[3];
    private static readonly byte[][] s_lastStaticList = new byte[3][];

    public static void NotifyServer(ZDOID id)
    {
        if (ZNet.instance == null || ZRoutedRpc.instance == null)
        {
            return;
        }

        if (ZNet.instance.IsServer())
        {
            Track(id);
        }
        else if (s_serverHasMod)
        {
            // Routed to the server, where RPC_Track adds the object.
            ZRoutedRpc.instance.InvokeRoutedRPC(TrackRpc, id);
        }
    }

    public static void Update()
    {
        ZNet net = ZNet.instance;
        if (net == null || !net.IsServer() || ZDOMan.instance == null
            || ZNetScene.instance == null || ZRoutedRpc.instance == null)
        {
            return;
        }

        // A new ZDOMan means a new session: tracking restarts, the sweep starts over, and the
        // cleared byte lists force doors and portals to be sent again.
        if (s_zdoMan != ZDOMan.instance)
        {
            s_zdoMan = ZDOMan.instance;
            s_tracked.Clear();
            s_sweepIndex = 0;
            Array.Clear(s_lastStaticList, 0, s_lastStaticList.Length);
        }

        if (s_prefabScene != ZNetScene.instance)
        {
            FindPrefabs();
        }

        Sweep();

        if (Time.time >= s_nextSend)
        {
            s_nextSend = Time.time + ModConfig.MapUpdateInterval.Value;

            // Don't broadcast from a dedicated server with no peers.
            if (!net.IsDedicated() || net.GetPeers().Count > 0)
            {
                SendLists();
            }
        }
    }

    private static void FindPrefabs()
    {
        s_prefabScene = ZNetScene.instance;
        s_prefabKinds.Clear();
        foreach (GameObject go in s_prefabScene.m_prefabs)
        {
            if (!go)
            {
                continue;
            }

            // Ship is checked first, so a prefab with both components counts as a boat; keys are
            // stable name hashes, the value ZDO.GetPrefab returns.
            if (go.GetComponent<Ship>())
            {
                s_prefabKinds[go.name.GetStableHashCode()] = NamedKind.Boat;
            }
            else if (go.GetComponent<Door>())
            {
                s_prefabKinds[go.name.GetStableHashCode()] = NamedKind.Door;
            }
        }
    }

    private static void Track(ZDOID id)
    {
        ZDO zdo = ZDOMan.instance.GetZDO(id);
        // Only ship and door prefabs are tracked; no name check is made, as reports follow a
        // naming.
        if (zdo != null && s_prefabKinds.TryGetValue(zdo.GetPrefab(), out NamedKind kind))
        {
            s_tracked[id] = kind;
        }
    }

    /// <summary>One slice of the sector lists, bounded to SectorsPerFrame non-empty sectors.</summary>
    private static void Sweep()
    {
        if (s_sweepIndex < 0)
        {
            if (Time.time < s_nextSweep)
            {
                return;
            }

            s_sweepIndex = 0;
        }

        List<ZDO>[] sectors = s_zdoMan.m_objectsBySector;
        if (sectors == null)
        {
            return;
        }

        int visitedThisFrame = 0;
        // Null and empty sectors don't count toward the budget: a frame stops after 400 non-empty
        // sectors however many empty ones it passed.
        while (s_sweepIndex < sectors.Length && visitedThisFrame < SectorsPerFrame)
        {
            List<ZDO> sector = sectors[s_sweepIndex++];
            if (sector == null || sector.Count == 0)
            {
                continue;
            }

            visitedThisFrame++;
            foreach (ZDO zdo in sector)
            {
                // Only objects of a known kind that carry a non-empty name are added.
                if (s_prefabKinds.TryGetValue(zdo.GetPrefab(), out NamedKind kind)
                    && zdo.GetString(NameData.NameKey).Length > 0)
                {
                    s_tracked[zdo.m_uid] = kind;
                }
            }
        }

        if (s_sweepIndex >= sectors.Length)
        {
            s_sweepIndex = -1;
            s_nextSweep = Time.time + SweepInterval;
        }
    }

    private static void SendLists()
    {
        for (int i = 0; i < s_send.Length; i++)
        {
            s_send[i].Clear();
        }

        s_gone.Clear();
        foreach (KeyValuePair<ZDOID, NamedKind> kv in s_tracked)
        {
            ZDO zdo = s_zdoMan.GetZDO(kv.Key);
            if (zdo == null)
            {
                s_gone.Add(kv.Key);
            }
            else if (zdo.GetString(NameData.NameKey).Length > 0)
            {
                s_send[(int)kv.Value].Add(zdo);
            }
        }

        // Removal happens after enumeration, since s_tracked can't change while being iterated.
        foreach (ZDOID id in s_gone)
        {
            s_tracked.Remove(id);
        }

        // Portals come from ZDOMan's tag groups and are listed only when their tag is non-empty.
        foreach (List<ZDO> portalsSharingTag in s_zdoMan.GetPortals().Values)
        {
            foreach (ZDO zdo in portalsSharingTag)
            {
                if (zdo.GetString(ZDOVars.s_tag).Length > 0)
                {
                    s_send[(int)NamedKind.Portal].Add(zdo);
                }
            }
        }

        // Boats move, so their list is sent every interval without a change check.
        ZRoutedRpc.instance.InvokeRoutedRPC(0L, ListRpc, BuildList(NamedKind.Boat));
        SendIfChanged(NamedKind.Door);
        SendIfChanged(NamedKind.Portal);
    }

    /// <summary>Door and portal lists are sent only when their contents have
    /// changed, or again once StaticResendInterval has passed since the last
    /// send.</summary>
    private static void SendIfChanged(NamedKind kind)
    {
        ZPackage pkg = BuildList(kind);
        byte[] bytes = pkg.GetArray();
        int slot = (int)kind;
        // Skipped only while the resend time is still ahead and the bytes match the last send;
        // either condition failing sends and restarts the timer.
        if (Time.time < s_nextStaticResend[slot] && SameBytes(bytes, s_lastStaticList[slot]))
        {
            return;
        }

        s_lastStaticList[slot] = bytes;
        s_nextStaticResend[slot] = Time.time + StaticResendInterval;
        ZRoutedRpc.instance.InvokeRoutedRPC(0L, ListRpc, pkg);
    }

    private static ZPackage BuildList(NamedKind kind)
    {
        List<ZDO> list = s_send[(int)kind];
        // Portals use the vanilla tag and tag-author keys; boats and doors use this mod's keys.
        int nameKey = kind == NamedKind.Portal ? ZDOVars.s_tag : NameData.NameKey;
        int authorKey = kind == NamedKind.Portal ? ZDOVars.s_tagauthor : NameData.AuthorKey;

        ZPackage pkg = new ZPackage();
        pkg.Write(PackageVersion);
        pkg.Write((int)kind);
        pkg.Write(list.Count);
        foreach (ZDO zdo in list)
        {
            // Entry order is ZDOID, uid, name, author, position, prefab, and RPC_List reads in
            // exactly this order.
            pkg.Write(zdo.m_uid);
            pkg.Write(zdo.GetLong(NameData.UidKey));
            pkg.Write(zdo.GetString(nameKey));
            pkg.Write(zdo.GetString(authorKey));
            pkg.Write(zdo.GetPosition());
            pkg.Write(zdo.GetPrefab());
        }

        return pkg;
    }

    private static bool SameBytes(byte[] a, byte[] b)
    {
        if (a == null || b == null || a.Length != b.Length)
        {
            return false;
        }

        for (int i = 0; i < a.Length; i++)
        {
            if (a[i] != b[i])
            {
                return false;
            }
        }

        return true;
    }

    private static void RPC_Track(long sender, ZDOID id)
    {
        if (ZNet.instance != null && ZNet.instance.IsServer())
        {
            Track(id);
        }
    }

    [HarmonyPatch(typeof(Game), nameof(Game.Start))]
    private static class RegisterRpcs
    {
        private static void Postfix()
        {
            foreach (var mirror in Remotes)
            {
                mirror.Clear();
            }

            s_serverHasMod = false;
            ZRoutedRpc.instance.Register<ZDOID>(TrackRpc, RPC_Track);
            ZRoutedRpc.instance.Register<ZPackage>(ListRpc, RPC_List);
        }
    }

    private static void RPC_List(long sender, ZPackage pkg)
    {
        // Only the server peer's lists are accepted, and a dedicated server ignores them.
        if (ZNet.instance == null || ZNet.instance.IsDedicated()
            || sender != ZRoutedRpc.instance.GetServerPeerID())
        {
            return;
        }

        // Ignore packages of another version or of an unknown kind.
        if (pkg.ReadInt() != PackageVersion)
        {
            return;
        }

        int kindIndex = pkg.ReadInt();
        if (kindIndex < 0 || kindIndex >= Remotes.Length)
        {
            return;
        }

        s_serverHasMod = true;
        Dictionary<ZDOID, Remote> mirror = Remotes[kindIndex];
        // The mirror is cleared before filling, so objects missing from the new list disappear.
        mirror.Clear();
        int count = pkg.ReadInt();
        for (int i = 0; i < count; i++)
        {
            ZDOID id = pkg.ReadZDOID();
            long uid = pkg.ReadLong();
            string raw = pkg.ReadString();
            string author = pkg.ReadString();
            Vector3 pos = pkg.ReadVector3();
            int prefab = pkg.ReadInt();
            mirror[id] = new Remote { Uid = uid, Name = NameData.Display(raw, author), Position = pos, Prefab = prefab };
        }
    }
}

[HarmonyPatch(typeof(Ship), nameof(Ship.Awake))]
internal static class ShipAwakePatch
{
    private static void Postfix(Ship __instance)
    {
        // Every ship and door gets the same handling on Awake.
        Patches.AddNamedObject(__instance.m_nview);
    }
}

[HarmonyPatch(typeof(Door), nameof(Door.Awake))]
internal static class DoorAwakePatch
{
    private static void Postfix(Door __instance)
    {
        Patches.AddNamedObject(__instance.m_nview);
    }
}
