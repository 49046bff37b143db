/*
 * Binds the four config entries and turns three of them into a cached Rules object, which Active
 * returns unless ConfigSync holds remote rules. A change to Categories, OnlyAllow or Exclude drops
 * the cached Rules, broadcasts through ConfigSync and raises RulesChanged. A change to
 * OtherHammers goes to Hammers instead and also raises RulesChanged, because it changes which
 * items count as hammers but not the Rules. Bind must run before Local or Active is read, because
 * Local reads the entries' values.
 */
using System;
using BepInEx.Configuration;

namespace EverythingsANail
{
    // All of the mod's configuration, and how it's read. Everything goes through Settings.Active,
    // which in multiplayer is whatever the host's config says (see ConfigSync).
    internal static class Settings
    {
        /// <summary>
        /// These stay null until Bind assigns them, so anything that reads them, Local included,
        /// has to come after Bind.
        /// </summary>
        public static ConfigEntry<ToolCategories> Categories;
        public static ConfigEntry<string> OnlyAllow;
        public static ConfigEntry<string> Exclude;
        public static ConfigEntry<string> OtherHammers;

        /// <summary>
        /// Cache behind Local. Null means it is rebuilt from the current entry values on the next
        /// read.
        /// </summary>
        private static Rules s_local;

        // Fires when the rules or the "tools behave like the hammer" set change.
        public static event Action RulesChanged;

        public static void Bind(ConfigFile config)
        {
            // The default turns on every category except Logging and Mining, so axes and pickaxes
            // are off unless the player enables them.
            Categories = config.Bind(
                "Tools", "Categories",
                ToolCategories.Building | ToolCategories.Butchering | ToolCategories.Harvesting
                    | ToolCategories.Fishing | ToolCategories.Snow,
                "Kinds of tools the hammer can become. Building: anything with a build menu (hoe, " +
                "cultivator, tools from other mods). Butchering: butcher knife. Harvesting: scythe. " +
                "Fishing: fishing rod. Logging: one-handed axes. Mining: pickaxes. Snow: the snow shovel " +
                "(clears deep snow in the Deep North). The hammer itself is always available. In " +
                "multiplayer the server's setting is used when the server runs this mod.");
            OnlyAllow = config.Bind(
                "Tools", "OnlyAllow", "",
                "Comma-separated internal item names (e.g. AxeJotunBane, FishingRod). When set, only " +
                "these tools are available and Categories is ignored. The nail_tools console command " +
                "lists the names. In multiplayer the server's setting is used when the server runs this mod.");
            Exclude = config.Bind(
                "Tools", "Exclude", "",
                "Comma-separated internal item names that are never available, even if their category is " +
                "enabled. In multiplayer the server's setting is used when the server runs this mod.");
            OtherHammers = config.Bind(
                "Tools", "OtherHammers", "",
                "Comma-separated internal item names of items that work like the hammer: the radial key " +
                "opens the tool menu while one is equipped, and it can become any available tool. For " +
                "other mods' hammers (e.g. RTFMB_Cawnstructor). The game's hammer always works. Applies to " +
                "you only; the server doesn't enforce it.");

            // Each handler clears s_local, so the next read of Local parses the new strings.
            // Without the reset, Local would keep returning the old rules.
            Categories.SettingChanged += (_, _) => OnLocalChanged();
            OnlyAllow.SettingChanged += (_, _) => OnLocalChanged();
            Exclude.SettingChanged += (_, _) => OnLocalChanged();
            // OtherHammers isn't part of Rules and isn't broadcast. Hammers is updated before
            // listeners are told, so they already see the new set.
            OtherHammers.SettingChanged += (_, _) =>
            {
                Hammers.OnSettingChanged();
                NotifyRulesChanged();
            };
        }

        // The rules from our own config, rebuilt after a change.
        public static Rules Local
        {
            get
            {
                // Built lazily on the first read after a change, so the list strings are parsed
                // once per change rather than on every IsAllowed call.
                s_local ??= new Rules
                {
                    Categories = Categories.Value,
                    OnlyAllow = Rules.ParseList(OnlyAllow.Value),
                    Exclude = Rules.ParseList(Exclude.Value)
                };
                return s_local;
            }
        }

        // The rules in effect: the remote ones when there are any, otherwise our own.
        public static Rules Active => ConfigSync.Remote ?? Local;

        /// <summary>
        /// The cache is cleared before Broadcast and the event run, so anything they reach that
        /// reads Local gets the new values.
        /// </summary>
        private static void OnLocalChanged()
        {
            s_local = null;
            ConfigSync.Broadcast();
            NotifyRulesChanged();
        }

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        public static void NotifyRulesChanged() => RulesChanged?.Invoke();
    }
}
