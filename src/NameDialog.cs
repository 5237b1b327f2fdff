/*
 * Opens the vanilla text-input dialog for a hovered boat or door when the name key is pressed,
 * after checking naming rights, area access and the platform's user-generated-content privilege.
 * The Harmony patch on TextInput.RequestText builds a strip of two toggles under the input panel
 * the first time a NameReceiver request reaches a TextInput, then shows and lays it out for each
 * naming request and hides it for other requests on that same TextInput. Open seeds
 * ShowNameChecked and ShowOnMapChecked from DisplayPrefs, and the toggle listeners keep them
 * current. The prefix also restores the field's first-seen select-all and interactable settings
 * before every request, making the field read-only for naming requests while NameLocked is set.
 * Update must run each frame to catch the name key and the gamepad shortcuts.
 */
using System;
using System.Collections.Generic;
using GUIFramework;
using HarmonyLib;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NameMoreThings;

/// <summary>
/// Naming dialog built on the vanilla text input, with a strip of two
/// checkboxes under the panel:
/// "Show name above boat" (boats only, while <see cref="ModConfig.LabelsEnabled"/>)
/// and "Show on map" (while <see cref="ModConfig.MapEnabled"/>).
/// On a gamepad, Y toggles the first checkbox and LT the second.
/// </summary>
internal static class NameDialog
{
    /// <summary>
    /// StripHeight is the strip's height and StripGap the space between the panel's bottom edge and
    /// the strip's top edge.
    /// </summary>
    private const float StripHeight = 52f;
    private const float StripGap = 6f;
    private const float BoxSize = 26f;
    private const float LabelGap = 10f;
    /// <summary>
    /// Used both as the gap between the two toggles and as the total side margin Layout subtracts
    /// from the strip width.
    /// </summary>
    private const float ToggleSpacing = 40f;
    private const float FontSize = 20f;

    /// <summary>
    /// Layout writes these into the toggles without firing listeners, so a reopened dialog shows
    /// the values Open loaded.
    /// </summary>
    internal static bool ShowNameChecked;
    internal static bool ShowOnMapChecked;

    /// <summary>True when the target may be viewed but not renamed; the input
    /// field is not interactable while the dialog is open.</summary>
    internal static bool NameLocked;

    /// <summary>
    /// Compared against each requesting TextInput; a naming request from a different instance
    /// triggers a full Build, and RefocusInput uses this instance's field.
    /// </summary>
    private static TextInput s_builtFor;
    private static RectTransform s_strip;
    private static Toggle s_showNameToggle;
    private static Toggle s_showOnMapToggle;
    /// <summary>
    /// Set by the postfix to whether the latest request was a naming request; while false the
    /// gamepad shortcuts do nothing.
    /// </summary>
    private static bool s_open;

    // Input-field state as first seen, restored before each request (see RequestTextPatch).
    private static TextInput s_fieldStateFor;
    /// <summary>
    /// Captured once per TextInput, so lock changes never compound: after a locked dialog sets
    /// interactable to false, the next request still restores the original value.
    /// </summary>
    private static bool s_selectAllOnFocus;
    private static bool s_fieldInteractable;

    /// <summary>
    /// Kind of the last opened target; Layout offers the name checkbox only when this is a boat.
    /// </summary>
    private static NamedKind s_kind;

    // Gamepad button hints, one per checkbox, cloned from the "Cancel" prompt.
    private static readonly List<GameObject> s_hints = new();

    // ------------------------------------------------------------------
    // Eligibility
    // ------------------------------------------------------------------

    public static bool CanRename(NamedObject target, bool flash)
    {
        // CheckAccess runs only when naming is allowed for the kind; flash is handed straight to
        // it, with Open passing true and CanOpen false.
        return ModConfig.NamingAllowed(target.Kind)
               && PrivateArea.CheckAccess(target.transform.position, 0f, flash);
    }

    public static bool CanOpen(NamedObject target)
    {
        // A named target can be opened even without rename rights, for viewing only.
        return target.HasName || CanRename(target, false);
    }

    // ------------------------------------------------------------------
    // Keyboard pickup
    // ------------------------------------------------------------------

