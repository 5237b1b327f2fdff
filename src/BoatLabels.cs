/*
 * Draws a name label above each named boat after the enemy HUD's LateUpdate runs. Each frame,
 * every boat's label is hidden in any of these cases: labels are off, there is no camera, the
 * player hid the name, the name is empty, the boat is past the configured distance, or the boat is
 * behind the camera. Otherwise the label is placed at the boat's projected screen point and faded
 * near the range limit. Labels are built on first need from a copy of the HUD's name text and kept
 * per boat until Remove destroys them.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace NameMoreThings;

[HarmonyPatch(typeof(EnemyHud), nameof(EnemyHud.LateUpdate))]
internal static class BoatLabels
{
  /// <summary>
  /// Entries stay while a label is hidden, so a boat coming back into range reuses its label; in
  /// this class only Remove deletes entries.
  /// </summary>
  private static readonly Dictionary<NamedObject, TMP_Text> s_labels = new Dictionary<NamedObject, TMP_Text>();

  private static void Postfix(EnemyHud __instance)
  {
    Camera cam = Utils.GetMainCamera();
    bool enabled = ModConfig.LabelsEnabled.Value && cam != null;
    float max = ModConfig.LabelMaxDistance.Value;
    float full = max * 0.75f; // Fading out the last quarter of the range.

    foreach (NamedObject boat in NamedObject.Boats)
    {
      // Label is null when this boat has none yet, which Hide tolerates.
      s_labels.TryGetValue(boat, out TMP_Text label);

      if (!enabled || !boat.HasName || !DisplayPrefs.ShowName(boat.Uid) || boat.DisplayName.Length == 0)
      {
        Hide(label);
        continue;
      }

      Vector3 world = boat.transform.position + Vector3.up * (boat.LabelHeight + ModConfig.LabelHeightOffset.Value);
      float distance = Vector3.Distance(cam.transform.position, world);
      var screen = Utils.WorldToScreenPointScaled(cam, world);

      // A non-positive z means the point is at or behind the camera, where the projected x and y
      // are meaningless.
      if (distance > max || screen.z <= 0f)
      {
        Hide(label);
        continue;
      }

      // Unity's bool check also treats a destroyed label as missing, so it is rebuilt.
      if (!label)
      {
        label = CreateLabel(__instance);
        s_labels[boat] = label;
      }

      // Setting text only on change avoids forcing TextMeshPro to regenerate the mesh every frame.
      if (label.text != boat.DisplayName)
        label.text = boat.DisplayName;
      label.fontSize = ModConfig.LabelFontSize.Value;
      // Full opacity up to `full`, then a linear fade to 0 at max: with max 100, full is 75, and
      // at 90 m alpha = (100 - 90) / 25 = 0.4.
      label.alpha = distance <= full ? 1f : Mathf.Clamp01((max - distance) / (max - full));
      label.transform.position = screen;
      if (!label.gameObject.activeSelf)
        label.gameObject.SetActive(true);
    }
  }

  public static void Remove(NamedObject boat)
  {
    if (s_labels.TryGetValue(boat, out TMP_Text label))
    {
      // The label object may already be destroyed; the entry is dropped either way.
      if (label)
        Object.Destroy(label.gameObject);
      s_labels.Remove(boat);
    }
  }

  private static void Hide(TMP_Text label)
  {
    if (label && label.gameObject.activeSelf)
      label.gameObject.SetActive(false);
  }

  private static TMP_Text CreateLabel(EnemyHud hud)
  {
    Transform parent = hud.m_hudRoot.transform;

    // Copying the base HUD's name object. Falling back to building one if the base HUD
    // has no name object.
    Transform original = hud.m_baseHud ? hud.m_baseHud.transform.Find("Name") : null;
    // Cloning under the HUD root keeps the font and style of the game's own name text.
    TMP_Text label = original ? Object.Instantiate(original.gameObject, parent).GetComponent<TMP_Text>() : null;
    if (!label)
    {
      var go = new GameObject("Name", typeof(RectTransform));
      go.transform.SetParent(parent, false);
      label = go.AddComponent<TextMeshProUGUI>();
    }

    label.name = "BoatName";
    var rect = label.rectTransform;
    // Centre anchors with a bottom-centre pivot put the text's bottom edge on the screen point, so
    // the name grows upward; the wide box with no wrap and overflow keeps long names on one line.
    rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
    rect.pivot = new Vector2(0.5f, 0f);
    rect.sizeDelta = new Vector2(800f, 100f);
    label.alignment = TextAlignmentOptions.Bottom;
    label.textWrappingMode = TextWrappingModes.NoWrap;
    label.overflowMode = TextOverflowModes.Overflow;
    label.enableAutoSizing = false;
    label.richText = false;
    label.raycastTarget = false;
    // Starts inactive; Postfix activates it only after setting its text, size, alpha and position.
    label.gameObject.SetActive(false);
    return label;
  }
}
