/*
 * Harmony hooks that drive the disguise through the game's own events. Equipping a hammer on the
 * local player disguises it before the game reads its data, while unequipping it, or a failed
 * equip or a clone of it, restores its own data. Other hooks draw the tool's model on the
 * character, add the build menus of available tools to the inventory's piece tables, and revert
 * the hammer at crafting stations. They also remember carried hammers and add a note to the
 * tooltip. Every Finalizer hands exceptions to PatchGuard with a label naming the feature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using ValheimMods.Shared;

namespace EverythingsANail
{
    /// <summary>The hammer becomes its tool for as long as it's equipped to a player, and no longer.</summary>
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
    internal static class EquipItemPatch
    {
        /// <summary>
        /// Before the original, so the game equips the item with the tool's data. Only the local
        /// player's hammer is disguised, and only when it isn't equipped already.
        /// </summary>
        [HarmonyPriority(Priority.High)]
        private static void Prefix(Humanoid __instance, ItemDrop.ItemData item)
        {
            if (!(__instance is Player player)) return;
            // Before a local player exists, any player passes this check.
            if (Player.m_localPlayer && player != Player.m_localPlayer) return;
            // An item that is already equipped is skipped, so an equip call on it leaves its
            // current data alone.
            if (!Hammers.Is(item) || __instance.IsItemEquiped(item)) return;
            Impersonation.Disguise(player, item);
        }

        /// <summary>When the equip didn't go through, the hammer gets its own data back.</summary>
        private static void Postfix(Humanoid __instance, ItemDrop.ItemData item)
        {
            // A hammer that didn't end up equipped is not left disguised.
            if (Impersonation.IsDisguised(item) && !__instance.IsItemEquiped(item)) Impersonation.Restore(item);
        }
    }

    /// <summary>
    /// Pairs with EquipItemPatch, so leaving the hands gives the hammer its own data back.
    /// </summary>
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UnequipItem))]
    internal static class UnequipItemPatch
    {
        /// <summary>Backstop for the cases where the unequip doesn't complete there and then.</summary>
        private static void Postfix(Humanoid __instance, ItemDrop.ItemData item)
        {
            if (Impersonation.IsDisguised(item) && !__instance.IsItemEquiped(item)) Impersonation.Restore(item);
        }
    }

    /// <summary>
    /// Restore does nothing to a clone that isn't disguised, so this acts only when the clone
    /// carries a tool's data.
    /// </summary>
    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.Clone))]
    internal static class ItemClonePatch
    {
        /// <summary>A clone keeps none of the disguise - <c>InventoryGui.ShowSplitDialog</c> asks for one.</summary>
        private static void Postfix(ItemDrop.ItemData __result) => Impersonation.Restore(__result);
    }

    [HarmonyPatch(typeof(Humanoid), "SetupVisEquipment")]
    internal static class SetupVisEquipmentPatch
    {
        /// <summary>
        /// Whatever PatchGuard returns becomes the exception Harmony rethrows, and null means none
        /// is rethrown.
        /// </summary>
        private static Exception? Finalizer(Exception? __exception) => PatchGuard.Contain(__exception, "the hammer's tool visuals");

        /// <summary>
        /// A disguised hammer is drawn as its tool, by handing the tool's name hash to the
        /// equipment visuals. Only the hand a disguised hammer is actually in is changed.
        /// </summary>
        private static void Postfix(Humanoid __instance, VisEquipment visEq, bool isRagdoll)
        {
            // Ragdolls keep the visuals the original set.
            if (isRagdoll || !visEq) return;

            ItemDrop.ItemData? right = __instance.m_rightItem;
            if (Impersonation.IsDisguised(right))
            {
                string tool = Impersonation.CurrentTool(right)!.Prefab;
                // Equipment visuals are looked up by the stable hash of a prefab name, so the
                // tool's name is hashed while the hammer's quality is kept.
                visEq.SetRightItem(tool.GetStableHashCode(), right!.m_quality);
            }

            ItemDrop.ItemData? left = __instance.m_leftItem;
            if (Impersonation.IsDisguised(left))
            {
                string tool = Impersonation.CurrentTool(left)!.Prefab;
                visEq.SetLeftItem(tool.GetStableHashCode(), 0, left!.m_quality);
            }
        }
    }

    [HarmonyPatch(typeof(Inventory), nameof(Inventory.GetAllPieceTables))]
    internal static class GetAllPieceTablesPatch
    {
        private static Exception? Finalizer(Exception? __exception) => PatchGuard.Contain(__exception, "the tools' build menus");

        private static void Postfix(Inventory __instance, List<PieceTable> tables)
        {
            Player? player = Player.m_localPlayer;
            // Runs only for the local player's own inventory, and only while it holds at least one
            // hammer.
            if (!player || __instance != player!.GetInventory() || !__instance.GetAllItems().Any(Hammers.Is)) return;

            foreach (ToolInfo tool in ToolCatalog.All)
            {
                PieceTable? table = tool.Shared.m_buildPieces;
                // Each build table is added once, and only for tools available to the player, even
                // when the tool itself isn't carried.
                if (table && !tables.Contains(table!) && ToolCatalog.IsAvailable(player, tool)) tables.Add(table!);
            }
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.SetCraftingStation))]
    internal static class SetCraftingStationPatch
    {
        /// <summary>At a crafting station the local player's hammer goes back to being the hammer.</summary>
        private static void Postfix(Player __instance, CraftingStation station)
        {
            // Reverts only when a station is set, not when it is cleared with null.
            if (station && __instance == Player.m_localPlayer) ToolSwitcher.RevertToHammer(__instance);
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.OnInventoryChanged))]
    internal static class InventoryChangedPatch
    {
        /// <summary>
        /// Remembers the hammers the local player carries whenever the inventory changes, except
        /// while the player is being loaded.
        /// </summary>
        private static void Postfix(Player __instance)
        {
            // Skipped while loading, because PlayerLoadPatch records the hammers once the load has
            // finished.
            if (__instance == Player.m_localPlayer && !__instance.m_isLoading) ToolLevels.RememberCarried(__instance);
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.Load))]
    internal static class PlayerLoadPatch
    {
        /// <summary>Backstop for <see cref="InventoryChangedPatch"/> - see there.</summary>
        private static void Postfix(Player __instance) => ToolLevels.RememberCarried(__instance);
    }

    /// <summary>
    /// Targets the static overload by its exact parameter list, so other GetTooltip overloads are
    /// untouched.
    /// </summary>
    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip),
        argumentTypes: new[]{typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool)})]
    internal static class TooltipPatch
    {
        private static Exception? Finalizer(Exception? __exception) => PatchGuard.Contain(__exception, "the hammer's tooltip");

        private static void Postfix(ItemDrop.ItemData item, ref string __result)
        {
            if (!Impersonation.IsDisguised(item)) return;
            // The localised sentence has $KEY_OpenRadial replaced with the player's key binding.
            __result += "\n\n<color=orange>Your hammer, working as this tool.</color> "
                      + Localization.instance.Localize("Press <color=yellow>$KEY_OpenRadial</color> to switch tools.");
        }
    }
}
