/*
 * Checks the Voxheim compatibility code. While the hammer is working as the hoe,
 * HoeProgression.GetLevel reports the level of a carried hoe. Placement charges the hammer's
 * durability and leaves hammer.m_shared as the disguise afterwards. A nested
 * BeginPlacementCostOverride is refused without touching the disguise. VoxheimCompat.Apply patches
 * nothing when the Voxheim plugin is not registered.
 */
using System;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using HarmonyLib;
using Voxheim.Unity;
using Xunit;

namespace EverythingsANail.Tests;

public class VoxheimTests
{
    [Fact]
    public void A_hammer_working_as_the_hoe_has_the_hoes_level_and_pays_the_real_hoes_cost()
    {
        Player player = World.Fresh().Player;
        // The hammer has quality 1 and the hoe has quality 3, so a level of 3 below can only come
        // from the carried hoe.
        World.Type("give Hammer 1", "give Hoe 3", "equip Hammer", "radial", "choose 2");
        ItemDrop.ItemData hammer = World.Item("Hammer");
        ItemDrop.ItemData.SharedData disguise = hammer.m_shared;

        Assert.Equal(3, HoeProgression.GetLevel(player));
        Assert.Equal("Placed at level 3, cost 6", World.Type("place").Trim());
        // Durability is taken from the hammer, yet afterwards m_shared is the disguise object
        // again and its drain is still 2.
        Assert.Equal(94f, hammer.m_durability);
        Assert.Same(disguise, hammer.m_shared);
        Assert.Equal(2f, disguise.m_useDurabilityDrain);
    }

    [Fact]
    public void A_level_of_0_and_an_item_that_isnt_disguised_are_left_alone()
    {
        Player player = World.Fresh().Player;
        // "choose 3" picks the knife, so although hoes of quality 3 and 2 are carried, the level
        // stays 0.
        World.Type("give Hammer", "give KnifeButcher", "give Hoe 3", "give Hoe 2", "equip Hammer", "radial", "choose 3");
        Assert.Equal("KnifeButcher", Api.ActingAs(World.Item("Hammer")));
        Assert.Equal(0, HoeProgression.GetLevel(player));

        // Index 3 is the second hoe given, of quality 2. Equipped directly, its own quality is the
        // level.
        player.EquipItem(player.GetInventory().GetAllItems()[3]);
        Assert.Equal(2, HoeProgression.GetLevel(player));
    }

    [Fact]
    public void The_lent_hoe_data_is_put_back_when_the_original_throws()
    {
        Player player = World.Fresh().Player;
        World.Type("give Hammer", "give Hoe", "equip Hammer", "radial", "choose 2");
        ItemDrop.ItemData hammer = World.Item("Hammer");
        ItemDrop.ItemData.SharedData disguise = hammer.m_shared;

        HoeProgression.BeginPlacementCostOverride(player);
        try
        {
            // A second Begin before End throws, and the hammer still holds the disguise
            // afterwards.
            Assert.Throws<InvalidOperationException>(() => HoeProgression.BeginPlacementCostOverride(player));
            Assert.Same(disguise, hammer.m_shared);
        }
        finally
        {
            // End runs even when an assertion fails, so the override never outlives this test.
            HoeProgression.EndPlacementCostOverride();
        }
    }

    [Fact]
    public void Without_Voxheim_loaded_nothing_is_patched()
    {
        PluginInfo voxheim = Chainloader.PluginInfos[VoxheimCompat.Guid];
        // Removing the entry makes Voxheim look unloaded to Apply. The finally block puts it back
        // for the shared game.
        Chainloader.PluginInfos.Remove(VoxheimCompat.Guid);
        try
        {
            var harmony = new Harmony("test.without-voxheim");
            VoxheimCompat.Apply(harmony, new ManualLogSource("test"));
            Assert.Empty(harmony.GetPatchedMethods());
        }
        finally
        {
            Chainloader.PluginInfos[VoxheimCompat.Guid] = voxheim;
        }
    }
}
