/*
 * Harmony patches on the rudder and on doors pass their work to the shared helpers in Patches. The
 * Interact prefixes let a gamepad alt-use open the naming dialog, and they skip the game's own
 * interaction when that path applies. The rudder takes the NamedObject from its ship and the door
 * takes it from itself. The hover text postfixes put the stored name in bold at the top. They also
 * add a key prompt when the player is in range and may rename, or when the object already has a
 * name.
 */
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Utils;
using UnityEngine;

namespace NameMoreThings
{
    [HarmonyPatch(typeof(ShipControlls), nameof(ShipControlls.Interact))]
    internal static class RudderInteractPatch
    {
        private static bool Prefix(ShipControlls __instance, Humanoid character, bool repeat, bool alt, ref bool __result)
        {
            // Unity's bool conversion treats a destroyed or missing ship as false, so the target
            // becomes null and the original Interact runs.
            NamedObject target = __instance.m_ship
                ? __instance.m_ship.GetComponent<NamedObject>()
                : null;
            return Patches.TryGamepadName(target, character, repeat, alt, ref __result);
        }
    }

    [HarmonyPatch(typeof(Door), nameof(Door.Interact))]
    internal static class DoorInteractPatch
    {
        private static bool Prefix(Door __instance, Humanoid character, bool hold, bool alt, ref bool __result)
        {
            return Patches.TryGamepadName(
                __instance.GetComponent<NamedObject>(), character, hold, alt, ref __result);
        }
    }

    [HarmonyPatch(typeof(ShipControlls), nameof(ShipControlls.GetHoverText))]
    internal static class RudderHoverTextPatch
    {
        private static void Postfix(ShipControlls __instance, ref string __result)
        {
            NamedObject target = __instance.m_ship
                ? __instance.m_ship.GetComponent<NamedObject>()
                : null;
            // With no local player the prompt is left out, but the name is still shown.
            bool inRange = Player.m_localPlayer != null
                && __instance.InUseDistance(Player.m_localPlayer);
            Patches.AddHoverText(target, inRange, ref __result);
        }
    }

    [HarmonyPatch(typeof(Door), nameof(Door.GetHoverText))]
    internal static class DoorHoverTextPatch
    {
        private static void Postfix(Door __instance, ref string __result)
        {
            // An empty result means the door shows nothing, so neither a name nor a prompt is
            // added.
            if (string.IsNullOrEmpty(__result))
            {
                return;
            }
            // Doors always pass inRange as true, so their prompt depends only on rename rights and
            // a bound key.
            Patches.AddHoverText(__instance.GetComponent<NamedObject>(), true, ref __result);
        }
    }

    internal static class Patches
    {
        public static void AddNamedObject(ZNetView nview)
        {
            // The ZDO check skips views with no network data, and the component check keeps a
            // single NamedObject per object.
            if (nview && nview.GetZDO() != null && !nview.GetComponent<NamedObject>())
            {
                nview.gameObject.AddComponent<NamedObject>();
            }
        }

        public static bool TryGamepadName(NamedObject target, Humanoid character, bool hold, bool alt, ref bool result)
        {
            // Returning true runs the original interaction. That happens unless alt is used on a
            // gamepad, on a valid target whose dialog may open.
            if (!alt || !ZInput.IsGamepadActive() || target == null || !target.IsValid || !NameDialog.CanOpen(target))
            {
                return true;
            }
            // A held press is consumed without opening the dialog again, and returning false skips
            // the original Interact.
            result = !hold && NameDialog.Open(target, character);
            return false;
        }

        public static void AddHoverText(NamedObject target, bool inRange, ref string text)
        {
            if (target == null || !target.IsValid)
            {
                return;
            }
            string name = target.DisplayName;
            if (name.Length > 0)
            {
                text = "<b>" + name + "</b>\n" + text;
            }
            if (!inRange)
            {
                return;
            }
            // A player who can't rename is offered only display options, and only for objects that
            // already have a name.
            bool canRename = NameDialog.CanRename(target, false);
            if (!canRename && !target.HasName)
            {
                return;
            }
            string key;
            if (ZInput.IsGamepadActive())
            {
                key = ZInput.IsNonClassicFunctionality() ? "$KEY_AltKeys + $KEY_Use" : "$KEY_AltPlace + $KEY_Use";
            }
            else
            {
                key = ZInput.instance.GetBoundKeyString(Plugin.NameButton.Name, true);
            }
            // An unbound key gives an empty string, so no prompt is added.
            if (key.Length == 0)
            {
                return;
            }
            string action = canRename ? (target.Kind == NamedKind.Boat ? "$namemorethings_name_boat" : "$namemorethings_name_door") : "$namemorethings_display";
            // The whole string is localized so that the $ tokens in both the key text and the
            // action label are translated.
            text += Localization.instance.Localize(
                "\n[<color=yellow><b>" + key + "</b></color>] " + action);
        }
    }
}
