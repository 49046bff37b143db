using System.Linq;
using UnityEngine;
using static EverythingsANail.Plugin;

namespace EverythingsANail;

internal static class Commands
{
  public static void Register()
  {
    // The command is created here only; registering again on each console setup relies on the game
    // replacing a same-named command.
    new Terminal.ConsoleCommand("nail_tools",
      "Lists the tools the hammer can become, with their internal names (for the OnlyAllow and Exclude settings)",
      _ => ListTools(_.Context));
  }

  // Which tools this world offers, off the same rules the menu uses, so the list answers the two questions that
  // come up: does it turn into it at all, and if not, what is calling it off.
  private static void ListTools(Terminal terminal)
  {
    if (terminal == null) return;
    var player = Player.m_localPlayer;
    var rules = Settings.Active;
    // Remote is null once the client has left the world that sent rules, so this reads "your
    // config" again then.
    var source = ConfigSync.Remote != null ? "the server" : "your config";

    terminal.AddString($"Rules from {source}: categories {rules.Categories}"
      + (rules.OnlyAllow.Count > 0 ? $", only allow {Rules.FormatList(rules.OnlyAllow)} (categories ignored)" : "")
      + (rules.Exclude.Count > 0 ? $", exclude {Rules.FormatList(rules.Exclude)}" : ""));

    foreach (var tool in ToolCatalog.All.OrderBy(t => t.Category).ThenBy(t => t.Group).ThenByDescending(t => t.Rank))
    {
      var allowed = ToolCatalog.IsAllowed(tool);
      var available = ToolCatalog.IsUnlocked(player, tool);
      // Both reasons can apply at once, e.g. "not allowed, never owned".
      var reasons = allowed && available ? "<color=green>available</color>"
        : string.Join(", ", new[] { allowed ? null : "not allowed", available ? null : "never owned" }
            .Where(text => text != null));
      terminal.AddString($"  {tool.Category}: {tool.Prefab} ({tool.DisplayName}) - {reasons}");
    }
  }
}
