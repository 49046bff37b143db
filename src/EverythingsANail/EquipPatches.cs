using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using ValheimMods.Shared;
using static EverythingsANail.Plugin;

namespace EverythingsANail;

// Keeping the disguise in step with the hammer in the local player's hands: it's put on as the hammer is equipped
// and taken off when the hammer is put away, and a copy of the hammer is always a plain hammer. Other players see
// the tool, and the tools' build menus come with the hammer.

[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
internal static class EquipItemPatch
{
  // First, so the disguise is in place before anything else looks at the item being equipped.
  [HarmonyPriority(Priority.First)]
  private static void Prefix(Humanoid __instance, ItemDrop.ItemData item)
  {
    // NPCs and other humanoids never get a disguise.
    if (__instance is not Player player) return;
    // Only the local player wears the disguise.
    if (Player.m_localPlayer && player != Player.m_localPlayer) return;

    // Skipping an already equipped hammer avoids re-disguising one that is being toggled off.
    if (!Impersonation.IsHammer(item) || __instance.IsItemEquiped(item)) return;

    Impersonation.Disguise(player, item);
  }

  // An equip that didn't go through leaves a plain hammer.
  private static void Postfix(Humanoid __instance, ItemDrop.ItemData item)
  {
    // Covers equips refused after the prefix put the disguise on.
    if (Impersonation.IsHammer(item) && !__instance.IsItemEquiped(item)) Impersonation.Restore(item);
  }
}

[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UnequipItem))]
internal static class UnequipItemPatch
{
  // Once the hammer is put away, it's a hammer again.
  private static void Postfix(Humanoid __instance, ItemDrop.ItemData item)
  {
    // Checked again because the item may still be equipped in another slot after the call.
    if (Impersonation.IsHammer(item) && !__instance.IsItemEquiped(item)) Impersonation.Restore(item);
  }
}

[HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.Clone))]
internal static class ItemClonePatch
{
  // The clone is a real item either way.
  private static void Postfix(ItemDrop.ItemData __result) => Impersonation.Restore(__result);
}

// The models shown for a disguised hammer are the tool's, so other people see the tool being used.
[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.SetupVisEquipment))]
internal static class SetupVisEquipmentPatch
{
  private static Exception Finalizer(Exception __exception) => PatchGuard.Contain(__exception, "the hammer's tool visuals");

  private static void Postfix(Humanoid __instance, VisEquipment visEq, bool isRagdoll)
  {
    // Hash of the tool's prefab name lets every client load the tool's model from its own
    // ObjectDB.
    if (isRagdoll || !visEq) return; // Ragdolls reuse these models; they show what the humanoid was wearing.

    var rightItem = __instance.m_rightItem;
    if (Impersonation.IsDisguised(rightItem)) visEq.SetRightItem(Impersonation.CurrentTool(rightItem).Prefab.GetStableHashCode(), rightItem.m_quality);

    var leftItem = __instance.m_leftItem;
    if (Impersonation.IsDisguised(leftItem)) visEq.SetLeftItem(Impersonation.CurrentTool(leftItem).Prefab.GetStableHashCode(), 0, leftItem.m_quality);
  }
}

// The build menu: while the local player carries a hammer, every available tool's build pieces are offered too.
[HarmonyPatch(typeof(Inventory), nameof(Inventory.GetAllPieceTables))]
internal static class GetAllPieceTablesPatch
{
  // The build menu is HUD code: a failed section must not cost the player the whole menu.
  private static Exception Finalizer(Exception __exception) => PatchGuard.Contain(__exception, "the tools' build menus");

  private static void Postfix(Inventory __instance, List<PieceTable> tables)
  {
    var player = Player.m_localPlayer;
    // Only the local player's own inventory; chests and other inventories get no extra tables.
    if (!player || !ReferenceEquals(__instance, player.GetInventory() as Inventory) ||
      !__instance.GetAllItems().Any(Impersonation.IsHammer)) return;

    foreach (var tool in ToolCatalog.All)
    {
      var buildPieces = tool.Shared.m_buildPieces;
      // Contains keeps a tool's table from appearing twice, e.g. when the game already added the
      // hoe's.
      if (buildPieces && !tables.Contains(buildPieces) && ToolCatalog.IsAvailable(player, tool)) tables.Add(buildPieces);
    }
  }
}

