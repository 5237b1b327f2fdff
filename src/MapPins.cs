/*
 * Adds map pins for named boats, doors and portals after each minimap dynamic-pin update. Each
 * pass, every thing to show goes through Show, which creates a pin or slides an existing one;
 * afterwards, pins not shown that pass are removed. Boats come from loaded objects and from
 * NameTracker's remote list. Doors and portals are rebuilt about once a second into s_staticPins,
 * optionally merged by nearness using union-find. All caches reset when the Minimap instance
 * changes.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace NameMoreThings;

[HarmonyPatch(typeof(Minimap), nameof(Minimap.UpdateDynamicPins))]
internal static class MapPins
{
  private const float PinSpeed = 200f;          // Meters a second a pin slides when a boat moves.
  private const float StaticRefreshInterval = 1f; // How often to look for doors and portals.
  /// <summary>
  /// Indexed by (int)NamedKind in GetIcon, so the order must follow NamedKind's numeric values.
  /// </summary>
  private static readonly string[] FallbackIconPrefabs = new[] { "Karve", "wood_door", "portal_wood" };

  /// <summary>
  /// Pins this class created, keyed by object id, with the name each was created with.
  /// </summary>
  private static readonly Dictionary<ZDOID, Entry> s_pins = new Dictionary<ZDOID, Entry>();
  /// <summary>
  /// Ids of loaded objects this pass; remote entries with these ids are skipped so a thing gets one
  /// pin.
  /// </summary>
  private static readonly HashSet<ZDOID> s_loaded = new HashSet<ZDOID>();
  /// <summary>
  /// Ids shown this pass; every other id in s_pins is removed at the end.
  /// </summary>
  private static readonly HashSet<ZDOID> s_shown = new HashSet<ZDOID>();
  /// <summary>
  /// Reused buffer, since s_pins can't be changed while it is being enumerated.
  /// </summary>
  private static readonly List<ZDOID> s_remove = new List<ZDOID>();
  private static readonly Dictionary<int, Sprite> s_icons = new Dictionary<int, Sprite>();
  private static readonly List<Thing> s_staticPins = new List<Thing>();
  private static readonly List<Thing> s_candidates = new List<Thing>();

  /// <summary>
  /// Zero makes the first pass refresh immediately.
  /// </summary>
  private static float s_nextStaticRefresh;
  private static Minimap s_map;

  private class Entry
  {
    public Minimap.PinData Pin;
    public string Name;
  }

  private struct Thing
  {
    public ZDOID Id;
    public string Name;
    public Vector3 Position;
    public int Prefab;
    public NamedKind Kind;
  }

  private static void Postfix(Minimap __instance, float dt)
  {
    // A new map (entering a world) creates new pin data, so anything cached has to go.
    if (s_map != __instance)
    {
      s_map = __instance;
      s_pins.Clear();
      s_icons.Clear();
      s_nextStaticRefresh = 0f;
    }

    s_loaded.Clear();
    s_shown.Clear();

    // When the map is off, or when the minimap is showing with ShowOnMinimap off, nothing is
    // shown, so the cleanup below removes all of this class's pins.
    if (ModConfig.MapEnabled.Value && (__instance.m_mode == Minimap.MapMode.Large || ModConfig.ShowOnMinimap.Value))
    {
      // Boats in the loaded area.
      foreach (NamedObject thing in NamedObject.All)
      {
        if (!thing.IsValid)
          continue;

        s_loaded.Add(thing.Id);
        // Only boats here; loaded doors are gathered in RefreshStaticPins, so their pins can lag
        // by up to a second.
        if (thing.Kind == NamedKind.Boat && IsShown(thing))
          Show(__instance, thing.Id, thing.DisplayName, thing.transform.position, thing.PrefabHash, thing.Kind, dt);
      }

      // Boats anywhere else.
      foreach (KeyValuePair<ZDOID, NameTracker.Remote> pair in NameTracker.Remotes[(int)NamedKind.Boat])
      {
        NameTracker.Remote thing = pair.Value;
        if (IsShown(pair.Key, thing, NamedKind.Boat))
          Show(__instance, pair.Key, thing.Name, thing.Position, thing.Prefab, NamedKind.Boat, dt);
      }

      // Doors and portals never move, so they are only looked for once in a while.
      if (Time.time >= s_nextStaticRefresh)
      {
        s_nextStaticRefresh = Time.time + StaticRefreshInterval;
        RefreshStaticPins();
      }

      // Static pins are shown on every pass, not only on refresh passes, or the cleanup would
      // remove them between refreshes.
      foreach (Thing thing in s_staticPins)
        Show(__instance, thing.Id, thing.Name, thing.Position, thing.Prefab, thing.Kind, dt);
    }

    // Anything that wasn't shown this pass is gone or no longer interesting.
    s_remove.Clear();
    foreach (KeyValuePair<ZDOID, Entry> pair in s_pins)
    {
      if (!s_shown.Contains(pair.Key))
        s_remove.Add(pair.Key);
    }
    foreach (ZDOID id in s_remove)
    {
      // The pin must leave the map before its entry is forgotten, or nothing could remove it
      // later.
      __instance.RemovePin(s_pins[id].Pin);
      s_pins.Remove(id);
    }
  }

  private static bool IsShown(NamedObject thing)
  {
    return thing.HasName && DisplayPrefs.ShowOnMap(thing.Uid, thing.Kind) && thing.DisplayName.Length > 0;
  }

  private static bool IsShown(ZDOID id, NameTracker.Remote thing, NamedKind kind)
  {
    // A remote entry whose object is loaded is skipped, so the loaded copy with its live position
    // wins.
    return !s_loaded.Contains(id) && thing.Name.Length > 0 && DisplayPrefs.ShowOnMap(thing.Uid, kind);
  }

  // ---- Doors and portals -----------------------------------------------------------------

  private static void RefreshStaticPins()
  {
    s_staticPins.Clear();
    s_candidates.Clear();

    // Loaded doors first, then the remote ones. Portals only come from the remote list.
    foreach (NamedObject thing in NamedObject.All)
    {
      if (!thing.IsValid || thing.Kind != NamedKind.Door || !IsShown(thing))
        continue;
      s_candidates.Add(new Thing
      {
        Id = thing.Id,
        Name = thing.DisplayName,
        Position = thing.transform.position,
        Prefab = thing.PrefabHash,
        Kind = NamedKind.Door
      });
    }
    AddRemoteCandidates(NamedKind.Door);
    // Doors merge only with doors of the same name.
    AddMerged(ModConfig.MergeDoors.Value, true);

    // Cleared so portals never merge with doors.
    s_candidates.Clear();
    AddRemoteCandidates(NamedKind.Portal);
    AddMerged(ModConfig.MergePortals.Value, false);
  }

  private static void AddRemoteCandidates(NamedKind kind)
  {
    foreach (KeyValuePair<ZDOID, NameTracker.Remote> pair in NameTracker.Remotes[(int)kind])
    {
      NameTracker.Remote thing = pair.Value;
      if (IsShown(pair.Key, thing, kind))
      {
        s_candidates.Add(new Thing
        {
          Id = pair.Key,
          Name = thing.Name,
          Position = thing.Position,
          Prefab = thing.Prefab,
          Kind = kind
        });
      }
    }
  }

  /// <summary>
  /// Groups nearby things into s_staticPins: singles as they are, groups at their average
  /// position.
  /// </summary>
  private static void AddMerged(bool merge, bool sameNameOnly)
  {
    int count = s_candidates.Count;
    // With merging off or fewer than two candidates, every candidate becomes its own pin.
    if (!merge || count < 2)
    {
      s_staticPins.AddRange(s_candidates);
      return;
    }

    // Union-find parent array; each candidate starts as its own group.
    int[] group = new int[count];
    for (int i = 0; i < count; i++)
      group[i] = i;

    float max = ModConfig.MergeDistance.Value;
    float maxSqr = max * max;
    for (int a = 0; a < count; a++)
    {
      for (int b = a + 1; b < count; b++)
      {
        Thing x = s_candidates[a];
        Thing y = s_candidates[b];
        if (sameNameOnly && x.Name != y.Name)
          continue;

        float dx = x.Position.x - y.Position.x;
        float dz = x.Position.z - y.Position.z;
        // Distance on x and z only, ignoring height. Merging chains: with MergeDistance 50, doors
        // at x = 0, 40 and 80 form one group whose pin sits at x = 40.
        if (dx * dx + dz * dz <= maxSqr)
          Union(group, a, b);
      }
    }

    var sum = new Vector3[count];
    var size = new int[count];
    var pick = new int[count];
    for (int i = 0; i < count; i++)
    {
      int root = Find(group, i);
      // The first member seen, or any later member with a smaller id, becomes the group's
      // representative.
      if (size[root] == 0 || s_candidates[i].Id.CompareTo(s_candidates[pick[root]].Id) < 0)
        pick[root] = i; // The smallest id in the group, so every client gets the same one.
      sum[root] += s_candidates[i].Position;
      size[root]++;
    }

    // Only roots have a nonzero size, so each group adds exactly one pin.
    for (int root = 0; root < count; root++)
    {
      if (size[root] == 0)
        continue;

      Thing pin = s_candidates[pick[root]];
      if (size[root] > 1)
      {
        pin.Position = sum[root] / size[root];
        if (!sameNameOnly)
          pin.Name = ""; // Merged portals get a pin without a name.
      }
      s_staticPins.Add(pin);
    }
  }

  /// <summary>
  /// Path halving points each visited node at its grandparent, keeping later lookups short.
  /// </summary>
  private static int Find(int[] group, int i)
  {
    while (group[i] != i)
    {
      group[i] = group[group[i]];
      i = group[i];
    }
    return i;
  }

  private static void Union(int[] group, int a, int b)
  {
    a = Find(group, a);
    b = Find(group, b);
    // Hangs b's root under a's root.
    if (a != b)
      group[b] = a;
  }

  private static void Show(Minimap map, ZDOID id, string name, Vector3 position, int prefab, NamedKind kind, float dt)
  {
    s_shown.Add(id);

    // An existing pin is reused only if the name is unchanged and the map still holds it in its
    // pin list.
    if (s_pins.TryGetValue(id, out Entry entry) && entry.Name == name && map.m_pins.Contains(entry.Pin))
    {
      // The same label: only the position can still need changing.
      Vector3 next = Vector3.MoveTowards(entry.Pin.m_pos, position, PinSpeed * dt);
      if (next != entry.Pin.m_pos)
      {
        entry.Pin.m_pos = next;
        // Marks the map for redraw only when the pin actually moved.
        map.m_pinUpdateRequired = true;
      }
      return;
    }

    if (entry != null)
      map.RemovePin(entry.Pin); // Name changed, start with a pin at the right position.

    Minimap.PinData pin = map.AddPin(position, Minimap.PinType.None, name, false, false);
    pin.m_icon = GetIcon(map, prefab, kind);
    // A new pin starts at the target position, with no slide.
    s_pins[id] = new Entry { Pin = pin, Name = name };
  }

  private static Sprite GetIcon(Minimap map, int prefab, NamedKind kind)
  {
    // The cache is keyed by prefab hash alone, so the first lookup for a prefab fixes its icon
    // whatever kind later asks.
    if (s_icons.TryGetValue(prefab, out Sprite cached))
      return cached;

    Sprite icon = PieceIcon(prefab);
    if (!icon)
      icon = PieceIcon(FallbackIconPrefabs[(int)kind].GetStableHashCode());
    if (!icon)
      icon = map.GetSprite(Minimap.PinType.Icon3);

    s_icons[prefab] = icon;
    return icon;
  }

  private static Sprite PieceIcon(int prefab)
  {
    GameObject go = ZNetScene.instance ? ZNetScene.instance.GetPrefab(prefab) : null;
    Piece piece = go ? go.GetComponent<Piece>() : null;
    return piece ? piece.m_icon : null;
  }
}
