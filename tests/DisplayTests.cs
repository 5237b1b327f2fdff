/*
 * Checks what players see of named objects: rudder and door hover text with its naming hint, the
 * naming dialog's checkboxes and the per-player choices they save, how the dialog field is handed
 * over to other text requests, and the floating labels under EnemyHud's root with their fade and
 * hiding rules. The tests spawn objects through WorldTest, move Host's player and camera, and
 * drive frames with Engine.Step.
 */
using System.Linq;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NameMoreThings.Tests;

public class DisplayTests : WorldTest
{
    /// <summary>
    /// Keeps nothing, so a request made with it is not a naming request.
    /// </summary>
    private class Sign : TextReceiver
    {
        public string GetText() => "";
        public void SetText(string text)
        {
        }
    }

    [Fact]
    public void RudderHoverText_HasNameAndHint_HintOnlyInUseRange()
    {
        ShipControlls rudder = Spawn("Karve", new Vector3(0f, 0f, 5f), "Sea Wolf").GetComponentInChildren<ShipControlls>();
        // Standing on the rudder puts the player in use range, so the N hint is added.
        Host.Player.transform.position = rudder.transform.position;
        Assert.Equal("<b>Sea Wolf</b>\n[E] Steer\n[<color=yellow><b>N</b></color>] Name boat", rudder.GetHoverText());
        // About 95 units from the boat, the hint goes but the name stays.
        Host.Player.transform.position = new Vector3(0f, 0f, 100f);
        Assert.Equal("<b>Sea Wolf</b>\n[E] Steer", rudder.GetHoverText());
    }

    [Fact]
    public void HoverHint_FollowsGamepadAndRights_EmptyPromptStaysEmpty()
    {
        Door named = Spawn("wood_door", new Vector3(0f, 0f, 5f), "Hall").GetComponent<Door>();
        // On a gamepad, a button combination replaces N, and the non-classic scheme swaps AltPlace
        // for AltKeys.
        ZInput.m_gamepadActive = true;
        Assert.EndsWith("\n[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>] Name door", named.GetHoverText());
        ZInput.m_nonClassicFunctionality = true;
        Assert.EndsWith("[<color=yellow><b>$KEY_AltKeys + $KEY_Use</b></color>] Name door", named.GetHoverText());

        ZInput.m_gamepadActive = false;
        // With door naming off, a named door keeps its name line and offers Display options
        // instead of Name door, and an unnamed door shows only the game's prompt.
        ModConfig.AllowNamingDoors.Value = false;
        Assert.Equal("<b>Hall</b>\n[E] Open\n[<color=yellow><b>N</b></color>] Display options", named.GetHoverText());
        Assert.Equal("[E] Open", Spawn("wood_door", new Vector3(5f, 0f, 5f)).GetComponent<Door>().GetHoverText());

        GameObject unloaded = new GameObject("wood_door");
        unloaded.SetActive(false);
        Host.Spawned.Add(unloaded);
        // With an inactive object's view in place, the hover text must be empty, with no name or
        // hint.
        named.m_nview = unloaded.AddComponent<ZNetView>();
        Assert.Equal("", named.GetHoverText());
    }

    [Fact]
    public void DialogCheckboxes_ShowAsNeeded_SaveChoicesPerPlayer()
    {
        NamedObject boat = Spawn("Karve", new Vector3(0f, 0f, 5f), "Sea Wolf");
        NamedObject door = Spawn("wood_door", new Vector3(5f, 0f, 5f), "Hall");
        PressNameKey(door);
        Toggle[] toggles = TextInput.instance.m_panel.GetComponentsInChildren<Toggle>(true);
        bool[] Shown() => toggles.Select(t => t.gameObject.activeInHierarchy).ToArray();
        Assert.Equal(new[] { false, true }, Shown());
        // The first toggle shows only for a boat and only while labels are on, and the second
        // shows for doors and boats alike.
        ModConfig.LabelsEnabled.Value = false;
        PressEnter();
        PressNameKey(boat);
        Assert.Equal(new[] { false, true }, Shown());
        ModConfig.LabelsEnabled.Value = true;
        PressEnter();
        PressNameKey(boat);
        Assert.Equal(new[] { true, true }, Shown());

        ZInput.m_gamepadActive = true;
        Input.Press("JoyButtonY");
        Engine.Step();
        Assert.False(toggles[0].isOn);
        PressEnter();
        // The choice is saved in the player's custom data, under the mod prefix plus the uid in
        // hex.
        Assert.Equal("2", Host.Player.m_customData["NameMoreThings." + boat.Uid.ToString("x")]);
        Assert.False(DisplayPrefs.ShowName(boat.Uid));
        Assert.True(DisplayPrefs.ShowOnMap(boat.Uid, NamedKind.Boat));
        ModConfig.MapShowDoorsByDefault.Value = false;
        NamedObject neverSet = Spawn("wood_door", new Vector3(9f, 0f, 5f), "Barn");
        Assert.False(DisplayPrefs.ShowOnMap(neverSet.Uid, NamedKind.Door));

        // A new local player has no saved entry, so ShowName is true again.
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        Host.Spawned.Add(Player.m_localPlayer.gameObject);
        Assert.True(DisplayPrefs.ShowName(boat.Uid));
    }

