using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;

namespace EverythingsANail;

[Flags]
public enum ToolCategories
{
  /// <summary>
  /// Values are bit flags and are packed as an int in the sync package, so existing bits must keep
  /// their values.
  /// </summary>
  Building = 1 << 0,   // Anything with a build menu: hoe, cultivator, and tools from other mods.
  Butchering = 1 << 1, // Butcher knife and other things that hack meat.
  Harvesting = 1 << 2, // Scythe and other things that harvest plants.
  Fishing = 1 << 3,    // Fishing rod.
  Logging = 1 << 4,    // One-handed axes.
  Mining = 1 << 5,     // Pickaxes.
}

// The tool rules a world plays by, taken from the item's category and either of the name lists.
// The local config gives one; on a client the server's, once sent, takes its place. The name lists are
// normalized on the way in (trimmed; empty names dropped), so every consumer (lookups, the listing, packing)
// sees exactly what a round trip through the sync package gives them.
internal sealed class Rules
{
  public ToolCategories Categories;
  /// <summary>
  /// Names match case-insensitively, so "fishingrod" matches "FishingRod".
  /// </summary>
  public HashSet<string> OnlyAllow = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
  public HashSet<string> Exclude = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

  public static HashSet<string> ParseList(string text) =>
    new HashSet<string>((text ?? "")
      .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
      .Select(name => name.Trim())
      .Where(name => name.Length > 0), StringComparer.OrdinalIgnoreCase);
  /// <summary>
  /// Set order isn't fixed, so the listed order may differ from the config's.
  /// </summary>
  public static string FormatList(IEnumerable<string> names) => string.Join(", ", names);
}

// The mod's config entries, and the rules in force.

internal static class Settings
{
  public static ConfigEntry<ToolCategories> Categories;
  public static ConfigEntry<string> OnlyAllow;
  public static ConfigEntry<string> Exclude;

  public static event Action RulesChanged;

  public static void Bind(ConfigFile config)
  {
    Categories = config.Bind("Tools", "Categories",
      ToolCategories.Building | ToolCategories.Butchering | ToolCategories.Harvesting | ToolCategories.Fishing,
      "Kinds of tools the hammer can become. Building: anything with a build menu (hoe, cultivator, tools from other mods). Butchering: butcher knife. Harvesting: scythe. Fishing: fishing rod. Logging: one-handed axes. Mining: pickaxes. " +
      "The hammer itself is always available. In multiplayer the server's setting is used when the server runs this mod.");
    OnlyAllow = config.Bind("Tools", "OnlyAllow", "",
      "Comma-separated internal item names (e.g. AxeJotunBane, FishingRod). When set, only these tools are available " +
      "and Categories is ignored. The nail_tools console command lists the names. " +
      "In multiplayer the server's setting is used when the server runs this mod.");
    Exclude = config.Bind("Tools", "Exclude", "",
      "Comma-separated internal item names that are never available, even if their category is enabled. " +
      "In multiplayer the server's setting is used when the server runs this mod.");

    // Any entry change drops the cached rules, sends them to peers if this is the server, and
    // tells listeners.
    Categories.SettingChanged += (_, __) => OnLocalChanged();
    OnlyAllow.SettingChanged += (_, __) => OnLocalChanged();
    Exclude.SettingChanged += (_, __) => OnLocalChanged();
  }

  // The config's own rules, cached until one of its entries changes.
  static Rules s_local;

  public static Rules Local
  {
    get
    {
      // Rebuilt lazily after OnLocalChanged clears it.
      s_local ??= new Rules
      {
        Categories = Categories.Value,
        OnlyAllow = Rules.ParseList(OnlyAllow.Value),
        Exclude = Rules.ParseList(Exclude.Value),
      };
      return s_local;
    }
  }

  // What the game enforces: the server's, when it sent any, otherwise the local config's.

  public static Rules Active => ConfigSync.Remote ?? Local;

  private static void OnLocalChanged()
  {
    s_local = null;
    ConfigSync.Broadcast();
    NotifyRulesChanged();
  }

  public static void NotifyRulesChanged() => RulesChanged?.Invoke();
}