    public static void Update()
    {
        // The name key is handled before the shortcuts, so a dialog opened this frame is already
        // marked open when UpdateGamepad runs.
        CheckNameKey();
        UpdateGamepad();
    }

    /// <summary>Y flips the name checkbox, LT the map one, while the dialog is
    /// open on a gamepad.</summary>
    private static void UpdateGamepad()
    {
        // The strip is inactive when neither checkbox applies, so Y and LT do nothing in that
        // case.
        if (!s_open || !TextInput.IsVisible()
            || !s_strip || !s_strip.gameObject.activeInHierarchy)
        {
            return;
        }

        bool gamepad = ZInput.IsGamepadActive();
        // Hints follow the active input device; SetActive is called only when the state differs.
        foreach (GameObject hint in s_hints)
        {
            if (hint && hint.activeSelf != gamepad)
            {
                hint.SetActive(gamepad);
            }
        }

        if (!gamepad)
        {
            return;
        }

        // Each press flips one toggle; flipping fires onValueChanged, which updates the matching
        // static flag and refocuses the input field.
        if (ZInput.GetButtonDown("JoyButtonY"))
        {
            Flip(s_showNameToggle);
        }

        if (ZInput.GetButtonDown("JoyLTrigger"))
        {
            Flip(s_showOnMapToggle);
        }
    }

    private static void Flip(Toggle toggle)
    {
        // A hidden toggle, such as the name checkbox on a door, is left unchanged.
        if (toggle && toggle.gameObject.activeInHierarchy)
        {
            toggle.isOn = !toggle.isOn;
        }
    }

    private static void CheckNameKey()
    {
        Player player = Player.m_localPlayer;
        // The key is ignored without a local player, while the player takes no input, or in
        // placement mode.
        if (player == null || !ZInput.GetButtonDown(Plugin.NameButton.Name)
                           || !player.TakeInput() || player.InPlaceMode())
        {
            return;
        }

        GameObject hover = player.GetHoverObject();
        // Searching parents lets a hovered child collider resolve to the NamedObject on the root.
        NamedObject target = hover ? hover.GetComponentInParent<NamedObject>() : null;
        if (target && target.IsValid)
        {
            Open(target, player);
        }
    }

    /// <summary>Open the dialog for <paramref name="target"/>. Returns false
    /// (nothing shown) when the target may not be opened, when the
    /// user-generated-content privilege isn't granted (the platform is asked
    /// to resolve it), or when there is no text input.</summary>
    public static bool Open(NamedObject target, Humanoid user)
    {
        bool canRename = CanRename(target, flash: true);
        // Without rename rights a named target still opens read-only; an unnamed one has nothing
        // to show. The no-access message appears only when naming is enabled for the kind, so
        // disabled kinds fail silently.
        if (!canRename && !target.HasName)
        {
            if (ModConfig.NamingAllowed(target.Kind))
            {
                user.Message(MessageHud.MessageType.Center, "$piece_noaccess");
            }
            return false;
        }

        Splatform.IDistributionPlatform platform = Splatform.PlatformManager.DistributionPlatform;
        // Without the privilege the platform's resolver is opened when one exists and the dialog
        // stays closed.
        if (!platform.PrivilegeProvider.CheckPrivilege(Splatform.Privilege.UserGeneratedContent).IsGranted())
        {
            platform.UIProvider.ResolvePrivilege?.Open(
                Splatform.Privilege.UserGeneratedContent,
                Splatform.PrivilegeResult.Platform_Failed_NotInitialized);
            return false;
        }

        TextInput textInput = TextInput.instance;
        if (!textInput)
        {
            return false;
        }

        // These must be set before RequestText, because the patch's prefix reads NameLocked and
        // its postfix calls Layout, which reads s_kind and the two flags.
        NameLocked = !canRename;
        s_kind = target.Kind;
        ShowNameChecked = DisplayPrefs.ShowName(target.Uid);
        ShowOnMapChecked = DisplayPrefs.ShowOnMap(target.Uid, target.Kind);

        string topic = target.Kind == NamedKind.Boat ? "$namemorethings_topic_boat" : "$namemorethings_topic_door";
        // The length cap passed here is the same config value Sanitize enforces when the name is
        // stored.
        textInput.RequestText(new NameReceiver(target), topic, ModConfig.MaxNameLength.Value);
        return true;
    }

