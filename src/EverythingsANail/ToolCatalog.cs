/*
 * Scans the ObjectDB's items, sorts each into a tool with a category, group and rank, and serves
 * the results to the menu and the switcher. Every public lookup calls Refresh first. Refresh
 * rebuilds the list and the prefab map only when the ObjectDB instance or its item count changes,
 * and clears everything when there is no ObjectDB. Own makes extra entries for hammer-like items
 * that classify as no tool and caches them until the next rebuild. AvailableGroups combines the
 * rules test (IsAllowed) with the player's unlocks (IsUnlocked) into the grouped, sorted lists the
 * radial menu shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EverythingsANail
{
    // A usable tool: the item whose icon (and name) it wears, and where it belongs in the menu.
    internal sealed class ToolInfo
    {
        /// <summary>
        /// Item prefab name. It is the key in the catalog map and in the remembered tool levels.
        /// </summary>
        public string Prefab;
        /// <summary>
        /// The item's shared data, read for the name, icon, max quality and unlock check.
        /// </summary>
        public ItemDrop.ItemData.SharedData Shared;
        /// <summary>
        /// None for entries made by Own, which no Categories setting can match.
        /// </summary>
        public ToolCategories Category;

        // Tools that do the same job share a group and one menu element.
        public string Group;

        // Higher is better within a group.
        public float Rank;

        /// <summary>
        /// Compares prefab names, so only the game's hammer counts here, not other hammer-like
        /// items.
        /// </summary>
        public bool IsHammer => Prefab == ToolCatalog.HammerPrefab;

        /// <summary>
        /// Localized on every read, and AvailableGroups sorts by it.
        /// </summary>
        public string DisplayName => Localization.instance.Localize(Shared.m_name);

        // Null when the item has no icon.
        public Sprite Icon => Shared.m_icons != null && Shared.m_icons.Length > 0
            ? Shared.m_icons[0]
            : null;
    }

    // Every item in the ObjectDB that the hammer can become, sorted into categories and groups.
    internal static partial class ToolCatalog
    {
        public const string HammerPrefab = "Hammer";

        /// <summary>
        /// The ObjectDB and item count the catalog was last built from. Refresh rebuilds when
        /// either one differs.
        /// </summary>
        private static ObjectDB s_db;
        private static int s_itemCount;

        /// <summary>
        /// IsSnowShovel accepts only radii above 0.51, so a shovel attack at exactly this radius
        /// doesn't count as a snow shovel.
        /// </summary>
        public const float IncidentalSnowRadius = 0.5f;

        /// <summary>
        /// Refresh assigns a new list instead of changing this one, so a list already handed out by
        /// All keeps its contents.
        /// </summary>
        private static List<ToolInfo> s_tools = new List<ToolInfo>();
        private static Dictionary<string, ToolInfo> s_byPrefab = new Dictionary<string, ToolInfo>();

        // Hammer-like items that aren't tools themselves, so they still have an entry of their own.
        private static Dictionary<string, ToolInfo> s_ownOnly = new Dictionary<string, ToolInfo>();

        /// <summary>
        /// Empty while there is no ObjectDB.
        /// </summary>
        public static IReadOnlyList<ToolInfo> All
        {
            get
            {
                Refresh();
                return s_tools;
            }
        }

        /// <summary>
        /// Returns null for a null or unknown prefab name. This includes the hammer-like items that
        /// only Own knows.
        /// </summary>
        public static ToolInfo Get(string prefab)
        {
            Refresh();
            return prefab != null && s_byPrefab.TryGetValue(prefab, out ToolInfo tool) ? tool : null;
        }

        public static ToolInfo Hammer => Get(HammerPrefab);

        // The tool entry of the equipped hammer-like item itself.
        public static ToolInfo Own(ItemDrop.ItemData hammer)
        {
            // A missing item or prefab falls back to the game's hammer entry, which itself is null
            // while there is no ObjectDB.
            GameObject prefab = hammer?.m_dropPrefab;
            if (!prefab)
            {
                return Hammer;
            }

            ToolInfo tool = Get(prefab.name);
            if (tool != null)
            {
                return tool;
            }

            // Items that classify as no tool are built once and reused. AvailableGroups finds own
            // with Contains, which compares by reference, so it needs the same object each time.
            if (s_ownOnly.TryGetValue(prefab.name, out tool))
            {
                return tool;
            }

            ItemDrop drop = prefab.GetComponent<ItemDrop>();
            ItemDrop.ItemData.SharedData shared = drop ? drop.m_itemData?.m_shared : null;
            if (shared == null)
            {
                return Hammer;
            }

            // Category None keeps this entry out of every category filter, and its prefab name as
            // Group gives it a group of its own.
            tool = new ToolInfo
            {
                Prefab = prefab.name,
                Shared = shared,
                Category = ToolCategories.None,
                Group = prefab.name
            };
            s_ownOnly[prefab.name] = tool;
            return tool;
        }

        public static bool IsAllowed(ToolInfo tool) => IsAllowed(tool, Settings.Active);

        /// <summary>
        /// Checks run in a fixed order: the hammer beats everything, Exclude beats OnlyAllow, and a
        /// non-empty OnlyAllow replaces the category test. For example, with OnlyAllow {FishingRod}
        /// and Exclude {FishingRod} the rod is refused. With OnlyAllow empty and Fishing in
        /// Categories, the rod is allowed.
        /// </summary>
        public static bool IsAllowed(ToolInfo tool, Rules rules)
        {
            if (tool.IsHammer)
            {
                return true;
            }

            if (rules.Exclude.Contains(tool.Prefab))
            {
                return false;
            }

            if (rules.OnlyAllow.Count > 0)
            {
                return rules.OnlyAllow.Contains(tool.Prefab);
            }

            // Entries from Own have Category None and always fail this test.
            return (rules.Categories & tool.Category) != 0;
        }

        public static bool IsUnlocked(Player player, ToolInfo tool)
        {
            // && binds tighter than ||, so a null player passes only for the hammer. Any other
            // tool needs its item name known as a material.
            return tool.IsHammer || player != null && player.IsKnownMaterial(tool.Shared.m_name);
        }

        public static bool IsAvailable(Player player, ToolInfo tool)
        {
            return IsAllowed(tool) && IsUnlocked(player, tool);
        }

        // What the player can turn the hammer into, one list per group: the hammer's own group first, then by
        // category and name. Within a group the best rank comes first.
        public static List<List<ToolInfo>> AvailableGroups(Player player, ToolInfo own)
        {
            // The equipped item's own tool is always offered.
            IEnumerable<ToolInfo> tools = All
                .Where(tool => tool == own || IsAvailable(player, tool));
            // The Where above only sees catalog entries, so an entry from s_ownOnly has to be
            // appended here. A null own adds nothing.
            if (own != null && !All.Contains(own))
            {
                tools = tools.Append(own);
            }

            // Each group is sorted by descending Rank, then by name. The groups are ordered with
            // own's group first, then by the Category value of their first tool, then by its name.
            // For example, a tier 3 pickaxe with 20 pickaxe damage has rank 3020 and leads a tier
            // 2 pickaxe with 30 damage at 2030.
            return tools
                .GroupBy(tool => tool.Group)
                .Select(group => group.OrderByDescending(tool => tool.Rank).ThenBy(tool => tool.DisplayName).ToList())
                .OrderBy(group => group.Contains(own) ? 0 : 1)
                .ThenBy(group => group[0].Category)
                .ThenBy(group => group[0].DisplayName)
                .ToList();
        }

        // Rebuild the catalog when the ObjectDB changes.
        private static void Refresh()
        {
            // With no ObjectDB all state is dropped, so any later ObjectDB differs from s_db and
            // forces a full rebuild.
            ObjectDB db = ObjectDB.instance;
            if (!db)
            {
                s_db = null;
                s_tools = new List<ToolInfo>();
                s_byPrefab = new Dictionary<string, ToolInfo>();
                s_ownOnly = new Dictionary<string, ToolInfo>();
                return;
            }

            // This cheap test runs on every lookup. The same instance with the same item count
            // means there is nothing to do.
            if (db == s_db && db.m_items.Count == s_itemCount)
            {
                return;
            }

            s_db = db;
            s_itemCount = db.m_items.Count;

            // The new data is built in fresh collections and swapped in at the end.
            var tools = new List<ToolInfo>();
            var byPrefab = new Dictionary<string, ToolInfo>();
            foreach (GameObject item in db.m_items)
            {
                ToolInfo tool = Classify(item);
                // The first item with a given prefab name wins and later duplicates are skipped,
                // which keeps the list and the map in step.
                if (tool != null && !byPrefab.ContainsKey(tool.Prefab))
                {
                    tools.Add(tool);
                    byPrefab[tool.Prefab] = tool;
                }
            }

            s_tools = tools;
            s_byPrefab = byPrefab;
            // Own entries point at shared data from the previous build, so they are discarded too.
            s_ownOnly = new Dictionary<string, ToolInfo>();
        }

        private static ToolInfo Classify(GameObject prefab)
        {
            if (!prefab)
            {
                return null;
            }

            ItemDrop drop = prefab.GetComponent<ItemDrop>();
            ItemDrop.ItemData.SharedData shared = drop ? drop.m_itemData?.m_shared : null;
            return shared != null ? Classify(prefab.name, shared) : null;
        }

        // The tool an item is, or null when it's none.
        public static ToolInfo Classify(string prefabName, ItemDrop.ItemData.SharedData shared)
        {
            // Items with the Feaster animation state are never tools, whatever else they would
            // match.
            if (shared.m_animationState == ItemDrop.ItemData.AnimationState.Feaster)
            {
                return null;
            }

            var tool = new ToolInfo { Prefab = prefabName, Shared = shared };
            HitData.DamageTypes damages = shared.m_damages;

            // The checks run in order and the first match decides. A build-piece item with a
            // harvest attack is Building, and KnifeButcher is Butchering even though it has
            // damage.
            if (shared.m_buildPieces)
            {
                tool.Category = ToolCategories.Building;
                // Each building tool gets its own group and so its own menu element. The other
                // categories share one group per category, set at the end.
                tool.Group = prefabName;
            }
            else if (shared.m_tamedOnly || prefabName == "KnifeButcher")
            {
                tool.Category = ToolCategories.Butchering;
                // Rank is total damage, so the strongest knife leads its group.
                tool.Rank = damages.GetTotalDamage();
            }
            else if (shared.m_animationState == ItemDrop.ItemData.AnimationState.FishingRod)
            {
                tool.Category = ToolCategories.Fishing;
            }
            else if (damages.GetTotalDamage() <= 0f && IsHandItem(shared.m_itemType)
                && (IsSnowShovel(shared.m_attack) || IsSnowShovel(shared.m_secondaryAttack)))
            {
                // A snow tool needs no damage, a hand-held item type and a qualifying shovel
                // attack. Its rank is the larger of its two attacks' shovel strengths.
                tool.Category = ToolCategories.Snow;
                tool.Rank = Math.Max(SnowStrength(shared.m_attack), SnowStrength(shared.m_secondaryAttack));
            }
            else if (IsHarvest(shared.m_attack) || IsHarvest(shared.m_secondaryAttack))
            {
                tool.Category = ToolCategories.Harvesting;
                // Tier times 1000 plus damage, so tier decides unless damage reaches 1000. For
                // example, tier 2 with 15 damage gives 2015, ahead of tier 1 with 90 at 1090.
                tool.Rank = shared.m_toolTier * 1000 + damages.GetTotalDamage();
            }
            else if (shared.m_skillType == Skills.SkillType.Axes
                && shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon
                && damages.m_chop > 0f)
            {
                // Only one-handed axes with chop damage qualify. Other axes fall through and end
                // up as no tool.
                tool.Category = ToolCategories.Logging;
                tool.Rank = shared.m_toolTier * 1000 + damages.m_chop;
            }
            else if (shared.m_skillType == Skills.SkillType.Pickaxes && damages.m_pickaxe > 0f)
            {
                // Any item type counts if it uses the Pickaxes skill and has pickaxe damage.
                tool.Category = ToolCategories.Mining;
                tool.Rank = shared.m_toolTier * 1000 + damages.m_pickaxe;
            }
            else
            {
                return null;
            }

            // Building has already set a per-prefab group. Every other category groups under its
            // enum name, for example "Mining".
            tool.Group ??= tool.Category.ToString();
            return tool;
        }

        private static bool IsHarvest(Attack attack)
        {
            return attack != null && attack.m_harvest;
        }

        // A shovel attack that is strong or reaches past the incidental clearing radius.
        private static bool IsSnowShovel(Attack attack)
        {
            // Needs m_snowShovel plus either a strong shovel or a radius above 0.51.
            return attack != null && attack.m_snowShovel
                && (attack.m_snowShovelStrong || attack.m_snowShovelRadius > 0.51f);
        }

        private static bool IsHandItem(ItemDrop.ItemData.ItemType type)
        {
            return type == ItemDrop.ItemData.ItemType.OneHandedWeapon
                || type == ItemDrop.ItemData.ItemType.TwoHandedWeapon
                || type == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft
                || type == ItemDrop.ItemData.ItemType.Tool;
        }

        private static float SnowStrength(Attack attack)
        {
            // Returns 0 for a null or non-qualifying attack, so Math.Max in Classify picks the
            // attack that actually shovels.
            return IsSnowShovel(attack) ? attack.m_snowShovelStrength : 0f;
        }
    }
}
