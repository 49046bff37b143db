/*
 * Gathers the tools available to a player into groups, ranks each group best-first, then orders
 * the groups with hammer-led groups first.
 */
using System.Collections.Generic;
using System.Linq;

namespace EverythingsANail;

internal static partial class ToolCatalog
{
    /// <summary>
    /// Groups from GroupBy are never empty, so group[0] exists; it is the top-ranked tool, or the
    /// first by name on ties, and it alone decides each group's place.
    /// </summary>
    public static List<List<ToolInfo>> AvailableGroups(Player? player) => All
        .Where(tool => IsAvailable(player, tool))
        .GroupBy(tool => tool.Group)
        .Select(group => group.OrderByDescending(tool => tool.Rank).ThenBy(tool => tool.DisplayName).ToList())
        .OrderBy(group => group[0].IsHammer ? 0 : 1)
        .ThenBy(group => group[0].Category)
        .ThenBy(group => group[0].DisplayName)
        .ToList();
}
