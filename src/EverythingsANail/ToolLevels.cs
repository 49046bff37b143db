/*
 * Keeps each tool's best quality as a culture-invariant string under a prefixed key in the
 * player's custom data. Remember only ever raises a stored value, Get reads it back with 0 meaning
 * none, and LevelFor clamps it into the tool's quality range. RememberCarried walks the inventory
 * and records every catalog tool except the hammer, so calling it after the inventory changes
 * keeps the levels current.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace EverythingsANail
{
    // The best quality each tool has been seen at, kept per prefab in the player's custom data, so the
    // hammer can use the tool at that level.
    internal static class ToolLevels
    {
        /// <summary>
        /// A prefab name is appended to form each key, for example KeyPrefix + "PickaxeIron".
        /// </summary>
        public const string KeyPrefix = "ralletro.EverythingsANail.Level.";

        public static int Get(IDictionary<string, string> data, string prefab)
        {
            // Returns 0 for missing data, a null prefab, an absent key, or an unparsable or
            // non-positive value.
            return data != null && prefab != null
                && data.TryGetValue(KeyPrefix + prefab, out string raw)
                && int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out int level)
                && level > 0
                    ? level
                    : 0;
        }

        public static bool Remember(IDictionary<string, string> data, string prefab, int quality)
        {
            // Quality 1 is never stored, and only a value strictly above the stored one is
            // written. For example, with 2 stored, quality 3 writes 3 and returns true, while
            // quality 2 or 1 returns false.
            if (data == null || prefab == null || quality <= 1 || quality <= Get(data, prefab))
            {
                return false;
            }

            data[KeyPrefix + prefab] = quality.ToString(CultureInfo.InvariantCulture);
            return true;
        }

        // A tool's level, clamped into the [1, maxQuality] range.
        public static int LevelFor(IDictionary<string, string> data, string prefab, int maxQuality)
        {
            // For example, stored 0 with max 4 gives 1, stored 5 with max 4 gives 4, and a max of
            // 0 or less is treated as 1.
            return Math.Min(Math.Max(Get(data, prefab), 1), Math.Max(maxQuality, 1));
        }

        public static int LevelFor(Player player, ToolInfo tool)
        {
            // Falls back to level 1 when there is no player or tool.
            return player
                && tool != null
                    ? LevelFor(player.m_customData, tool.Prefab, tool.Shared.m_maxQuality)
                    : 1;
        }

        // Record the quality of every tool in the inventory.
        public static void RememberCarried(Player player)
        {
            if (!player || player.GetInventory() == null)
            {
                return;
            }

            foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
            {
                GameObject prefab = item?.m_dropPrefab;
                if (prefab == null)
                {
                    continue;
                }

                ToolInfo tool = ToolCatalog.Get(prefab.name);
                // `IsHammer == false` is false for a null tool, so unknown items and the hammer
                // itself are both skipped.
                if (tool?.IsHammer == false)
                {
                    Remember(player.m_customData, tool.Prefab, item.m_quality);
                }
            }
        }
    }
}
