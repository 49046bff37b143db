/*
 * Swaps a hammer's shared item data for a cached clone of a tool's data, and swaps it back. The
 * chosen tool is kept in the hammer's custom data. Disguise restores first, then looks that tool
 * up and, if it is available, installs a clone built once per pair of hammer and tool. Each clone
 * takes the hammer's durability, quality, weight and similar fields plus a badged icon. A reverse
 * map from clone to tool is what marks an item as disguised, and Restore puts back the shared data
 * from the hammer's own prefab.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace EverythingsANail
{
    /// <summary>
    /// Makes the hammer work as another tool: the item in the hotbar is still the hammer, but its
    /// shared data is swapped for a copy of the tool's, keeping the hammer's durability, quality,
    /// weight and variants.
    /// </summary>
    internal static partial class Impersonation
    {
        /// <summary>The custom data key holding the tool the player picked for a hammer.</summary>
        public const string ToolKey = "ralletro.EverythingsANail.Tool";

        /// <summary>
        /// Makes a shallow copy of the tool's shared data, so fields holding references still point
        /// at the tool's objects unless they are overwritten.
        /// </summary>
        private static readonly MethodInfo s_memberwiseClone = AccessTools.Method(typeof(object), "MemberwiseClone");
        /// <summary>
        /// Keyed by hammer prefab and tool prefab, so each pair builds its clone and badged icon
        /// only once per ObjectDB.
        /// </summary>
        private static readonly Dictionary<(string Hammer, string Tool), ItemDrop.ItemData.SharedData> s_disguises
            = new Dictionary<(string, string), ItemDrop.ItemData.SharedData>();
        /// <summary>
        /// Reverse lookup: an item counts as disguised exactly when its shared data is one of these
        /// clones.
        /// </summary>
        private static readonly Dictionary<ItemDrop.ItemData.SharedData, ToolInfo> s_toolOf
            = new Dictionary<ItemDrop.ItemData.SharedData, ToolInfo>();
        /// <summary>
        /// The ObjectDB the cached clones were built against.
        /// </summary>
        private static ObjectDB? s_disguisesDb;

        /// <summary>Whether the item is a hammer currently wearing a tool's data.</summary>
        public static bool IsDisguised(ItemDrop.ItemData? item) =>
            item?.m_shared != null && s_toolOf.ContainsKey(item.m_shared);

        /// <summary>The tool the hammer works as, or the hammer itself when it isn't disguised.</summary>
        public static ToolInfo? CurrentTool(ItemDrop.ItemData? hammer)
        {
            if (hammer?.m_shared != null && s_toolOf.TryGetValue(hammer.m_shared, out ToolInfo tool)) return tool;
            // An item that isn't disguised falls back to the catalog's entry for the hammer
            // itself.
            return ToolCatalog.Own(hammer);
        }

        /// <summary>Whether <paramref name="tool"/> is the hammer itself rather than an impersonation.</summary>
        public static bool IsOwn(ItemDrop.ItemData? hammer, ToolInfo? tool) =>
            tool != null && hammer?.m_dropPrefab != null && tool.Prefab == hammer.m_dropPrefab.name;

        /// <summary>The tool the player chose on this item, when they chose one.</summary>
        public static string? StoredTool(ItemDrop.ItemData hammer) =>
            hammer.m_customData.TryGetValue(ToolKey, out string prefab) ? prefab : null;

        /// <summary>Records the tool the player picked, or clears it when they picked the hammer itself.</summary>
        public static void SetStoredTool(ItemDrop.ItemData hammer, ToolInfo? tool)
        {
            // Picking the hammer, or passing null, removes the key, so StoredTool returns null and
            // Disguise leaves the hammer as it is.
            if (tool == null || IsOwn(hammer, tool)) hammer.m_customData.Remove(ToolKey);
            else hammer.m_customData[ToolKey] = tool.Prefab;
        }

        /// <summary>
        /// Puts the stored tool's data on the hammer, when there is one and the player may use it
        /// right now.
        /// </summary>
        public static void Disguise(Player player, ItemDrop.ItemData? hammer)
        {
            // Starting from the hammer's own data means Disguise never clones a clone. It also
            // means a tool that is no longer available leaves plain hammer data in place.
            Restore(hammer);
            ToolInfo? tool = ToolCatalog.Get(StoredTool(hammer!));
            // A stored tool that is missing from the catalog, is the hammer itself, or isn't
            // available to this player right now keeps the hammer plain. The choice itself stays
            // stored.
            if (tool == null || IsOwn(hammer, tool) || !ToolCatalog.IsAvailable(player, tool)) return;
            hammer!.m_shared = GetDisguise(tool, hammer);
        }

        /// <summary>Puts the hammer's own identity back on, so nothing else hangs onto the tool's.</summary>
        public static void Restore(ItemDrop.ItemData? item)
        {
            if (!IsDisguised(item)) return;
            var drop = item!.m_dropPrefab ? item.m_dropPrefab.GetComponent<ItemDrop>() : null;
            // Without an ItemDrop on the prefab to read from, the item is left as it is.
            if (drop) item.m_shared = drop!.m_itemData.m_shared;
        }

        private static ItemDrop.ItemData.SharedData GetDisguise(ToolInfo tool, ItemDrop.ItemData hammer)
        {
            // A new ObjectDB means new item data, so forget anything built from the previous set.
            if (s_disguisesDb != ObjectDB.instance) { s_disguises.Clear(); s_toolOf.Clear(); s_disguisesDb = ObjectDB.instance; }

            (string, string) key = (hammer.m_dropPrefab!.name, tool.Prefab);
            if (s_disguises.TryGetValue(key, out ItemDrop.ItemData.SharedData disguise)) return disguise;

            // The hammer's own values are read from its prefab rather than from the item, because
            // the item may be carrying a disguise.
            ItemDrop.ItemData.SharedData hammerData = hammer.m_dropPrefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            disguise = (ItemDrop.ItemData.SharedData)s_memberwiseClone.Invoke(tool.Shared, null);

            // The things that change during play belong to the hammer, whatever it's doing at the time.
            disguise.m_maxDurability = hammerData.m_maxDurability;
            disguise.m_durabilityPerLevel = hammerData.m_durabilityPerLevel;
            disguise.m_useDurability = hammerData.m_useDurability;
            disguise.m_canBeReparied = hammerData.m_canBeReparied;
            disguise.m_destroyBroken = hammerData.m_destroyBroken;
            disguise.m_maxQuality = hammerData.m_maxQuality;
            disguise.m_weight = hammerData.m_weight;
            disguise.m_scaleWeightByQuality = hammerData.m_scaleWeightByQuality;
            disguise.m_teleportable = hammerData.m_teleportable;
            disguise.m_value = hammerData.m_value;
            disguise.m_variants = hammerData.m_variants;
            // Only the first hammer icon is used as the badge.
            Sprite? hammerIcon = hammerData.m_icons != null && hammerData.m_icons.Length > 0 ? hammerData.m_icons[0] : null;
            Sprite? badged = IconBadge.Compose(tool.Icon, hammerIcon);
            // When composing gives nothing, such as when the tool has no icon, the hammer's icon
            // is shown instead. The array always has exactly one entry.
            disguise.m_icons = new[] { badged ? badged : hammerIcon };

            s_disguises[key] = disguise;
            // Adding the clone here is what makes IsDisguised true for any item given this shared
            // data.
            s_toolOf[disguise] = tool;
            return disguise;
        }
    }
}
