/*
 * Binds all of the mod's BepInEx settings in four sections: server, controls, boat labels and map.
 * Server settings go through BindSynced, which adds an admin-only attribute to their description;
 * the rest are plain per-client entries. Bind must run before any field's Value is read, because
 * every entry field is null until then. NamingAllowed and ShowOnMapByDefault map a NamedKind to
 * its matching entry.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace NameMoreThings;

internal static class ModConfig
{
  private const string ServerSection = "1 - Server";
  private const string ControlsSection = "2 - Controls";
  private const string LabelSection = "3 - Names above boats";
  private const string MapSection = "4 - Map";

  public static ConfigEntry<int> MaxNameLength;
  public static ConfigEntry<bool> AllowNamingBoats;
  public static ConfigEntry<bool> AllowNamingDoors;
  public static ConfigEntry<float> MapUpdateInterval;

  public static ConfigEntry<KeyCode> NameKey;

  public static ConfigEntry<bool> LabelsEnabled;
  public static ConfigEntry<bool> LabelShowByDefault;
  public static ConfigEntry<float> LabelMaxDistance;
  public static ConfigEntry<int> LabelFontSize;
  public static ConfigEntry<float> LabelHeightOffset;

  public static ConfigEntry<bool> MapEnabled;
  public static ConfigEntry<bool> ShowOnMinimap;
  public static ConfigEntry<bool> MapShowBoatsByDefault;
  public static ConfigEntry<bool> MapShowDoorsByDefault;
  public static ConfigEntry<bool> MapShowPortals;
  public static ConfigEntry<bool> MergeDoors;
  public static ConfigEntry<bool> MergePortals;
  public static ConfigEntry<float> MergeDistance;

  public static void Bind(ConfigFile config)
  {
    // Limited to 1–64 characters, default 24.
    MaxNameLength = BindSynced(config, ServerSection, "MaxNameLength", 24,
        "Longest name allowed, in characters.",
        new AcceptableValueRange<int>(1, 64));
    AllowNamingBoats = BindSynced(config, ServerSection, "AllowNamingBoats", true,
        "Allow players to name boats. Existing names are kept either way.");
    AllowNamingDoors = BindSynced(config, ServerSection, "AllowNamingDoors", true,
        "Allow players to name doors. Existing names are kept either way.");
    // Limited to 0.5–30 seconds, default 2.
    MapUpdateInterval = BindSynced(config, ServerSection, "MapUpdateInterval", 2f,
        "Seconds between the server sending far-away boat positions to players.",
        new AcceptableValueRange<float>(0.5f, 30f));

    // Per-client entry with no admin-only attribute; the default key is N.
    NameKey = config.Bind(ControlsSection, "NameKey", KeyCode.N,
        "Key that opens the naming menu for the boat or door you're looking at. Controllers use the alternate interact instead (the same button that renames tamed creatures).");

    LabelsEnabled = config.Bind(LabelSection, "Enabled", true,
        "Show names floating above boats. false hides them all and removes the toggle from the naming menu.");
    LabelShowByDefault = config.Bind(LabelSection, "ShowByDefault", true,
        "Show the name above boats you haven't set yourself in the naming menu.");
    // The lower bound of 5 keeps the label fade span (a quarter of this value, at least 1.25)
    // nonzero, so BoatLabels never divides by zero.
    LabelMaxDistance = config.Bind(LabelSection, "MaxDistance", 100f,
        new ConfigDescription(
          "Names are shown for boats within this many meters of the camera.",
          new AcceptableValueRange<float>(5f, 300f)));
    LabelFontSize = config.Bind(LabelSection, "FontSize", 20,
        new ConfigDescription(
          "Font size of the name above the boat.",
          new AcceptableValueRange<int>(8, 64)));
    // Negative values move the label below the boat's label height.
    LabelHeightOffset = config.Bind(LabelSection, "HeightOffset", 1f,
        new ConfigDescription(
          "Meters between the top of the boat (usually the mast) and its name.",
          new AcceptableValueRange<float>(-20f, 20f)));

    MapEnabled = config.Bind(MapSection, "Enabled", true,
        "Show named boats, doors and portals on the map. false hides them all and removes the toggle from the naming menu.");
    ShowOnMinimap = config.Bind(MapSection, "ShowOnMinimap", true,
        "Also show them on the small minimap, not just the large map.");
    MapShowBoatsByDefault = config.Bind(MapSection, "ShowBoatsByDefault", true,
        "Show named boats you haven't set yourself in the naming menu.");
    MapShowDoorsByDefault = config.Bind(MapSection, "ShowDoorsByDefault", true,
        "Show named doors you haven't set yourself in the naming menu.");
    MapShowPortals = config.Bind(MapSection, "ShowPortals", true,
        "Show portals that have a tag, with the tag as their name.");
    MergeDoors = config.Bind(MapSection, "MergeDoors", true,
        "Show doors with the same name that are close together as one pin.");
    MergePortals = config.Bind(MapSection, "MergePortals", true,
        "Show portals that are close together, like a portal room, as one pin without a name.");
    // AddMerged compares squared distances, so the upper bound of 100 becomes 10000.
    MergeDistance = config.Bind(MapSection, "MergeDistance", 50f,
        new ConfigDescription(
          "Meters apart that doors or portals can be and still merge. A row of portals each this close to the next merges into one pin.",
          new AcceptableValueRange<float>(1f, 100f)));
  }

  /// <summary>
  /// Boat and Door follow their own switches; any other kind, Portal included, can't be named.
  /// </summary>
  public static bool NamingAllowed(NamedKind kind)
  {
    switch (kind)
    {
      case NamedKind.Boat:
        return AllowNamingBoats.Value;
      case NamedKind.Door:
        return AllowNamingDoors.Value;
      default:
        return false;
    }
  }

  /// <summary>
  /// Every kind other than Boat and Door, Portal included, uses MapShowPortals as its default.
  /// </summary>
  public static bool ShowOnMapByDefault(NamedKind kind)
  {
    switch (kind)
    {
      case NamedKind.Boat:
        return MapShowBoatsByDefault.Value;
      case NamedKind.Door:
        return MapShowDoorsByDefault.Value;
      default:
        return MapShowPortals.Value;
    }
  }

  /// <summary>
  /// A null range means no value limits; IsAdminOnly is read by config manager tools.
  /// </summary>
  private static ConfigEntry<T> BindSynced<T>(ConfigFile config, string section, string key,
      T value, string description, AcceptableValueBase range = null)
  {
    return config.Bind(section, key, value,
        new ConfigDescription(description, range, new ConfigurationManagerAttributes { IsAdminOnly = true }));
  }
}
