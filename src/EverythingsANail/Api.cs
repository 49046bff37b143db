/*
 * Public entry points for other mods, each a thin wrapper over Hammers and Impersonation. ActingAs
 * catches every exception, so a fault in the lookup reaches callers only as a logged warning and a
 * null.
 */
using System;

namespace EverythingsANail
{
    /// <summary>
    /// The contract for other mods: which items are hammers, and which tool the player's hammer is
    /// acting as right now.
    ///
    /// <para>Bump <see cref="Version"/> only when something here changes in a way that breaks callers.</para>
    /// </summary>
    public static class Api
    {
        public const int Version = 1;

        /// <summary>
        /// The prefab name of the tool <paramref name="item"/> is acting as, or null when it's just a
        /// hammer.
        ///
        /// <para>Never throws, so callers can't break a patch over it.</para>
        /// </summary>
        public static string? ActingAs(ItemDrop.ItemData? item)
        {
            // Only a disguised item reaches CurrentTool. A plain hammer or any other item gives
            // null, not the hammer's own prefab name.
            try { return Impersonation.IsDisguised(item) ? Impersonation.CurrentTool(item)?.Prefab : null; }
            catch (Exception e) { Plugin.Log?.LogWarning("Api.ActingAs failed: " + e.Message); return null; }
        }

        /// <summary>True when the prefab name belongs to a hammer the mod works with.</summary>
        public static bool IsHammer(string prefabName) => Hammers.IsHammerPrefab(prefabName);

        /// <summary>
        /// Registers a prefab name as a hammer, for hammers this mod wasn't told about, such as ones
        /// a mod adds in code.
        /// </summary>
        public static void RegisterHammer(string prefabName)
        {
            // Register trims the name and returns false for blank or already known names, so a
            // repeat registration logs nothing.
            if (Hammers.Register(prefabName)) Plugin.Log?.LogInfo(prefabName.Trim() + " registered as a hammer by another mod");
        }
    }
}
