/*
 * Drives the game with typed commands through World and checks what happens when the hammer is
 * switched through the radial menu. The hammer takes the chosen tool's shared data and icon but
 * keeps its own durability, quality, weight, value and variants. Switching is refused in some
 * player states. Unequipping, splitting, failed equips, stations and config edits that forbid the
 * tool all leave a plain hammer. Each test starts from World.Fresh because the game's state is
 * shared between tests.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace EverythingsANail.Tests;

public class SwitchTests
{
    [Fact]
    public void Choosing_a_tool_makes_the_hammer_work_as_it_while_keeping_the_hammers_own_values()
    {
        World.Fresh();
        // "choose 2" picks the Hoe, because "choose 1" goes back to the hammer's own data, as
        // shown at the end of this test.
        World.Type("give Hammer 2", "give Hoe", "equip Hammer", "radial", "choose 2");
        ItemDrop.ItemData hammer = World.Item("Hammer");
        ItemDrop.ItemData.SharedData hoe = ObjectDB.instance!.GetItemPrefab("Hoe")!.GetComponent<ItemDrop>()!.m_itemData.m_shared;
        // This is the prefab's shared data, the hammer's values before any switch, used below as
        // the expected values.
        ItemDrop.ItemData.SharedData own = hammer.m_dropPrefab!.GetComponent<ItemDrop>()!.m_itemData.m_shared;

        Assert.Equal("$item_hoe", hammer.m_shared.m_name);
        // Assert.Same checks that the hoe's build piece table is the same object as the hammer's,
        // not a copy.
        Assert.Same(hoe.m_buildPieces, hammer.m_shared.m_buildPieces);
        // The quality comes from "give Hammer 2" and survives the switch.
        Assert.Equal(2, hammer.m_quality);
        Assert.Equal((own.m_maxDurability, own.m_maxQuality, own.m_weight, own.m_value, own.m_variants),
            (hammer.m_shared.m_maxDurability, hammer.m_shared.m_maxQuality, hammer.m_shared.m_weight, hammer.m_shared.m_value, hammer.m_shared.m_variants));

        // The hoe's grey with the hammer's brown in the bottom-right quarter (rows count from the bottom).
        Sprite icon = hammer.m_shared.m_icons.Single();
        // The texture is 128 pixels wide, so row r and column c sit at index r * 128 + c; for
        // example, 20 * 128 + 100 is row 20, column 100.
        Color32[] pixels = icon.texture.GetPixels32();
        Assert.Equal((150, 150, 150), Rgb(pixels[100 * 128 + 20]));
        Assert.Equal((150, 150, 150), Rgb(pixels[100 * 128 + 100]));
        Assert.Equal((150, 150, 150), Rgb(pixels[20 * 128 + 20]));
        Assert.Equal((190, 120, 60), Rgb(pixels[20 * 128 + 100]));

        World.Type("radial", "choose 1");
        // Choosing the first entry puts back the very same SharedData object, not an equal copy.
        Assert.Same(own, hammer.m_shared);
    }

    [Fact]
    public void Switching_is_refused_mid_attack_mid_dodge_or_swimming_off_the_ground()
    {
        Player player = World.Fresh().Player;
        World.Type("give Hammer", "give Hoe", "equip Hammer", "radial", "attack");
        // Both the refusal message and the lack of a disguise are checked, so a switch that shows
        // the message but still applies would fail here.
        Assert.Contains("[Message Center] Can't switch tools right now", World.Type("choose 2"));
        Assert.Null(Api.ActingAs(World.Item("Hammer")));

        player.m_inDodge = true;
        // ToolSwitcher.Switch is called directly, so the same refusal applies even without the
        // radial menu.
        ToolSwitcher.Switch(player, ToolCatalog.Get("Hoe"));
        player.m_inDodge = false;
        player.m_swimming = true;
        player.m_onGround = false;
        ToolSwitcher.Switch(player, ToolCatalog.Get("Hoe"));
        // Neither the dodge nor the off-ground swim let the switch through.
        Assert.Null(Api.ActingAs(World.Item("Hammer")));

        player.m_onGround = true;
        // The player is still swimming, but being on the ground is enough for the switch to go
        // through.
        ToolSwitcher.Switch(player, ToolCatalog.Get("Hoe"));
        Assert.Equal("Hoe", Api.ActingAs(World.Item("Hammer")));
    }

    [Fact]
    public void The_character_is_drawn_holding_the_tools_model()
    {
        Player player = World.Fresh().Player;
        World.Type("give Hammer", "give Cultivator", "equip Hammer", "radial", "choose 2");
        // The drawn right-hand item is the Cultivator, even though the equipped item is still the
        // hammer.
        Assert.Equal("Cultivator".GetStableHashCode(), player.m_visEquipment.m_currentRightItemHash);
        Assert.Contains("model Cultivator", World.Type("status"));
    }

    [Fact]
    public void Putting_away_a_copy_a_refused_equip_and_a_station_leave_a_plain_hammer()
    {
        Player player = World.Fresh().Player;
        World.Type("give Hammer", "give KnifeButcher", "equip Hammer", "radial", "choose 2", "split Hammer");
        ItemDrop.ItemData hammer = World.Item("Hammer");
        // "split Hammer" appends the copy, so it is the last carried item.
        ItemDrop.ItemData copy = player.GetInventory().GetAllItems().Last();
        Assert.Equal("KnifeButcher", Api.ActingAs(hammer));
        // Only the original hammer keeps the disguise, not the split copy.
        Assert.Null(Api.ActingAs(copy));

        World.Type("unequip Hammer");
        Assert.Null(Api.ActingAs(hammer));
        World.Type("equip Hammer");
        // Equipping the hammer again brings back the last chosen tool.
        Assert.Equal("KnifeButcher", Api.ActingAs(hammer));

        World.Type("unequip Hammer");
        player.GetInventory().RemoveItem(hammer);
        // This hammer is no longer in the inventory, so the equip fails, and the failure must not
        // leave a disguise behind.
        Assert.False(player.EquipItem(hammer));
        Assert.Null(Api.ActingAs(hammer));
        player.GetInventory().AddItem(hammer);

        World.Type("equip Hammer", "station");
        // "station" leaves the hammer plain while it stays equipped.
        Assert.Null(Api.ActingAs(hammer));

        World.Type("radial", "choose 2", "unequip Hammer");
        Settings.Exclude.Value = "KnifeButcher";
        World.Type("equip Hammer");
        // The remembered tool is checked against the settings again on equip, and is dropped once
        // it is excluded.
        Assert.Null(Api.ActingAs(hammer));
    }

    [Fact]
    public void A_config_edit_that_forbids_the_tool_in_hand_sends_the_hammer_back()
    {
        World.Fresh();
        World.Type("give Hammer", "give Scythe", "equip Hammer", "radial", "choose 2");
        // The output is captured while EditConfig waits, because the refusal message is printed on
        // a later frame when the plugin reloads the file.
        string output = World.Output(() => World.EditConfig("Exclude", "Scythe", () => Settings.Active.Exclude.Count > 0));
        try
        {
            Assert.Contains("[Message Center] Scythe isn't allowed here; back to Hammer", output);
            Assert.Null(Api.ActingAs(World.Item("Hammer")));
        }
        finally
        {
            // The file is set back to an empty Exclude so later tests do not start with the Scythe
            // forbidden.
            World.EditConfig("Exclude", "", () => Settings.Active.Exclude.Count == 0);
        }
    }

    [Fact]
    public void Fit_keeps_the_aspect_and_centres()
    {
        Rect fitted = IconBadge.Fit(new Vector2(64f, 32f), new Rect(0f, 0f, 128f, 128f));
        // Fitting 64×32 into 128×128 scales it by 2 to 128×64, and the spare 64 pixels of height
        // split evenly, which gives y = 32.
        Assert.Equal((0f, 32f, 128f, 64f), (fitted.x, fitted.y, fitted.width, fitted.height));
    }

    /// <summary>
    /// Alpha is dropped, so the icon checks compare colour only.
    /// </summary>
    private static (int, int, int) Rgb(Color32 c) => (c.r, c.g, c.b);
}
