using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EverythingsANail;

/// <summary>Which of the game's normal tools the hammer can pretend to be, and how they rank.</summary>
internal static class ToolCatalog
{
    public const string HammerPrefab = "Hammer";

    /// <summary>
    /// Tools are classified from their data, not their names.
    /// </summary>
    public static IReadOnlyList<ToolInfo> All
    {
        get
        {
            // Rebuilt lazily on every read, so the list follows the live item database without a
            // separate load hook.
            Refresh();
            return s_tools;
        }
    }

    public static ToolInfo? Get(string? prefab)
    {
        Refresh();
        // A null or unknown prefab gives null rather than throwing.
        return prefab != null && s_byPrefab.TryGetValue(prefab, out ToolInfo? tool) ? tool : null;
    }

    public static ToolInfo? Hammer => Get(HammerPrefab);

    /// <summary>Whether a tool passes the active rules: not excluded, and either on the allow list or in an enabled category.</summary>
    public static bool IsAllowed(ToolInfo tool) => IsAllowed(tool, Settings.Active);

    public static bool IsAllowed(ToolInfo tool, Rules rules)
    {
        // The hammer always passes, so the player can always switch back to it whatever the
        // world's rules say.
        if (tool.IsHammer)
        {
            return true;
        }

        if (rules.Exclude.Contains(tool.Prefab))
        {
            return false;
        }

        // A non-empty allow list replaces category filtering entirely; exclusions still win over
        // it.
        return rules.OnlyAllow.Count > 0 ? rules.OnlyAllow.Contains(tool.Prefab) : (rules.Categories & tool.Category) != 0;
    }

    /// <summary>You need the real tool at least once before the hammer will take on its appearance.</summary>
    public static bool IsUnlocked(Player? player, ToolInfo tool) => tool.IsHammer || (player != null && player.IsKnownMaterial(tool.Shared.m_name));

    public static bool IsAvailable(Player? player, ToolInfo tool) => IsAllowed(tool) && IsUnlocked(player, tool);

    /// <summary>
    /// Groups come out hammer first, then by category and name; inside a group the highest rank
    /// leads, so group[0] is the best unlocked variant.
    /// </summary>
    public static List<List<ToolInfo>> AvailableGroups(Player? player) => All
        .Where(tool => IsAvailable(player, tool))
        .GroupBy(tool => tool.Group)
        .Select(group => group.OrderByDescending(tool => tool.Rank).ThenBy(tool => tool.DisplayName).ToList())
        .OrderBy(group => group[0].IsHammer ? 0 : 1)
        .ThenBy(group => group[0].Category)
        .ThenBy(group => group[0].DisplayName)
        .ToList();

    private static List<ToolInfo> s_tools = [];
    private static Dictionary<string, ToolInfo> s_byPrefab = new();
    private static ObjectDB? s_db;
    private static int s_itemCount;

    private static void Refresh()
    {
        ObjectDB? db = ObjectDB.instance;
        // With no item database (main menu, between worlds) the cache is emptied so stale prefabs
        // aren't handed out.
        if (!db)
        {
            s_db = null;
            s_tools = [];
            s_byPrefab = new Dictionary<string, ToolInfo>();
            return;
        }

        // Cheap change check: same database and same item count means nothing new was registered.
        // A swap that keeps the count is not noticed.
        if (db == s_db && db.m_items.Count == s_itemCount)
        {
            return;
        }

        s_db = db;
        s_itemCount = db.m_items.Count;

        var tools = new List<ToolInfo>();
        var byPrefab = new Dictionary<string, ToolInfo>();
        foreach (GameObject prefab in db.m_items)
        {
            ToolInfo? tool = Classify(prefab);
            // The first prefab with a given name wins; later duplicates are dropped so the list
            // and the lookup stay in step.
            if (tool != null && !byPrefab.ContainsKey(tool.Prefab))
            {
                tools.Add(tool);
                byPrefab[tool.Prefab] = tool;
            }
        }

        s_tools = tools;
        s_byPrefab = byPrefab;
    }

    private static ToolInfo? Classify(GameObject prefab)
    {
        if (!prefab)
        {
            return null;
        }

        var itemDrop = prefab.GetComponent<ItemDrop>();
        ItemDrop.ItemData.SharedData? shared = itemDrop ? itemDrop.m_itemData?.m_shared : null;
        return shared == null ? null : Classify(prefab.name, shared);
    }

    public static ToolInfo? Classify(string prefabName, ItemDrop.ItemData.SharedData shared)
    {
        // Items with this animation state are never treated as tools.
        if (shared.m_animationState == ItemDrop.ItemData.AnimationState.Feaster)
        {
            return null;
        }

        var tool = new ToolInfo { Prefab = prefabName, Shared = shared };
        HitData.DamageTypes damage = shared.m_damages;

        if (shared.m_buildPieces)
        {
            // Hammer, hoe, cultivator: anything that places pieces.
            tool.Category = ToolCategories.Building;
            // Each building tool is its own group, since a hoe is not a better hammer.
            tool.Group = prefabName;
        }
        else if (shared.m_tamedOnly || prefabName == "KnifeButcher")
        {
            tool.Category = ToolCategories.Butchering;
            tool.Rank = damage.GetTotalDamage();
        }
        else if (shared.m_animationState == ItemDrop.ItemData.AnimationState.FishingRod)
        {
            tool.Category = ToolCategories.Fishing;
        }
        else if (IsHarvest(shared.m_attack) || IsHarvest(shared.m_secondaryAttack))
        {
            tool.Category = ToolCategories.Harvesting;
            // Tier dominates damage: tier 2 with 20 damage ranks 2020, above tier 1 with 90 damage
            // at 1090.
            tool.Rank = (shared.m_toolTier * 1000) + damage.GetTotalDamage();
        }
        else if (shared.m_skillType == Skills.SkillType.Axes && shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon && damage.m_chop > 0f)
        {
            tool.Category = ToolCategories.Logging;
            tool.Rank = (shared.m_toolTier * 1000) + damage.m_chop;
        }
        else if (shared.m_skillType == Skills.SkillType.Pickaxes && damage.m_pickaxe > 0f)
        {
            tool.Category = ToolCategories.Mining;
            tool.Rank = (shared.m_toolTier * 1000) + damage.m_pickaxe;
        }
        else
        {
            return null;
        }

        // Everything but building tools shares one group per category, e.g. all pickaxes under
        // "Mining".
        tool.Group ??= tool.Category.ToString();
        return tool;
    }

    private static bool IsHarvest(Attack? attack) => attack != null && attack.m_harvest;
}
