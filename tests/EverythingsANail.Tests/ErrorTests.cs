/*
 * Checks how patch errors are contained: an error in a patch is logged and shown once while the
 * game's call goes on, and exceptions raised by the game itself are not swallowed.
 */
using System;
using System.Collections.Generic;
using ValheimMods.Shared;
using Xunit;

namespace EverythingsANail.Tests;

public class ErrorTests
{
    [Fact]
    public void An_error_in_a_patch_is_logged_and_shown_once_and_the_games_call_goes_on()
    {
        World.Fresh();
        KeyHintsRadial hints = Hud.instance!.m_radialHints;
        UnityEngine.GameObject drop = hints.m_kbDrop;
        // With the keyboard drop hint set to null, the tool menu hits a NullReferenceException.
        // The finally block puts the hint back so the change does not outlive this test.
        hints.m_kbDrop = null!;
        try
        {
            World.Type("give Hammer", "equip Hammer");
            string first = World.Type("radial", "back", "wait 0.1");
            string second = World.Type("radial", "back", "wait 0.1");

            Assert.Contains("Radial Tools", first);
            Assert.Contains("[Error: EverythingsANail] Error in the tool menu (further errors there aren't logged): System.NullReferenceException", first);
            Assert.Contains("[Message TopLeft] EverythingsANail: the tool menu hit an error and may not work until the game restarts.", first);
            // The second open shows the menu with no error text, so the error is reported only the
            // first time.
            Assert.StartsWith("Radial Tools", second.Trim());
            Assert.DoesNotContain("Error", second);
        }
        finally
        {
            hints.m_kbDrop = drop;
        }
    }

    [Fact]
    public void The_games_own_errors_pass_through_the_patches()
    {
        World.Fresh();
        World.Type("give Hoe");
        Assert.Throws<NullReferenceException>(() => World.Player.GetInventory().GetAllPieceTables(null!));

        var own = new InvalidOperationException("the game's");
        // Contain gives back the exception it is handed unchanged, and null for null.
        Assert.Same(own, PatchGuard.Contain(own, "a feature"));
        Assert.Null(PatchGuard.Contain(null, "a feature"));
    }
}