    // ------------------------------------------------------------------
    // Layout
    // ------------------------------------------------------------------

    /// <summary>Show exactly the checkboxes that can do something, then
    /// arrange the visible ones centred and side by side on one line.</summary>
    private static void Layout()
    {
        // The name checkbox only applies to boats and only while labels are enabled.
        bool nameShown = s_kind == NamedKind.Boat
                         && ModConfig.LabelsEnabled.Value;
        bool mapShown = ModConfig.MapEnabled.Value;

        s_strip.gameObject.SetActive(nameShown || mapShown);
        s_showNameToggle.gameObject.SetActive(nameShown);
        s_showOnMapToggle.gameObject.SetActive(mapShown);
        // SetIsOnWithoutNotify keeps the listeners, and so RefocusInput, from running during
        // layout.
        s_showNameToggle.SetIsOnWithoutNotify(ShowNameChecked);
        s_showOnMapToggle.SetIsOnWithoutNotify(ShowOnMapChecked);

        float nameWidth = nameShown ? PreferredWidth(s_showNameToggle) : 0f;
        float mapWidth = mapShown ? PreferredWidth(s_showOnMapToggle) : 0f;
        // Spacing is counted only when both toggles show.
        float natural = nameWidth + mapWidth + (nameShown && mapShown ? ToggleSpacing : 0f);
        float available = s_strip.rect.width - ToggleSpacing;
        // Shrinks both toggles when they don't fit: with a 500-wide strip and widths 250 and 230,
        // natural is 250+230+40 = 520, available is 460, scale is about 0.885, and the row starts
        // at -230.
        float scale = natural > available ? available / natural : 1f;

        // Positions are relative to the strip's centre, so starting at minus half the scaled width
        // centres the row.
        float left = -natural * scale / 2f;
        if (nameShown)
        {
            left = Place(s_showNameToggle, left, nameWidth * scale) + ToggleSpacing * scale;
        }

        if (mapShown)
        {
            Place(s_showOnMapToggle, left, mapWidth * scale);
        }
    }

    private static float PreferredWidth(Toggle toggle)
    {
        // CreateToggle names the label child "Label", which is what this lookup relies on.
        Transform labelTransform = toggle.transform.Find("Label");
        TMP_Text label = labelTransform ? labelTransform.GetComponent<TMP_Text>() : null;
        float textWidth = label ? label.GetPreferredValues(label.text).x : 0f;
        // The box and the gap before the label come first. When TMP reports no width, 150 is used
        // so the toggle keeps a usable size.
        return BoxSize + LabelGap + (textWidth > 1f ? textWidth : 150f);
    }

    /// <summary>Anchor the toggle's left edge at <paramref name="left"/>,
    /// vertically centred, and return where the next one starts.</summary>
    private static float Place(Toggle toggle, float left, float width)
    {
        RectTransform rt = (RectTransform)toggle.transform;
        Vector2 center = new Vector2(0.5f, 0.5f);
        rt.anchorMax = center;
        rt.anchorMin = center;
        rt.pivot = new Vector2(0f, 0.5f);
        // Height is the box size plus 6, giving 32.
        rt.sizeDelta = new Vector2(width, BoxSize + 6f);
        rt.anchoredPosition = new Vector2(left, 0f);
        return left + width;
    }

