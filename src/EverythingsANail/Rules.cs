/*
 * A plain holder for the category flags and two case-insensitive name sets, with the text form
 * used by the settings and in the network package.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EverythingsANail
{
    /// <summary>
    /// Which tools the hammer may become. Kept separate from <see cref="Settings"/> so the server and
    /// client can each have their own copy while reading the same rules from the one place.
    /// </summary>
    internal sealed class Rules
    {
        public ToolCategories Categories;
        public HashSet<string> OnlyAllow = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> Exclude = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Commas and semicolons both separate names. For example, "Axe; ,pickaxe ,AXE" gives a set
        /// holding Axe and pickaxe, because blanks are dropped and case is ignored.
        /// </summary>
        public static HashSet<string> ParseList(string? text) => new HashSet<string>(
            (text ?? "").Split(new[]{',', ';'}, StringSplitOptions.RemoveEmptyEntries)
                .Select(name => name.Trim()).Where(name => name.Length > 0),
            StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Joins with ", " so that ParseList reads the result back as the same names.
        /// </summary>
        public static string FormatList(IEnumerable<string> names) => string.Join(", ", names);
    }
}
