/*
 * Hooks the game's radial input so the tool menu can take it over. When ToolMenu.TryOpen reports
 * that the menu opened, the game's own radial handling is skipped. While the menu is opening, the
 * radial is reported as not blocking place mode, and a radial showing the menu's config has its
 * drop hints hidden.
 */
using System;
using HarmonyLib;
using ValheimMods.Shared;

namespace EverythingsANail
{
    /// <summary>The tool menu, opened in place of the game's own radial handling when it takes the input.</summary>
    [HarmonyPatch(typeof(Player), "HandleRadialInput")]
    internal static class HandleRadialInputPatch
    {
        /// <summary>
        /// All three patches here share one PatchGuard label, so any failure reads as the tool
        /// menu.
        /// </summary>
        private static Exception? Finalizer(Exception? __exception) => PatchGuard.Contain(__exception, "the tool menu");

        /// <summary>Skips the game's handling when the tool menu opened.</summary>
        private static bool Prefix(Player __instance) => !ToolMenu.TryOpen(__instance);
    }

    [HarmonyPatch(typeof(Valheim.UI.RadialBase), nameof(Valheim.UI.RadialBase.InRadialBlockingPlaceMode),
        MethodType.Getter)]
    internal static class RadialBlockingPatch
    {
        private static Exception? Finalizer(Exception? __exception) => PatchGuard.Contain(__exception, "the tool menu");

        /// <summary>While the tool menu is opening, the radial doesn't count as blocking place mode.</summary>
        private static bool Prefix(ref bool __result)
        {
            // When the menu isn't opening, the original getter runs as usual.
            if (!ToolMenu.Opening) return true;
            // Returning false from a Harmony prefix skips the getter, so this false is the value
            // callers see.
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(KeyHintsRadial), nameof(KeyHintsRadial.UpdateRadialHints))]
    internal static class RadialHintsPatch
    {
        private static Exception? Finalizer(Exception? __exception) => PatchGuard.Contain(__exception, "the tool menu");

        /// <summary>Dropping isn't something the tool menu does, so its hints are switched off.</summary>
        private static void Postfix(KeyHintsRadial __instance, Valheim.UI.RadialBase radial)
        {
            // Radials with any other config keep their hints.
            if (!ToolMenu.IsOurs(radial.CurrentConfig)) return;
            __instance.m_gamepadDrop.gameObject.SetActive(false);
            __instance.m_gamepadDropMulti.gameObject.SetActive(false);
            __instance.m_kbDrop.SetActive(false);
            __instance.m_kbDropMulti.SetActive(false);
        }
    }
}