    /// <summary>
    /// Any previous strip is destroyed first, so only one strip exists; the new one is anchored at
    /// the panel's bottom centre with its pivot on its top edge, hanging StripGap below the panel
    /// at full panel width.
    /// </summary>
    private static void Build(TextInput input)
    {
        if (s_strip)
        {
            UnityEngine.Object.Destroy(s_strip.gameObject);
        }

        s_builtFor = input;
        RectTransform panel = (RectTransform)input.m_panel.transform;

        GameObject stripObject = new GameObject("NameMoreThingsOptions", typeof(RectTransform));
        s_strip = (RectTransform)stripObject.transform;
        s_strip.SetParent(panel, false);
        s_strip.anchorMin = s_strip.anchorMax = new Vector2(0.5f, 0f);
        s_strip.pivot = new Vector2(0.5f, 1f);
        s_strip.sizeDelta = new Vector2(panel.rect.width, StripHeight);
        s_strip.anchoredPosition = new Vector2(0f, -StripGap);

        // Match the panel's own background when available.
        Image stripImage = stripObject.AddComponent<Image>();
        Image panelImage = panel.GetComponent<Image>();
        if (panelImage)
        {
            stripImage.sprite = panelImage.sprite;
            stripImage.type = panelImage.type;
            stripImage.color = panelImage.color;
            stripImage.material = panelImage.material;
            stripImage.fillCenter = panelImage.fillCenter;
            stripImage.pixelsPerUnitMultiplier = panelImage.pixelsPerUnitMultiplier;
        }
        else
        {
            // Without a panel image to copy, the library's wood panel style is applied instead.
            GUIManager.Instance.ApplyWoodpanelStyle(stripObject.transform);
        }

        // Label text and gamepad hints are cloned from the "Cancel" button,
        // falling back to the topic text for the labels.
        Transform cancelText = input.m_panel.transform.Find("Cancel/Text");
        TMP_Text buttonTextTemplate = cancelText ? cancelText.GetComponent<TMP_Text>() : null;
        if (!buttonTextTemplate)
        {
            buttonTextTemplate = input.m_topic;
        }

        // Old hint objects went with the destroyed strip, so the list is rebuilt by the
        // CreateToggle calls below.
        s_hints.Clear();
        Transform cancelHint = input.m_panel.transform.Find("Cancel/gamepad_hint");
        GameObject hintTemplate = cancelHint ? cancelHint.gameObject : null;

        s_showNameToggle = CreateToggle(s_strip, "$namemorethings_show_name", "$KEY_ButtonY", buttonTextTemplate, hintTemplate,
            on => ShowNameChecked = on);
        s_showOnMapToggle = CreateToggle(s_strip, "$namemorethings_show_on_map", "$KEY_LTrigger", buttonTextTemplate, hintTemplate,
            on => ShowOnMapChecked = on);

        // Starts hidden; the postfix activates it and Layout decides what stays visible.
        stripObject.SetActive(false);
    }