    [Fact]
    public void OtherTextRequests_HideTheStrip_AndGetTheFieldBackAsBefore()
    {
        NamedObject boat = Spawn("Karve", new Vector3(0f, 0f, 5f), "Sea Wolf");
        GameObject ward = new GameObject("guard_stone", typeof(PrivateArea));
        Host.Spawned.Add(ward);
        PressNameKey(boat);
        TMP_InputField field = TextInput.instance.m_inputField;
        // The nearby ward makes the field read only, and it stays focused after a deactivate and a
        // checkbox click, with select-all on focus turned off.
        field.DeactivateInputField();
        TextInput.instance.m_panel.GetComponentInChildren<Toggle>().isOn = false;
        Assert.True(field.isFocused);
        Assert.False(field.onFocusSelectAll);
        Assert.False(field.interactable);

        TextInput.instance.RequestText(new Sign(), "$sign", 10);
        Assert.False(TextInput.instance.m_panel.transform.Find("NameMoreThingsOptions").gameObject.activeSelf);
        Assert.True(field.onFocusSelectAll);
        Assert.True(field.interactable);
    }

    [Fact]
    public void NamedBoatInRange_GetsOneLabel_WithNameFontSizeAndFullAlpha()
    {
        Spawn("Karve", new Vector3(0f, 0f, 50f), "Sea Wolf");
        Engine.Step();
        TMP_Text label = Assert.Single(EnemyHud.instance.m_hudRoot.GetComponentsInChildren<TMP_Text>());
        Assert.Equal(("Sea Wolf", 20f, 1f), (label.text, label.fontSize, label.alpha));
    }

    [Fact]
    public void Label_FadesInTheLastQuarter_HidesOutOfRangeBehindOrOff_GoesWithItsBoat()
    {
        NamedObject boat = Spawn("Karve", new Vector3(0f, 0f, 87.5f), "Sea Wolf");
        // At 87.5 units the boat is halfway through the last quarter of the range (75 to 100), so
        // alpha is (100 - 87.5) / 25 = 0.5.
        Host.Camera.transform.position = new Vector3(0f, boat.LabelHeight + 1f, 0f);
        Engine.Step();
        TMP_Text label = Assert.Single(EnemyHud.instance.m_hudRoot.GetComponentsInChildren<TMP_Text>());
        Assert.Equal(0.5f, label.alpha, 3);

        // Applies a change for one frame and reads the label, then undoes it and checks that the
        // label is back.
        bool ShownAfter(System.Action change, System.Action undo)
        {
            change();
            Engine.Step();
            bool shown = label.gameObject.activeSelf;
            undo();
            Engine.Step();
            Assert.True(label.gameObject.activeSelf);
            return shown;
        }
        Assert.False(ShownAfter(() => boat.transform.position = new Vector3(0f, 0f, 101f), () => boat.transform.position = new Vector3(0f, 0f, 87.5f)));
        // With the camera at z 95, the boat is 7.5 units behind it.
        Assert.False(ShownAfter(() => Host.Camera.transform.position = new Vector3(0f, 0f, 95f), () => Host.Camera.transform.position = Vector3.zero));
        Assert.False(ShownAfter(() => ModConfig.LabelsEnabled.Value = false, () => ModConfig.LabelsEnabled.Value = true));
        Assert.False(ShownAfter(() => DisplayPrefs.Set(boat.Uid, false, true), () => DisplayPrefs.Set(boat.Uid, true, true)));

        // Destroying the boat must take its label with it, and the label then reads false.
        Object.Destroy(boat.gameObject);
        Assert.False(label);
    }
}
