/*
 * Checks the tool catalog: how the game's items are sorted into tool categories and ranks, which
 * items Classify rejects, and how ownership and the config settings decide whether a tool is
 * available. Two tests start from World.Fresh() and change state through World.Type console
 * commands and Settings values, so the order of steps inside them matters. The other two read the
 * catalog or call Classify directly.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace EverythingsANail.Tests;

public class CatalogTests
{
    [Fact]
    public void The_catalog_sorts_the_games_items_and_the_rules_and_ownership_decide_what_is_available()
    {
        Player player = World.Fresh().Player;
        // ToDictionary throws on a duplicate prefab, and Assert.Equal compares the whole
        // dictionary, so any item added to or dropped from the catalog fails this test.
        Dictionary<string, ToolCategories> sorted = ToolCatalog.All.ToDictionary(tool => tool.Prefab, tool => tool.Category);
        Assert.Equal(new Dictionary<string, ToolCategories>
        {
            ["Hammer"] = ToolCategories.Building, ["Hoe"] = ToolCategories.Building, ["Cultivator"] = ToolCategories.Building,
            ["KnifeButcher"] = ToolCategories.Butchering, ["Scythe"] = ToolCategories.Harvesting, ["FishingRod"] = ToolCategories.Fishing,
            ["AxeStone"] = ToolCategories.Logging, ["AxeBronze"] = ToolCategories.Logging,
            ["PickaxeAntler"] = ToolCategories.Mining, ["PickaxeIron"] = ToolCategories.Mining, ["ShovelSnow"] = ToolCategories.Snow,
        }, sorted);

        // On a fresh world the hammer is available, while the scythe is not until a give command
        // puts one in the inventory.
        Assert.True(ToolCatalog.IsAvailable(player, ToolCatalog.Hammer));
        Assert.False(ToolCatalog.IsAvailable(player, ToolCatalog.Get("Scythe")));
        // AxeStone is given as well but stays unavailable, because Logging is not among the
        // default categories (Building, Butchering, Harvesting, Fishing, Snow).
        World.Type("give Scythe", "give AxeStone");
        Assert.True(ToolCatalog.IsAvailable(player, ToolCatalog.Get("Scythe")));
        Assert.False(ToolCatalog.IsAvailable(player, ToolCatalog.Get("AxeStone")));
        // The lowercase "scythe" still removes the Scythe, so Exclude matches names ignoring case.
        Settings.Exclude.Value = "scythe";
        Assert.False(ToolCatalog.IsAvailable(player, ToolCatalog.Get("Scythe")));
    }

    [Fact]
    public void Classify_skips_the_Feaster_and_needs_a_real_snow_shovel()
    {
        // This item has a harvesting attack, yet Classify returns null for it because its
        // animation state is Feaster.
        var feast = new ItemDrop.ItemData.SharedData { m_animationState = ItemDrop.ItemData.AnimationState.Feaster, m_attack = new Attack { m_harvest = true } };
        Assert.Null(ToolCatalog.Classify("Feast", feast));

        ItemDrop.ItemData.SharedData Shovel(Attack attack, float damage = 0f) => new()
        {
            m_itemType = ItemDrop.ItemData.ItemType.Tool, m_attack = attack, m_damages = new HitData.DamageTypes { m_blunt = damage },
        };
        // A snow-shovel attack alone is not enough. A radius of 0.51 without the strong flag gives
        // null, and so does a strong shovel that deals 5 blunt damage. Only the strong shovel with
        // no damage is classified as Snow.
        Assert.Null(ToolCatalog.Classify("Shovel", Shovel(new Attack { m_snowShovel = true, m_snowShovelRadius = 0.51f })));
        Assert.Null(ToolCatalog.Classify("Shovel", Shovel(new Attack { m_snowShovel = true, m_snowShovelStrong = true }, damage: 5f)));
        Assert.Equal(ToolCategories.Snow, ToolCatalog.Classify("Shovel", Shovel(new Attack { m_snowShovel = true, m_snowShovelStrong = true }))!.Category);

        // Both slots shovel snow here, and the expected rank is 5, the secondary attack's
        // strength, not the primary's 2.
        ItemDrop.ItemData.SharedData both = Shovel(new Attack { m_snowShovel = true, m_snowShovelRadius = 1f, m_snowShovelStrength = 2f });
        both.m_secondaryAttack = new Attack { m_snowShovel = true, m_snowShovelRadius = 2f, m_snowShovelStrength = 5f };
        Assert.Equal(5f, ToolCatalog.Classify("Shovel", both)!.Rank);
    }

    [Fact]
    public void Ranks_put_the_tier_before_the_damage()
    {
        // The tier weighs more than damage, so the iron pickaxe's 3035 stands above the antler
        // pickaxe's 1018, and the bronze axe's 2035 falls between them.
        Assert.Equal(3035f, ToolCatalog.Get("PickaxeIron")!.Rank);
        Assert.Equal(1018f, ToolCatalog.Get("PickaxeAntler")!.Rank);
        Assert.Equal(2035f, ToolCatalog.Get("AxeBronze")!.Rank);
        Assert.Equal(3015f, ToolCatalog.Get("Scythe")!.Rank);
        Assert.Equal(2f, ToolCatalog.Get("KnifeButcher")!.Rank);
        // Get gives null for items the catalog does not sort as tools, such as a battleaxe or a
        // sword.
        Assert.Null(ToolCatalog.Get("Battleaxe"));
        Assert.Null(ToolCatalog.Get("SwordIron"));
    }

    [Fact]
    public void AvailableGroups_puts_the_own_group_first_then_category_and_name_best_rank_first()
    {
        Player player = World.Fresh().Player;
        // Only Building, Mining and Butchering are enabled, so only groups from these categories
        // can appear.
        Settings.Categories.Value = ToolCategories.Building | ToolCategories.Mining | ToolCategories.Butchering;
        World.Type("give PickaxeAntler", "give PickaxeIron", "give KnifeButcher", "give Hoe");

        // The group of the tool passed in, KnifeButcher, comes first. Hammer and Hoe head separate
        // groups within Building, ordered by name.
        List<List<ToolInfo>> groups = ToolCatalog.AvailableGroups(player, ToolCatalog.Get("KnifeButcher"));
        Assert.Equal(new[] { "KnifeButcher", "Hammer", "Hoe", "PickaxeIron" }, groups.Select(group => group[0].Prefab));
        // The Mining group holds both pickaxes, with the iron one first because its rank is
        // higher.
        Assert.Equal(new[] { "PickaxeIron", "PickaxeAntler" }, groups[3].Select(tool => tool.Prefab));
    }
}