// At a crafting station the hammer goes back to being a hammer.
[HarmonyPatch(typeof(Player), nameof(Player.SetCraftingStation))]
internal static class SetCraftingStationPatch
{
  private static void Postfix(Player __instance, CraftingStation station)
  {
    // A null station means leaving one, which leaves the disguise alone.
    if (station && ReferenceEquals(__instance, Player.m_localPlayer)) ToolSwitcher.RevertToHammer(__instance);
  }
}

// The tooltip of a disguised hammer says what it is and how to switch tools.
[HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool))]
internal static class TooltipPatch
{
  private static Exception Finalizer(Exception __exception) => PatchGuard.Contain(__exception, "the hammer's tooltip");

  private static void Postfix(ItemDrop.ItemData item, ref string __result)
  {
    if (!Impersonation.IsDisguised(item)) return;
    __result += "\n\n<color=orange>Your hammer, working as this tool.</color> " +
      Localization.instance.Localize("Press <color=yellow>$KEY_OpenRadial</color> to switch tools.");
  }
}

// The radial key opens the tool menu when ToolMenu takes it; the game's own radial handling is skipped then.
[HarmonyPatch(typeof(Player), nameof(Player.HandleRadialInput))]
internal static class HandleRadialInputPatch
{
  private static Exception Finalizer(Exception __exception) => PatchGuard.Contain(__exception, "the tool menu");
  /// <summary>
  /// Returning false skips the game's handler only when the tool menu opened.
  /// </summary>
  private static bool Prefix(Player __instance) => !ToolMenu.TryOpen(__instance);
}

// While the tool menu is opening, the radial isn't treated as blocked by place mode.
[HarmonyPatch(typeof(Valheim.UI.RadialBase), nameof(Valheim.UI.RadialBase.InRadialBlockingPlaceMode), MethodType.Getter)]
internal static class RadialBlockingPatch
{
  private static Exception Finalizer(Exception __exception) => PatchGuard.Contain(__exception, "the tool menu");
  private static bool Prefix(ref bool __result)
  {
    if (!ToolMenu.Opening) return true;
    // Returning false skips the original getter so this value is used.
    __result = false;
    return false;
  }
}

// The tool menu has nothing to drop, so its drop hints are hidden.
[HarmonyPatch(typeof(KeyHintsRadial), nameof(KeyHintsRadial.UpdateRadialHints))]
internal static class RadialHintsPatch
{
  private static Exception Finalizer(Exception __exception) => PatchGuard.Contain(__exception, "the tool menu");
  private static void Postfix(KeyHintsRadial __instance, Valheim.UI.RadialBase radial)
  {
    if (!ToolMenu.IsOurs(radial.CurrentConfig)) return;
    __instance.m_gamepadDrop.gameObject.SetActive(false);
    __instance.m_gamepadDropMulti.gameObject.SetActive(false);
    __instance.m_kbDrop.SetActive(false);
    __instance.m_kbDropMulti.SetActive(false);
  }
}

// Every connection learns the rules call; the server sends its rules once a peer has sent its info.
[HarmonyPatch(typeof(ZNet), nameof(ZNet.OnNewConnection))]
internal static class NewConnectionPatch
{
  private static void Postfix(ZNetPeer peer) => ConfigSync.OnNewConnection(peer);
}

[HarmonyPatch(typeof(ZNet), nameof(ZNet.RPC_PeerInfo))]
internal static class PeerInfoPatch
{
  /// <summary>
  /// GetPeer can return null; OnPeerInfo checks for it.
  /// </summary>
  private static void Postfix(ZNet __instance, ZRpc rpc) => ConfigSync.OnPeerInfo(__instance.GetPeer(rpc));
}
