/*
 * Component on boats and doors that reads and writes the name, author and a durable uid in the
 * object's ZDO. Valid instances register in the static All list, and boats in Boats, on Awake;
 * OnDestroy removes them from both and from BoatLabels. DisplayName caches filtered text until the
 * stored name or author changes, and LabelHeight is measured once from renderer bounds. SetName
 * claims ownership, stamps the uid on first naming, stores the sanitized name and local author,
 * then reports the object to NameTracker.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NameMoreThings;

/// <summary>A nameable boat or door; the name is stored in the object's ZDO.</summary>
public class NamedObject : MonoBehaviour
{
    internal static readonly List<NamedObject> All = new List<NamedObject>();
    internal static readonly List<NamedObject> Boats = new List<NamedObject>();

    internal NamedKind Kind;

    private ZNetView _nview;
    private string _displayName = "";
    private string _cachedRaw;
    private string _cachedAuthor;
    /// <summary>
    /// -1 marks the height as not yet measured.
    /// </summary>
    private float _labelHeight = -1f;

    public bool IsValid => _nview != null && _nview.IsValid();
    public ZDOID Id => _nview.GetZDO().m_uid;
    public int PrefabHash => _nview.GetZDO().GetPrefab();
    public bool HasName => IsValid && _nview.GetZDO().GetString(NameData.NameKey).Length > 0;

    /// <summary>Durable per-object identity stored in the ZDO; 0 until the
    /// object is first named.</summary>
    public long Uid => IsValid ? _nview.GetZDO().GetLong(NameData.UidKey) : 0;

    public string DisplayName
    {
        get
        {
            if (!IsValid)
            {
                return "";
            }

            ZDO zdo = _nview.GetZDO();
            string raw = zdo.GetString(NameData.NameKey);
            string author = zdo.GetString(NameData.AuthorKey);
            // Display runs the platform filter, so it is redone only when the raw name or author
            // changes.
            if (raw != _cachedRaw || author != _cachedAuthor)
            {
                _cachedRaw = raw;
                _cachedAuthor = author;
                _displayName = NameData.Display(raw, author);
            }

            return _displayName;
        }
    }

    public float LabelHeight
    {
        get
        {
            if (_labelHeight < 0)
            {
                float top = 0f;
                bool any = false;
                foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>())
                {
                    top = Mathf.Max(top, mr.bounds.max.y - transform.position.y);
                    any = true;
                }

                // Height above the root, clamped to 1..30: a mast reaching 12.4 gives 12.4, a 0.5
                // plank gives 1, and no renderers gives 3.
                _labelHeight = any ? Mathf.Clamp(top, 1f, 30f) : 3f;
            }

            return _labelHeight;
        }
    }

    private void Awake()
    {
        // Anything without a Ship component is treated as a door.
        Kind = GetComponent<Ship>() ? NamedKind.Boat : NamedKind.Door;
        _nview = GetComponent<ZNetView>();
        if (!IsValid)
        {
            return;
        }

        All.Add(this);
        if (Kind == NamedKind.Boat)
        {
            Boats.Add(this);
        }
    }

    private void OnDestroy()
    {
        All.Remove(this);
        Boats.Remove(this);
        BoatLabels.Remove(this);
    }

    public void SetName(string name)
    {
        if (!IsValid)
        {
            return;
        }

        // Ownership is claimed so this client's ZDO writes below take effect.
        if (!_nview.IsOwner())
        {
            _nview.ClaimOwnership();
        }

        ZDO zdo = _nview.GetZDO();
        if (zdo.GetLong(NameData.UidKey) == 0)
        {
            // The first naming assigns a durable identity.
            zdo.Set(NameData.UidKey, Utils.GenerateUID());
        }

        zdo.Set(NameData.NameKey, NameData.Sanitize(name));
        zdo.Set(NameData.AuthorKey, NameData.LocalAuthor());
        // Reported after the write so the server sees the new name in the ZDO.
        NameTracker.NotifyServer(Id);
    }
}
