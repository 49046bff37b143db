/*
 * Applies every Harmony patch class in the assembly all or nothing and checks how many changes
 * transpilers made.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;

namespace ValheimMods.Shared;

internal static class SafePatching
{
    // Every patch class is applied on its own and a failure is reported instead of thrown; if any of them fails,
    // all patches are rolled back.
    public static bool PatchAll(Harmony harmony, ManualLogSource log)
    {
        var failed = new List<string>();
        foreach (Type type in AccessTools.GetTypesFromAssembly(typeof(SafePatching).Assembly))
        {
            try
            {
                harmony.CreateClassProcessor(type).Patch();
            }
            catch (Exception e)
            {
                // Patching goes on after a failure so that every failing class is named in one
                // notice.
                failed.Add(type.Name);
                log.LogError($"Patch {type.Name} failed: {e}");
            }
        }

        if (failed.Count == 0) return true;

        // Every patch made by this Harmony instance is removed, including those of classes that
        // succeeded.
        harmony.UnpatchSelf();
        string notice = $"{ModInfo.Name} is turned off: this game version changed something it relies on "
                      + $"({string.Join(", ", failed)}). Check for an update to {ModInfo.Name}.";
        log.LogError(notice);
        PlayerNotice.Show(notice);
        // False tells the caller that the mod is off.
        return false;
    }

    // A transpiler that matches nothing returns its method unchanged; a count other than the expected one is made an error.
    public static void ExpectReplaced(int replaced, int expected, string what)
    {
        // With expected 1 and replaced 0, this throws "expected 1 change(s), made 0"; thrown from
        // a transpiler, that exception fails its patch class, and PatchAll catches it there.
        if (replaced != expected) throw new InvalidOperationException($"{what}: expected {expected} change(s), made {replaced}");
    }
}
