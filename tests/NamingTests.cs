/*
 * Checks naming: the name key opens the dialog, Enter stores a cleaned name, the author and a uid
 * in the object's ZDO, and Sanitize trims and caps names. It also checks that the key is refused
 * when naming is off, near a ward, without the privilege, while placing, or while another box is
 * open.
 */
using Example;
using Splatform;
using UnityEngine;
using Xunit;

namespace NameMoreThings.Tests;

public class NamingTests : WorldTest
{
    [Fact]
    public void NameKey_OpensDialog_EnterStoresSanitizedNameAuthorAndUid()
    {
        NamedObject boat = Spawn("Karve", new Vector3(0f, 0f, 5f));
        PressNameKey(boat.GetComponentInChildren<ShipControlls>());
        Assert.True(TextInput.IsVisible());
        Assert.Equal("Boat name", TextInput.instance.m_topic.text);

        // The newline becomes a space, both ends are trimmed, and the stored name is "SeaWolf"
        // without the tags; the host player is the author.
        PressEnter(" Sea<b>Wolf</b>\n");
        ZDO zdo = boat.GetComponent<ZNetView>().GetZDO();
        Assert.Equal("SeaWolf", zdo.GetString(NameData.NameKey));
        Assert.Equal("host", zdo.GetString(NameData.AuthorKey));
        Assert.NotEqual(0L, zdo.GetLong(NameData.UidKey));
        Assert.Equal("SeaWolf", boat.DisplayName);
        // Reported to the server, before its next sweep.
        Engine.Step(ModConfig.MapUpdateInterval.Value);
        Assert.Equal("SeaWolf", NameTracker.Remotes[(int)NamedKind.Boat][boat.Id].Name);
    }

    [Fact]
    public void Sanitize_SpacesControlCharacters_CapsAfterTrimming_KeepsSurrogatePairs()
    {
        Assert.Equal("Sea Wolf", NameData.Sanitize("Sea\nWolf"));
        // Trimming comes first, so "  abcdef  " becomes "abcdef" and the cap of 4 then leaves
        // "abcd".
        ModConfig.MaxNameLength.Value = 4;
        Assert.Equal("abcd", NameData.Sanitize("  abcdef  "));
        // The emoji's two halves would straddle the cap of 4, so both go and "abc" remains.
        Assert.Equal("abc", NameData.Sanitize("abc\U0001F600"));
    }

    [Fact]
    public void Refusals_NamingOff_Ward_Privilege_Placing_NoInput()
    {
        // With door naming off, the key does nothing: no dialog and no message.
        ModConfig.AllowNamingDoors.Value = false;
        PressNameKey(Spawn("wood_door", new Vector3(0f, 0f, 5f)));
        Assert.False(TextInput.IsVisible());
        Assert.Null(MessageHud.instance.m_lastMessage);

        NamedObject unnamed = Spawn("Karve", new Vector3(100f, 0f, 0f));
        NamedObject named = Spawn("Karve", new Vector3(110f, 0f, 0f), "Sea Wolf");
        GameObject ward = new GameObject("guard_stone", typeof(PrivateArea));
        // The ward at x 105 covers both boats: the unnamed one is refused with a message, and the
        // named one opens read only.
        ward.transform.position = new Vector3(105f, 0f, 0f);
        Host.Spawned.Add(ward);
        PressNameKey(unnamed);
        Assert.False(TextInput.IsVisible());
        Assert.Equal("$piece_noaccess", MessageHud.instance.m_lastMessage);
        PressNameKey(named);
        Assert.False(TextInput.instance.m_inputField.interactable);
        PressEnter("Other");
        Assert.Equal("Sea Wolf", named.DisplayName);

        UnityEngine.Object.Destroy(ward);
        // With the ward gone but the privilege denied, the platform's privilege dialog opens
        // instead.
        PlatformManager.DistributionPlatform.PrivilegeProvider.m_denied = true;
        PressNameKey(unnamed);
        Assert.False(TextInput.IsVisible());
        Assert.Equal(Privilege.UserGeneratedContent, PlatformManager.DistributionPlatform.UIProvider.ResolvePrivilege.m_opened);

        PlatformManager.DistributionPlatform.PrivilegeProvider.m_denied = false;
        Host.Player.m_placeMode = true;
        PressNameKey(unnamed);
        Assert.False(TextInput.IsVisible());

        // Another text box takes the player's input.
        Host.Player.m_placeMode = false;
        TextInput.instance.m_panel.SetActive(true);
        TextInput.instance.m_topic.text = "";
        PressNameKey(unnamed);
        // The open box's topic is left as it was.
        Assert.Equal("", TextInput.instance.m_topic.text);
    }

    [Fact]
    public void GamepadAltUse_OpensDialog_HeldPressOpensNothing_PlainUseIsTheGames()
    {
        ZInput.m_gamepadActive = true;
        ShipControlls rudder = Spawn("Karve", new Vector3(0f, 0f, 5f)).GetComponentInChildren<ShipControlls>();
        // A plain alt use on a gamepad opens the dialog and counts as handled.
        Assert.True(rudder.Interact(Host.Player, false, true));
        Assert.True(TextInput.IsVisible());
        TextInput.instance.m_panel.SetActive(false);

        // A held alt use is refused, and the rudder gets no user.
        Assert.False(rudder.Interact(Host.Player, true, true));
        Assert.False(TextInput.IsVisible());
        Assert.Null(rudder.m_user);

        // A plain use goes to the game, so the player takes the rudder.
        Assert.True(rudder.Interact(Host.Player, false, false));
        Assert.False(TextInput.IsVisible());
        Assert.Same(Host.Player, rudder.m_user);
    }

    [Fact]
    public void DisplayName_FiltersTheAuthorsWords_ThenRemovesRichText()
    {
        PlatformManager.DistributionPlatform.LocalUser.IsSignedIn = true;
        PlatformManager.DistributionPlatform.LocalUser.PlatformUserID = new PlatformUserID("Steam_76561");
        CensorShittyWords.m_censoredWords.Add("rude");
        NamedObject boat = Spawn("Karve", Vector3.zero, "x");
        ZDO zdo = boat.GetComponent<ZNetView>().GetZDO();
        Assert.Equal("Steam_76561", zdo.GetString(NameData.AuthorKey));

        // Censoring matches "Rude" against "rude" and masks it as four stars, and the tags are
        // then removed, leaving "**** boat".
        zdo.Set(NameData.NameKey, "<i>Rude</i> boat");
        Assert.Equal("**** boat", boat.DisplayName);
    }
}
