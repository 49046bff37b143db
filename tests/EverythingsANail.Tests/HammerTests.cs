/*
 * Checks the hammer side of the mod: the piece tables in the build menu, the tooltip of a hammer
 * acting as another tool, and the quality levels remembered per tool in the player's custom data.
 * It also covers the nail_tools report, hammers named in the config or registered through the Api,
 * and the case rules for hammer names. Most tests drive a fresh world through console commands, so
 * the order of give, equip and choose inside a test matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace EverythingsANail.Tests;

public class HammerTests
{
    [Fact]
    public void The_build_menu_offers_the_pieces_of_every_available_tool_while_a_hammer_is_carried()
    {
        Player player = World.Fresh().Player;
        World.Type("give Cultivator", "give KnifeButcher");
        // The cultivator is removed again, and without a hammer the build menu lists nothing.
        player.GetInventory().RemoveItem(World.Item("Cultivator"));
        Assert.Equal("Build menu: none", World.Type("build").Trim());

        // Once a hammer is given, the cultivator's table is back even though the cultivator is
        // gone, so having owned it is enough. The knife adds no table.
        World.Type("give Hammer");
        var tables = new List<PieceTable>();
        player.GetInventory().GetAllPieceTables(tables);
        Assert.Equal(new[] { "_HammerPieceTable", "_CultivatorPieceTable" }, tables.Select(table => table.name));
    }

    [Fact]
    public void A_disguised_hammers_tooltip_says_what_it_is_and_which_key_switches()
    {
        World.Fresh();
        World.Type("give Hammer", "give FishingRod", "equip Hammer");
        // Before a tool is chosen, the hammer's tooltip has no disguise line. Choosing entry 2,
        // the fishing rod, changes both the title and the added line.
        Assert.DoesNotContain("Your hammer", World.Type("tooltip Hammer"));
        World.Type("radial", "choose 2");
        string tooltip = World.Type("tooltip Hammer");
        Assert.StartsWith("Fishing rod", tooltip);
        Assert.Contains("<color=orange>Your hammer, working as this tool.</color> Press <color=yellow>T</color> to switch tools.", tooltip);
    }

    [Fact]
    public void The_best_quality_of_each_tool_carried_is_kept_on_inventory_changes_and_after_a_load()
    {
        Player player = World.Fresh().Player;
        // Hoe at quality 3 and then 2 leaves 3 stored. The hammer gets no key at all.
        World.Type("give Hoe 3", "give Hoe 2", "give Hammer 3");
        Assert.Equal("3", player.m_customData[ToolLevels.KeyPrefix + "Hoe"]);
        Assert.False(player.m_customData.ContainsKey(ToolLevels.KeyPrefix + "Hammer"));

        // After Player.Load reads this package holding PickaxeIron with 4, the custom data must
        // report level 4 for it.
        var saved = new ZPackage();
        saved.Write(1);
        saved.Write("PickaxeIron");
        saved.Write(4);
        player.Load(new ZPackage(saved.GetArray()));
        Assert.Equal(4, ToolLevels.Get(player.m_customData, "PickaxeIron"));
    }

    [Fact]
    public void Remember_only_raises_and_LevelFor_clamps_into_the_quality_range()
    {
        var data = new Dictionary<string, string>();
        // Remember returns true only when it raises the stored level: 1 on an empty map gives
        // false, 3 gives true, and 2 after 3 gives false.
        Assert.False(ToolLevels.Remember(data, "Hoe", 1));
        Assert.True(ToolLevels.Remember(data, "Hoe", 3));
        Assert.False(ToolLevels.Remember(data, "Hoe", 2));
        Assert.Equal(3, ToolLevels.Get(data, "Hoe"));
        // LevelFor caps the stored 3 at the given 2. It gives 1 for a tool never remembered, and 1
        // when the cap is 0.
        Assert.Equal(2, ToolLevels.LevelFor(data, "Hoe", 2));
        Assert.Equal(1, ToolLevels.LevelFor(data, "Cultivator", 4));
        Assert.Equal(1, ToolLevels.LevelFor(data, "Hoe", 0));
        // A stored value that is not a number reads as 0 rather than throwing.
        data[ToolLevels.KeyPrefix + "Hoe"] = "x";
        Assert.Equal(0, ToolLevels.Get(data, "Hoe"));
    }

    [Fact]
    public void Nail_tools_lists_the_rules_the_hammers_and_why_each_tool_is_or_isnt_available()
    {
        World.Fresh();
        // OnlyAllow overrides the categories, as the first report line says. The Mining pickaxe is
        // therefore only "never owned", while the stone axe is "not allowed".
        Settings.OnlyAllow.Value = "Hoe, PickaxeIron";
        Settings.OtherHammers.Value = "SwordIron";
        World.Type("give Hoe");
        string[] lines = World.Type("nail_tools").Replace("\r", "").Split('\n');
        Assert.Equal("Rules from your config: categories Building, Butchering, Harvesting, Fishing, Snow, only allow Hoe, PickaxeIron (categories ignored)", lines[0]);
        Assert.Equal("Hammers: Hammer, SwordIron", lines[1]);
        Assert.Contains("  Building: Hoe (Hoe) - <color=green>available</color>", lines);
        Assert.Contains("  Mining: PickaxeIron (Iron pickaxe) - never owned", lines);
        Assert.Contains("  Logging: AxeStone (Stone axe) - not allowed, never owned", lines);
        Assert.Contains("  Building: Hammer (Hammer) - <color=green>available</color>", lines);
    }

    [Fact]
    public void Other_hammers_work_like_the_hammer_with_an_entry_of_their_own()
    {
        World.Fresh();
        Settings.OtherHammers.Value = "SwordIron";
        // The sword named in OtherHammers gets the first entry as the tool in hand, ahead of the
        // stock Hammer. Choosing 3 makes it act as the hoe, and choosing 1 returns it to itself.
        World.Type("give SwordIron", "give Hoe", "equip SwordIron");
        Assert.StartsWith("Radial Tools (drop hints hidden):\n  1. Iron sword - In hand [SwordIron_icon]\n  2. Hammer [Hammer_icon]\n  3. Hoe",
            World.Type("radial").Replace("\r", ""));
        World.Type("choose 3");
        Assert.Equal("Hoe", Api.ActingAs(World.Item("SwordIron")));
        World.Type("radial", "choose 1");
        Assert.Null(Api.ActingAs(World.Item("SwordIron")));
    }

    [Fact]
    public void The_api_tells_other_mods_what_a_hammer_acts_as_and_takes_their_hammers()
    {
        World.Fresh();
        World.Type("give Hammer", "give Hoe", "equip Hammer");
        Assert.Null(Api.ActingAs(World.Item("Hammer")));
        World.Type("radial", "choose 2");
        Assert.Equal("Hoe", Api.ActingAs(World.Item("Hammer")));
        // ActingAs gives null for a hammer that is acting as itself, and for a null item.
        Assert.Null(Api.ActingAs(null));

        Assert.True(Api.IsHammer("Hammer"));
        // The stock name matches only in its exact case. A registered name is trimmed and then
        // matched ignoring case, so registering "myhammer" again prints nothing.
        Assert.False(Api.IsHammer("hammer"));
        Assert.False(Api.IsHammer("MyHammer"));
        Assert.Contains("MyHammer registered as a hammer by another mod", World.Output(() => Api.RegisterHammer(" MyHammer ")));
        Assert.Equal("", World.Output(() => Api.RegisterHammer("myhammer")));
        Assert.True(Api.IsHammer("MYHAMMER"));
    }

    [Fact]
    public void Hammers_ignore_case_in_the_lists_but_not_for_the_stock_name()
    {
        // The list and set arguments match ignoring case, even for a set built with an ordinal
        // comparer, while "HAMMER" is not the stock hammer. Blank names never count and cannot be
        // registered.
        Assert.True(Hammers.IsHammerPrefab("mYhAmMeR", new[] { "MyHammer" }, null));
        Assert.True(Hammers.IsHammerPrefab("MyHammer", null, new HashSet<string>(StringComparer.Ordinal) { "MYHAMMER" }));
        Assert.False(Hammers.IsHammerPrefab("HAMMER", Array.Empty<string>(), null));
        Assert.False(Hammers.IsHammerPrefab(" ", new[] { " " }, null));
        Assert.False(Hammers.Register("  "));
    }
}
