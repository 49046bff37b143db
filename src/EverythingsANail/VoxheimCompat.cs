/*
 * Optionally connects the hammer to another mod's hoe levels and placement costs, reaching its
 * progression type by reflection only when that mod is loaded. Apply patches the level query first
 * and tries the cost hooks only if that step succeeds. The level postfix swaps in the level kept
 * for the tool a disguised item stands in for. The cost hooks share the static fields below: the
 * begin prefix lends the real hoe's SharedData to the held item, the begin finalizer puts the
 * disguise back, and the end postfix copies the durability drain a last time.
 */
using System;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using HarmonyLib;

namespace EverythingsANail;

// Optional support for Voxheim's hoe levels and placement costs. Voxheim isn't referenced, so its type and members are
// reached by name; whatever isn't found as expected is skipped with a warning.
internal static class VoxheimCompat
{
    public const string Guid = "com.bogey.voxheim";
    private const string ProgressionType = "Voxheim.Unity.HoeProgression";

    /// <summary>
    /// Static field on the other mod's type, read with GetValue(null); if its type isn't
    /// SharedData, the type tests on every read give null.
    /// </summary>
    private static FieldInfo? s_hoeSharedField;
    // The item that wears the hoe's SharedData while a placement cost override runs, with what to restore afterwards.
    private static ItemDrop.ItemData? s_lentItem;
    private static ItemDrop.ItemData.SharedData? s_lentDisguise;
    private static ToolInfo? s_lentTool;
    /// <summary>
    /// The disguise that went through a cost override, kept so that EndCostPostfix can copy the
    /// drain onto it; null outside an override.
    /// </summary>
    private static ItemDrop.ItemData.SharedData? s_costDisguise;

    /// <summary>
    /// Set only after the GetLevel postfix is in place.
    /// </summary>
    public static bool LevelsAvailable { get; private set; }

    public static void Apply(Harmony harmony, ManualLogSource log)
    {
        // If the other mod isn't loaded, nothing is patched and LevelsAvailable stays false.
        if (!Chainloader.PluginInfos.ContainsKey(Guid)) return;
        Type? progression = AccessTools.TypeByName(ProgressionType);
        if (progression is null)
        {
            log.LogWarning("Voxheim's hoe levels weren't found (different version?); the hammer works as a level 1 hoe");
            return;
        }

        MethodInfo? getLevel = AccessTools.Method(progression, "GetLevel", new[] { typeof(Player) });
        try
        {
            // The postfix takes a ref int __result, so a missing method or a different return type
            // is turned into an exception and handled by the catch below.
            if (getLevel is null || getLevel.ReturnType != typeof(int)) throw new MissingMethodException(ProgressionType, "GetLevel");
            harmony.Patch(getLevel, postfix: new HarmonyMethod(typeof(VoxheimCompat), nameof(GetLevelPostfix)));
            LevelsAvailable = true;
        }
        catch (Exception e)
        {
            log.LogWarning($"Voxheim's hoe levels changed (different version?); the hammer works as a level 1 hoe. {e.Message}");
            // The cost hooks are never tried once the level hook has failed.
            return;
        }

        MethodInfo? begin = AccessTools.Method(progression, "BeginPlacementCostOverride");
        MethodInfo? end = AccessTools.Method(progression, "EndPlacementCostOverride");
        s_hoeSharedField = AccessTools.Field(progression, "s_hoeShared");
        try
        {
            // The field's value is assigned straight into item.m_shared, so it must be exactly
            // SharedData.
            if (begin is null || end is null || s_hoeSharedField is null || s_hoeSharedField.FieldType != typeof(ItemDrop.ItemData.SharedData))
                throw new MissingMemberException(ProgressionType, "BeginPlacementCostOverride/EndPlacementCostOverride/s_hoeShared");
            // A finalizer runs even when the original throws, so the lent SharedData is always put
            // back.
            harmony.Patch(begin,
                prefix: new HarmonyMethod(typeof(VoxheimCompat), nameof(BeginCostPrefix)),
                finalizer: new HarmonyMethod(typeof(VoxheimCompat), nameof(BeginCostFinalizer)));
            harmony.Patch(end, postfix: new HarmonyMethod(typeof(VoxheimCompat), nameof(EndCostPostfix)));
        }
        catch (Exception e)
        {
            log.LogWarning($"Voxheim's hoe costs changed (different version?); the hammer pays the vanilla hoe's costs. {e.Message}");
        }
    }