    /// <summary>
    /// Builds a toggle root holding a Background box on its left, a Checkmark filling the box, a
    /// text label after it, and an optional gamepad hint on the box's top-left corner.
    /// </summary>
    private static Toggle CreateToggle(Transform parent, string labelToken, string joyHint,
        TMP_Text textTemplate, GameObject hintTemplate, Action<bool> onChanged)
    {
        GameObject toggleObj = new GameObject("Toggle", typeof(RectTransform));
        toggleObj.transform.SetParent(parent, false);

        GameObject box = new GameObject("Background", typeof(RectTransform), typeof(Image));
        RectTransform boxRect = (RectTransform)box.transform;
        boxRect.SetParent(toggleObj.transform, false);
        boxRect.anchorMin = boxRect.anchorMax = new Vector2(0f, 0.5f);
        boxRect.pivot = new Vector2(0f, 0.5f);
        boxRect.sizeDelta = new Vector2(BoxSize, BoxSize);
        boxRect.anchoredPosition = Vector2.zero;

        GameObject tick = new GameObject("Checkmark", typeof(RectTransform), typeof(Image));
        RectTransform tickRect = (RectTransform)tick.transform;
        tickRect.SetParent(boxRect, false);
        tickRect.anchorMin = Vector2.zero;
        tickRect.anchorMax = Vector2.one;
        tickRect.offsetMax = tickRect.offsetMin = Vector2.zero;

        Toggle toggle = toggleObj.AddComponent<Toggle>();
        toggle.targetGraphic = box.GetComponent<Image>();
        toggle.graphic = tick.GetComponent<Image>();
        // Navigation is off, so the toggles take no part in UI navigation; the gamepad reaches
        // them through Y and LT.
        toggle.navigation = new Navigation { mode = Navigation.Mode.None };
        GUIManager.Instance.ApplyToogleStyle(toggle);

        TMP_Text label;
        if (textTemplate)
        {
            // Cloning the template keeps its font and styling; the clone is renamed so
            // PreferredWidth can find it.
            label = UnityEngine.Object.Instantiate(textTemplate.gameObject, toggleObj.transform, false).GetComponent<TMP_Text>();
        }
        else
        {
            label = new GameObject("Label", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            label.transform.SetParent(toggleObj.transform, false);
        }
        label.name = "Label";
        RectTransform labelRect = label.rectTransform;
        labelRect.anchorMin = Vector2.zero;
        labelRect.anchorMax = Vector2.one;
        labelRect.pivot = new Vector2(0f, 0.5f);
        // The label begins after the box and the gap, the same sum PreferredWidth adds to the text
        // width.
        labelRect.offsetMin = new Vector2(BoxSize + LabelGap, 0f);
        labelRect.offsetMax = Vector2.zero;
        label.enableAutoSizing = false;
        label.fontSize = FontSize;
        label.alignment = TextAlignmentOptions.Left;
        label.textWrappingMode = TextWrappingModes.NoWrap;
        // Ellipsis truncates the text when Layout scales a toggle narrower than its text.
        label.overflowMode = TextOverflowModes.Ellipsis;
        // Lets clicks on the text land on the toggle's hierarchy as well as on the box.
        label.raycastTarget = true;
        label.text = Localization.instance.Localize(labelToken);

        if (hintTemplate)
        {
            // Each hint starts hidden and is shown by UpdateGamepad only while a gamepad is
            // active.
            GameObject hint = UnityEngine.Object.Instantiate(hintTemplate, boxRect, false);
            RectTransform hintRect = (RectTransform)hint.transform;
            hintRect.anchorMin = hintRect.anchorMax = new Vector2(0f, 1f);
            hintRect.anchoredPosition = Vector2.zero;
            TMP_Text hintText = hint.GetComponentInChildren<TMP_Text>(true);
            if (hintText)
            {
                hintText.text = Localization.instance.Localize(joyHint);
            }
            hint.SetActive(false);
            s_hints.Add(hint);
        }

        // Clicking a toggle can take focus from the text field, so each change also hands focus
        // back to it.
        toggle.onValueChanged.AddListener(on =>
        {
            onChanged(on);
            RefocusInput();
        });

        return toggle;
    }

    /// <summary>
    /// Select-all is turned off before reactivating so refocusing leaves the typed text unselected;
    /// the prefix restores the original setting on the next request.
    /// </summary>
    private static void RefocusInput()
    {
        GuiInputField field = s_builtFor ? s_builtFor.m_inputField : null;
        if (!field || field.isFocused)
        {
            return;
        }

        field.onFocusSelectAll = false;
        field.ActivateInputField();
    }

    [HarmonyPatch(typeof(TextInput), nameof(TextInput.RequestText))]
    private static class RequestTextPatch
    {
        private static void Prefix(TextInput __instance, TextReceiver sign)
        {
            GuiInputField field = __instance.m_inputField;
            // State is recorded only on the first request seen from a TextInput, before any change
            // by this code.
            if (s_fieldStateFor != __instance)
            {
                s_fieldStateFor = __instance;
                s_selectAllOnFocus = field.onFocusSelectAll;
                s_fieldInteractable = field.interactable;
            }

            field.onFocusSelectAll = s_selectAllOnFocus;
            // Only naming requests are locked; other requests get the field's original
            // interactable value back.
            field.interactable = s_fieldInteractable && (sign is not NameReceiver || !NameLocked);
        }

        private static void Postfix(TextInput __instance, TextReceiver sign)
        {
            bool named = sign is NameReceiver;
            s_open = named;

            // The strip is built lazily, on the first naming request to reach a given TextInput.
            if (named && s_builtFor != __instance)
            {
                Build(__instance);
            }

            // Nothing to show or hide if the strip belongs to another TextInput.
            if (s_builtFor != __instance || !s_strip)
            {
                return;
            }

            s_strip.gameObject.SetActive(named);
            if (named)
            {
                Layout();
            }
        }
    }
}
