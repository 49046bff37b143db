/*
 * Decides whether an item or prefab name is a hammer. The stock name Hammer always counts; any
 * other name is looked up, ignoring case, in the configured list and in the list other mods
 * registered. The configured list is parsed lazily from the setting and cached until
 * OnSettingChanged clears it.
 */
using System;
using System.Collections.Generic;

namespace EverythingsANail
{
    /// <summary>
    /// The hammers the mod works with: the stock <c>Hammer</c> plus the names in the
    /// <see cref="Settings.OtherHammers"/> setting and the ones other mods register through
    /// <see cref="Api.RegisterHammer"/>.
    /// </summary>
    internal static class Hammers
    {
        /// <summary>
        /// Ignores case, so "hammer" and "Hammer" registrations are the same entry.
        /// </summary>
        private static readonly HashSet<string> s_registered =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static HashSet<string>? s_configured;

        /// <summary>Hammers other mods have registered with <see cref="Api.RegisterHammer"/>.</summary>
        public static IReadOnlyCollection<string> Registered => s_registered;

        /// <summary>The <see cref="Settings.OtherHammers"/> list, parsed and cached.</summary>
        public static IReadOnlyCollection<string> Configured
        {
            get
            {
                if (s_configured != null) return s_configured;
                // Before the settings are bound there is nothing to parse. This empty result is
                // not cached, so a later call still parses once the setting exists.
                if (Settings.OtherHammers == null) return Array.Empty<string>();
                return s_configured = Rules.ParseList(Settings.OtherHammers.Value);
            }
        }

        public static bool Is(ItemDrop.ItemData? item) =>
            item?.m_dropPrefab != null && IsHammerPrefab(item.m_dropPrefab.name);

        public static bool IsHammerPrefab(string? prefab) => IsHammerPrefab(prefab, Configured, s_registered);

        public static bool IsHammerPrefab(string? prefab,
            IReadOnlyCollection<string>? configured, IReadOnlyCollection<string>? registered)
        {
            if (string.IsNullOrWhiteSpace(prefab)) return false;
            // The stock name is matched exactly, including case, unlike the two lists.
            if (prefab == ToolCatalog.HammerPrefab) return true;
            return Contains(configured, prefab!) || Contains(registered, prefab!);
        }

        public static bool Register(string? prefab)
        {
            if (string.IsNullOrWhiteSpace(prefab)) return false;
            // The trimmed name is stored, so " MyHammer " and "MyHammer" count once. Add's result
            // tells the caller whether the name was new.
            return s_registered.Add(prefab!.Trim());
        }

        /// <summary>
        /// Drops the cache so that the next read of Configured parses the current setting value.
        /// </summary>
        public static void OnSettingChanged() => s_configured = null;

        private static bool Contains(IReadOnlyCollection<string>? names, string prefab)
        {
            if (names == null) return false;

            // A set that already ignores case can look the name up directly.
            if (names is HashSet<string> set && set.Comparer.Equals(StringComparer.OrdinalIgnoreCase))
                return set.Contains(prefab);

            // Collections of other kinds, and sets with another comparer, are scanned one name at
            // a time with case ignored.
            foreach (string name in names)
            {
                if (string.Equals(name, prefab, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }
    }
}