    // True when Voxheim's levels are available and the tool uses the real hoe's piece table.
    public static bool UsesLevel(ToolInfo tool) => LevelsAvailable && tool?.Shared.m_buildPieces != null
        && RealHoe() is { } hoe && hoe.m_buildPieces == tool.Shared.m_buildPieces;

    // The real hoe's SharedData: Voxheim's own record when it has one, else the hoe from the tool catalog.
    private static ItemDrop.ItemData.SharedData? RealHoe() => s_hoeSharedField?.GetValue(null) as ItemDrop.ItemData.SharedData
        ?? ToolCatalog.Get("Hoe")?.Shared;

    // The tool an equipped item stands in for: the lent tool while a cost override runs, else the disguise's current tool.
    private static ToolInfo? DisguisedTool(ItemDrop.ItemData? item)
    {
        if (item is null) return null;
        // While the item wears the hoe's SharedData, the tool recorded before the swap answers
        // instead of asking Impersonation.
        if (ReferenceEquals(item, s_lentItem)) return s_lentTool;
        return !Impersonation.IsDisguised(item) ? null : Impersonation.CurrentTool(item);
    }

    // For the local player holding a disguised item, the level is the one kept for the tool it stands in for.
    private static void GetLevelPostfix(Player player, ref int __result)
    {
        // A level of 0 is left as it is.
        if (__result == 0 || !player || player != Player.m_localPlayer) return;
        ToolInfo? tool = DisguisedTool(player.GetRightItem());
        // An item that isn't disguised gives null, and the other mod's level stands.
        if (tool is not null) __result = ToolLevels.LevelFor(player, tool);
    }

    // While Voxheim sets up a placement cost, a disguised item on the hoe's piece table wears the real hoe's SharedData.
    private static void BeginCostPrefix(Player player)
    {
        ItemDrop.ItemData? item = player ? player.GetRightItem() : null;
        // All three must hold: the item is disguised, the hoe's data can be read, and the item
        // shares that hoe's piece table; otherwise nothing is lent and the finalizer does nothing.
        if (!Impersonation.IsDisguised(item) || s_hoeSharedField?.GetValue(null) is not ItemDrop.ItemData.SharedData real || item!.m_shared.m_buildPieces != real.m_buildPieces) return;
        // Item, disguise and tool are recorded before m_shared is replaced, so the finalizer can
        // restore the disguise and DisguisedTool can still report the tool.
        s_lentItem = item;
        s_lentDisguise = item.m_shared;
        s_lentTool = Impersonation.CurrentTool(item);
        item.m_shared = real;
    }

    private static Exception? BeginCostFinalizer(Exception? __exception)
    {
        // With nothing lent there is nothing to restore; any exception is passed on unchanged.
        if (s_lentItem is null) return __exception;
        s_lentItem.m_shared = s_lentDisguise!;
        if (s_hoeSharedField?.GetValue(null) is ItemDrop.ItemData.SharedData real)
        {
            // Whatever drain the real hoe's data holds once the original has returned is copied
            // onto the disguise, which is then remembered for EndCostPostfix.
            s_lentDisguise!.m_useDurabilityDrain = real.m_useDurabilityDrain;
            s_costDisguise = s_lentDisguise;
        }
        // Cleared so that a later call with no qualifying item can't restore stale data and
        // DisguisedTool stops returning the lent tool.
        s_lentItem = null;
        s_lentDisguise = null;
        s_lentTool = null;
        return __exception;
    }

    // Once the override ends, the disguise takes the hoe's durability drain once more.
    private static void EndCostPostfix()
    {
        // An end that follows no lending begin does nothing.
        if (s_costDisguise is null) return;
        if (s_hoeSharedField?.GetValue(null) is ItemDrop.ItemData.SharedData real) s_costDisguise.m_useDurabilityDrain = real.m_useDurabilityDrain;
        // Cleared so the copy happens once for each override.
        s_costDisguise = null;
    }
}
