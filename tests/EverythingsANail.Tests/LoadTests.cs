/*
 * Checks loading: the start log, the config file written with its defaults, the number of Harmony
 * patches under the mod's id, and that editing the config file changes the active rules.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

namespace EverythingsANail.Tests;

public class LoadTests
{
    [Fact]
    public void Loading_binds_the_settings_with_their_defaults_and_applies_every_patch()
    {
        Assert.Contains("[Info: EverythingsANail] EverythingsANail 1.2.0 loaded", World.StartLog);

        string config = File.ReadAllText(World.ConfigFile);
        Assert.Contains("[Tools]", config);
        Assert.Contains("Categories = Building, Butchering, Harvesting, Fishing, Snow", config);
        Assert.Contains("## Kinds of tools the hammer can become.", config);
        // Line ends are normalised first so the check also holds for CRLF files. Each of the three
        // list settings must sit on its own line with an empty value.
        foreach (string key in new[] { "OnlyAllow", "Exclude", "OtherHammers" }) Assert.Contains("\n" + key + " = \n", config.Replace("\r", ""));

        int patchClasses = typeof(Plugin).Assembly.GetTypes().Count(type => type.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0);
        // Adding a patch class or a patched method changes these counts, so the expected numbers
        // have to move with the code.
        int patched = Harmony.GetAllPatchedMethods().Count(method => Harmony.GetPatchInfo(method).Owners.Contains("ralletro.EverythingsANail"));
        Assert.Equal(15, patchClasses);
        // Voxheim is loaded too: its level query and the two cost hooks.
        Assert.Equal(patchClasses + 3, patched);
    }

    [Fact]
    public void An_edit_of_the_config_file_changes_the_active_rules()
    {
        // The condition passed is the state the edit should lead to. The finally block writes the
        // default categories back so later tests see them.
        World.EditConfig("Categories", "Mining, Logging", () => Settings.Active.Categories == (ToolCategories.Mining | ToolCategories.Logging));
        try
        {
            Assert.Equal(ToolCategories.Mining | ToolCategories.Logging, Settings.Active.Categories);
            Assert.Contains("Rules from your config: categories Logging, Mining", World.Type("nail_tools"));
        }
        finally
        {
            World.EditConfig("Categories", "Building, Butchering, Harvesting, Fishing, Snow", () => Settings.Active.Categories.HasFlag(ToolCategories.Snow));
        }
    }
}
