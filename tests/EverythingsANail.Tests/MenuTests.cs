/*
 * Checks the tool menu that the mod shows in the game's radial: its entries, the sub-menu of one
 * kind of tool, back, the jump to the game's main radial, opening by gamepad, and the secondary
 * button.
 */
using Valheim.UI;
using Xunit;

namespace EverythingsANail.Tests;

public class MenuTests
{
    private static RadialBase Radial => Hud.instance!.m_radialMenu;

    [Fact]
    public void The_radial_key_opens_the_tool_menu_with_groups_a_sub_menu_back_and_the_main_radial()
    {
        World.Fresh();
        // Logging is added to the defaults so that the two axes appear.
        Settings.Categories.Value |= ToolCategories.Logging;
        World.Type("give Hammer", "give KnifeButcher", "give AxeStone", "give AxeBronze", "equip Hammer");

        // The plain hammer is in build mode, where the game's radial doesn't open.
        Assert.Equal(
            "Radial Tools (drop hints hidden):\n  1. Hammer - In hand [Hammer_icon]\n  2. Butcher knife [KnifeButcher_icon]\n" +
            "  3. Bronze axe - Right-click: 1 more [AxeBronze_icon]\n  4. Main menu [EverythingsANail_MainMenu]\n",
            World.Type("radial").Replace("\r", ""));
        // The top menu shows only the bronze axe, marked "Right-click: 1 more". "more 3" opens the
        // Logging group with both axes, the bronze one first.
        Assert.Contains("Radial Logging (drop hints hidden):\n  1. Bronze axe [AxeBronze_icon]\n  2. Stone axe [AxeStone_icon]", World.Type("more 3").Replace("\r", ""));
        Assert.StartsWith("Radial Tools", World.Type("back"));
        Assert.StartsWith("Radial Main (drop hints shown)", World.Type("choose 4"));
        // In the game's main radial, choosing 1 closes it. Back from a freshly opened tool menu
        // also closes it.
        Assert.Equal("Radial closed", World.Type("choose 1").Trim());
        Assert.Equal("Radial closed", World.Type("radial", "back").Trim().Split('\n')[^1]);
    }

    [Fact]
    public void The_gamepad_button_held_opens_the_menu_outside_build_mode_only()
    {
        World.Fresh();
        World.Type("give Hammer", "give KnifeButcher", "equip Hammer");
        // With the plain hammer in build mode the pad opens nothing. After the knife is chosen, it
        // opens the menu.
        Assert.Equal("Radial closed", World.Type("pad").Trim());

        World.Type("radial", "choose 2");
        Assert.StartsWith("Radial Tools", World.Type("pad"));
    }

    [Fact]
    public void The_secondary_button_throws_nothing_in_the_tool_menu_but_still_does_in_the_games_radial()
    {
        World.Fresh();
        World.Type("give Hammer", "give KnifeButcher", "equip KnifeButcher", "radial");
        // With the knife in hand, the radial is the game's own, and its secondary button throws
        // the Hammer entry.
        Assert.Contains("Thrown: Hammer", World.Type("more 1"));

        World.Type("equip Hammer", "radial");
        // In the tool menu the secondary button throws nothing, GetThrow returns false, and the
        // menu stays open.
        Assert.DoesNotContain("Thrown", World.Type("more 2"));
        Assert.False(Radial.GetThrow!());
        Assert.True(Radial.Active);
    }
}
