/*
 * Keeps, per object uid, two bit flags (show name, show on map) in an in-memory cache mirrored
 * into the local player's custom data under the prefix plus the uid in hex, stored as a decimal
 * string. Every read or write first calls Load, which rebuilds the cache only when the local
 * player object changes. A zero uid or a missing local player makes reads return the config
 * default and writes do nothing.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace NameMoreThings;

/// <summary>
/// Which named objects this player wants to see, stored in the player's save rather than
/// config so each player decides for themselves. Until the player sets them in the naming
/// menu, the defaults from the config apply.
/// </summary>
internal static class DisplayPrefs
{
  private const string KeyPrefix = "NameMoreThings.";
  private const int ShowNameFlag = 1;
  private const int ShowOnMapFlag = 2;

  private static readonly Dictionary<long, int> s_flags = new Dictionary<long, int>();
  private static Player s_loadedFor;

  public static bool ShowName(long uid)
  {
    return Get(uid, ShowNameFlag, ModConfig.LabelShowByDefault.Value);
  }

  public static bool ShowOnMap(long uid, NamedKind kind)
  {
    return Get(uid, ShowOnMapFlag, ModConfig.ShowOnMapByDefault(kind));
  }

  public static void Set(long uid, bool showName, bool showOnMap)
  {
    Player player = Player.m_localPlayer;
    if (uid == 0L || player == null)
      return;

    Load(player);

    // For example, showName true with showOnMap false gives 1; both true give 3.
    int flags = (showName ? ShowNameFlag : 0) | (showOnMap ? ShowOnMapFlag : 0);
    s_flags[uid] = flags;
    player.m_customData[KeyPrefix + uid.ToString("x")] = flags.ToString(CultureInfo.InvariantCulture);
  }

  private static bool Get(long uid, int flag, bool fallback)
  {
    Player player = Player.m_localPlayer;
    if (uid == 0L || player == null)
      return fallback;

    Load(player);
    // A uid with no stored entry uses the fallback; a stored entry decides both flags, even if one
    // of them is 0.
    return !s_flags.TryGetValue(uid, out int flags) ? fallback : (flags & flag) != 0;
  }

  private static void Load(Player player)
  {
    // Reference check: switching to another Player object clears and reloads the cache.
    if (player == s_loadedFor)
      return;

    s_loadedFor = player;
    s_flags.Clear();
    foreach (KeyValuePair<string, string> data in player.m_customData)
    {
      if (!data.Key.StartsWith(KeyPrefix))
        continue;
      // The hex suffix matches uid.ToString("x") in Set; a negative uid is written as 16 hex
      // digits, which HexNumber parses back to the same long. Keys or values that don't parse are
      // skipped.
      if (!long.TryParse(data.Key.Substring(KeyPrefix.Length), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long uid))
        continue;
      if (!int.TryParse(data.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int flags))
        continue;
      s_flags[uid] = flags;
    }
  }
}
