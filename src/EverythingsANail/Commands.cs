/*
 * Adds a console command that prints the active tool rules, the known hammers, and every
 * catalogued tool with whether the local player may use it. The rules come from Settings.Active,
 * and their source is reported as the server whenever ConfigSync holds remote rules.
 */
using System.Linq;

namespace EverythingsANail
{
    /// <summary>
    /// The <c>nail_tools</c> debug command. Useful when a mod or item should count as a tool but
    /// doesn't: it shows every tool the hammer could become, with the internal name that the
    /// <c>OnlyAllow</c> and <c>Exclude</c> settings take.
    /// </summary>
    internal static class Commands
    {
        /// <summary>
        /// Called from the InitTerminal postfix, so the command is created each time the terminal
        /// initialises.
        /// </summary>
        public static void Register() => new Terminal.ConsoleCommand("nail_tools",
            "Lists the tools the hammer can become, with their internal names (for the OnlyAllow and Exclude settings)",
            args => ListTools(args.Context));

        private static void ListTools(Terminal terminal)
        {
            if (terminal == null) return;

            Player player = Player.m_localPlayer;
            Rules rules = Settings.Active;
            string from = ConfigSync.Remote != null ? "the server" : "your config";
            string filter = "Rules from " + from + ": categories " + rules.Categories
                          + (rules.OnlyAllow.Count > 0 ? ", only allow " + Rules.FormatList(rules.OnlyAllow) + " (categories ignored)" : "")
                          + (rules.Exclude.Count > 0 ? ", exclude " + Rules.FormatList(rules.Exclude) : "");
            terminal.AddString(filter);
            terminal.AddString("Hammers: " + Rules.FormatList(new[] { ToolCatalog.HammerPrefab }.Concat(Hammers.Configured))
                               + (Hammers.Registered.Count > 0 ? ", registered by mods: " + Rules.FormatList(Hammers.Registered) : ""));

            // Sorted by category, then by group, with higher ranks first inside a group.
            foreach (ToolInfo tool in ToolCatalog.All.OrderBy(t => t.Category).ThenBy(t => t.Group).ThenByDescending(t => t.Rank))
            {
                bool allowed = ToolCatalog.IsAllowed(tool);
                bool unlocked = ToolCatalog.IsUnlocked(player, tool);
                // A tool shows as available only when both checks pass. Otherwise the failing
                // reasons are joined, so a tool that is neither allowed nor owned shows "not
                // allowed, never owned".
                string state = allowed && unlocked
                    ? "<color=green>available</color>"
                    : string.Join(", ", new[]{ allowed ? null : "not allowed", unlocked ? null : "never owned" }.Where(text => text != null));
                terminal.AddString("  " + tool.Category + ": " + tool.Prefab + " (" + tool.DisplayName + ") - " + state);
            }
        }
    }
}
