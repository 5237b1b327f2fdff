// Stand-in for the game's world data and network (global namespace): ZDOs in a sector grid, the
// views that load them, and routed calls in one process, where only this peer is reachable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public readonly record struct ZDOID(long UserID, uint ID) : IComparable<ZDOID>
{
    public int CompareTo(ZDOID other) => UserID != other.UserID ? UserID.CompareTo(other.UserID) : ID.CompareTo(other.ID);
}

public static class ZDOVars
{
    public static readonly int s_tag = "tag".GetStableHashCode();
    public static readonly int s_tagauthor = "tagauthor".GetStableHashCode();
}

/// <summary>An object's data, which exists whether or not the object is loaded.</summary>
public class ZDO
{
    private readonly Dictionary<int, object> m_values = new();
    private readonly Vector3 m_position;
    private readonly int m_prefab;
    private long m_owner;

    public ZDOID m_uid;

    public ZDO(ZDOID uid, Vector3 position, int prefab, long owner)
    {
        m_uid = uid;
        m_position = position;
        m_prefab = prefab;
        m_owner = owner;
    }

    public int GetPrefab() => m_prefab;
    public Vector3 GetPosition() => m_position;
    public bool IsOwner() => m_owner == ZDOMan.GetSessionID();
    public void SetOwner(long owner) => m_owner = owner;
    public void Set(int key, string value) => m_values[key] = value;
    public void Set(int key, long value) => m_values[key] = value;
    public string GetString(int key, string defaultValue = "") => m_values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
    public long GetLong(int key, long defaultValue = 0L) => m_values.TryGetValue(key, out object v) && v is long l ? l : defaultValue;
}

public class ZDOMan
{
    private const int SectorsAcross = 160;
    private const float SectorSize = 64f;
    private static readonly int PortalPrefab = "portal_wood".GetStableHashCode();

    private readonly Dictionary<ZDOID, ZDO> m_objectsByID = new();
    private readonly long m_sessionID;
    private uint m_nextUid;

    public static ZDOMan instance;
    public List<ZDO>[] m_objectsBySector = new List<ZDO>[SectorsAcross * SectorsAcross];

    public ZDOMan(long sessionID)
    {
        m_sessionID = sessionID;
        instance = this;
    }

    public static long GetSessionID() => instance.m_sessionID;

    public ZDO CreateNewZDO(Vector3 position, int prefab)
    {
        ZDO zdo = new ZDO(new ZDOID(m_sessionID, ++m_nextUid), position, prefab, m_sessionID);
        m_objectsByID[zdo.m_uid] = zdo;
        (m_objectsBySector[SectorIndex(position)] ??= new List<ZDO>()).Add(zdo);
        return zdo;
    }

    public ZDO GetZDO(ZDOID id) => m_objectsByID.GetValueOrDefault(id);

    public void DestroyZDO(ZDO zdo)
    {
        m_objectsByID.Remove(zdo.m_uid);
        m_objectsBySector[SectorIndex(zdo.GetPosition())]?.Remove(zdo);
    }

    /// <summary>Portal ZDOs grouped by their tag.</summary>
    public Dictionary<string, List<ZDO>> GetPortals()
    {
        return m_objectsByID.Values.Where(z => z.GetPrefab() == PortalPrefab)
            .GroupBy(z => z.GetString(ZDOVars.s_tag))
            .ToDictionary(g => g.Key, g => g.ToList());
    }

    private static int SectorIndex(Vector3 p)
    {
        int x = Math.Clamp((int)MathF.Floor(p.x / SectorSize) + SectorsAcross / 2, 0, SectorsAcross - 1);
        int z = Math.Clamp((int)MathF.Floor(p.z / SectorSize) + SectorsAcross / 2, 0, SectorsAcross - 1);
        return z * SectorsAcross + x;
    }
}

/// <summary>Gives a loaded object its ZDO: a new one, with the object's name as its prefab.</summary>
public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    private void Awake()
    {
        if (ZDOMan.instance != null)
        {
            m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, name.GetStableHashCode());
        }
    }

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
    public bool IsOwner() => m_zdo.IsOwner();
    public void ClaimOwnership() => m_zdo.SetOwner(ZDOMan.GetSessionID());
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    /// <summary>Kept inactive by the host, so they never wake.</summary>
    public List<GameObject> m_prefabs = new();

    private void Awake() => instance = this;

    public GameObject GetPrefab(int hash) => m_prefabs.Find(p => p.name.GetStableHashCode() == hash);
}

public class ZNetPeer
{
    public long m_uid;
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    public bool m_isServer = true;
    public bool m_isDedicated;
    public List<ZNetPeer> m_peers = new();

    private void Awake() => instance = this;

    public bool IsServer() => m_isServer;
    public bool IsDedicated() => m_isDedicated;
    public List<ZNetPeer> GetPeers() => m_peers;
}

public class ZRoutedRpc
{
    private readonly Dictionary<string, Delegate> m_functions = new();

    public static ZRoutedRpc instance;
    public readonly long m_id;
    /// <summary>The server's peer id, which the host sets on a client.</summary>
    public long m_serverPeerID;

    public ZRoutedRpc(long id)
    {
        m_id = id;
        instance = this;
    }

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;

    public long GetServerPeerID() => ZNet.instance.IsServer() ? m_id : m_serverPeerID;

    public void InvokeRoutedRPC(string methodName, params object[] parameters)
    {
        InvokeRoutedRPC(GetServerPeerID(), methodName, parameters);
    }

    /// <summary>Target 0 is everybody. Only this peer is in the process, so a call to everybody or
    /// to it is handled here and others are lost.</summary>
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        if (targetPeerID == 0L || targetPeerID == m_id)
        {
            HandleRoutedRPC(m_id, methodName, parameters);
        }
    }

    /// <summary>A call arriving from a peer; a package arrives as a fresh copy of its bytes.</summary>
    public void HandleRoutedRPC(long sender, string methodName, params object[] parameters)
    {
        if (m_functions.TryGetValue(methodName, out Delegate f))
        {
            object[] args = parameters.Select(p => p is ZPackage pkg ? new ZPackage(pkg.GetArray()) : p).Prepend(sender).ToArray();
            f.DynamicInvoke(args);
        }
    }
}

public class ZPackage
{
    private readonly MemoryStream m_stream = new();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public ZPackage(byte[] data) : this()
    {
        m_stream.Write(data);
        m_stream.Position = 0;
    }

    public void Write(int value) => m_writer.Write(value);
    public void Write(long value) => m_writer.Write(value);
    public void Write(string value) => m_writer.Write(value);

    public void Write(ZDOID id)
    {
        m_writer.Write(id.UserID);
        m_writer.Write(id.ID);
    }

    public void Write(Vector3 v)
    {
        m_writer.Write(v.x);
        m_writer.Write(v.y);
        m_writer.Write(v.z);
    }

    public int ReadInt() => m_reader.ReadInt32();
    public long ReadLong() => m_reader.ReadInt64();
    public string ReadString() => m_reader.ReadString();
    public ZDOID ReadZDOID() => new(m_reader.ReadInt64(), m_reader.ReadUInt32());
    public Vector3 ReadVector3() => new(m_reader.ReadSingle(), m_reader.ReadSingle(), m_reader.ReadSingle());
    public byte[] GetArray() => m_stream.ToArray();
}
