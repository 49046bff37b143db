/*
 * Checks Rules.ParseList and Rules.FormatList, and the order in which ToolCatalog.IsAllowed weighs
 * the hammer, the exclude list, the only-allow list and the category flags.
 */
using System.Collections.Generic;
using Xunit;

namespace EverythingsANail.Tests;

public class RulesTests
{
    [Fact]
    public void ParseList_splits_on_commas_and_semicolons_trims_and_ignores_case_and_FormatList_reads_back()
    {
        // The empty entry between ";" and "," is dropped, and "Axe" and "AXE" count once, which
        // leaves 2 names.
        HashSet<string> names = Rules.ParseList("Axe; ,pickaxe ,AXE");
        Assert.Equal(2, names.Count);
        // The list was written "pickaxe", so this passes only if the set ignores case.
        Assert.Contains("PICKAXE", names);
        Assert.Empty(Rules.ParseList(null));
        Assert.Equal(names, Rules.ParseList(Rules.FormatList(names)));
    }

    [Fact]
    public void IsAllowed_checks_the_hammer_then_Exclude_then_OnlyAllow_then_Categories()
    {
        var hammer = new ToolInfo { Prefab = "Hammer", Category = ToolCategories.Building };
        var rod = new ToolInfo { Prefab = "FishingRod", Category = ToolCategories.Fishing };
        var pickaxe = new ToolInfo { Prefab = "PickaxeIron", Category = ToolCategories.Mining };

        var rules = new Rules { Categories = ToolCategories.Fishing, Exclude = Rules.ParseList("Hammer, FishingRod"), OnlyAllow = Rules.ParseList("FishingRod") };
        // The hammer passes even though Exclude names it and it is outside Fishing.
        Assert.True(ToolCatalog.IsAllowed(hammer, rules));
        // The rod is refused although OnlyAllow and the category both admit it, so Exclude wins
        // over both.
        Assert.False(ToolCatalog.IsAllowed(rod, rules));

        rules.Exclude.Clear();
        rules.OnlyAllow = Rules.ParseList("PickaxeIron");
        // PickaxeIron is Mining, not Fishing, so a non-empty OnlyAllow decides on its own.
        Assert.True(ToolCatalog.IsAllowed(pickaxe, rules));
        Assert.False(ToolCatalog.IsAllowed(rod, rules));

        rules.OnlyAllow.Clear();
        // With OnlyAllow empty, the category flags decide, so the Fishing rod passes and the
        // Mining pickaxe does not.
        Assert.True(ToolCatalog.IsAllowed(rod, rules));
        Assert.False(ToolCatalog.IsAllowed(pickaxe, rules));
    }
}
