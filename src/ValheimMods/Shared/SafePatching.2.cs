using System;
using System.Collections.Generic;
using HarmonyLib;
using BepInEx.Logging;

namespace ValheimMods.Shared;

/// <summary>Applies every patch class or none of them: no partial installs.</summary>
internal static class SafePatching
{
    public static bool PatchAll(Harmony harmony, ManualLogSource log)
    {
        var failed = new List<string>();
        foreach (Type type in AccessTools.GetTypesFromAssembly(typeof(SafePatching).Assembly))
        {
            try
            {
                // Each class is patched on its own so every failure is collected before deciding.
                harmony.CreateClassProcessor(type).Patch();
            }
            catch (Exception exception)
            {
                failed.Add(type.Name);
                log.LogError($"Patch {type.Name} failed: {exception}");
            }
        }

        if (failed.Count == 0)
        {
            return true;
        }

        // A half-patched mod changes the game without the safety that explains why.
        harmony.UnpatchSelf();
        var message = $"{ModInfo.Name} is turned off: this game version changed something it relies on ({string.Join(", ", failed)}). Check for an update to {ModInfo.Name}.";
        log.LogError(message);
        PlayerNotice.Show(message);
        return false;
    }

    /// <summary>A transpiler that matches zero spots changed nothing and would ship like that without a word.</summary>
    public static void ExpectReplaced(int replaced, int expected, string what)
    {
        // An exact match is needed: too many changes is as wrong as too few.
        if (replaced != expected)
        {
            throw new InvalidOperationException($"{what}: expected {expected} change(s), made {replaced}");
        }
    }
}
