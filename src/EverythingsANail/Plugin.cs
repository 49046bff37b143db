/*
 * Binds the settings and config sync, subscribes tool revalidation to rule changes, applies the
 * Harmony patches, then watches the config file. File events only set a flag. Update turns that
 * flag into a reload one second later on the main thread, and tries again a second after an IO
 * error.
 */
using System.IO;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using ValheimMods.Shared;

namespace EverythingsANail
{
    /// <summary>
    /// A tool switcher: equipping the hammer makes it work as the selected tool without the game
    /// replacing the hammer, so it keeps its upgrades and durability. Mods can register hammers of
    /// their own, see <see cref="Api.RegisterHammer"/>. In multiplayer the server's rules are sent to
    /// each client.
    /// </summary>
    [BepInDependency(VoxheimCompat.Guid, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Static so that other classes can log. It stays null until Awake runs.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource? Log;

        private float m_reloadAt = -1f;
        private FileSystemWatcher? m_watcher;
        /// <summary>
        /// Set from the watcher's event threads and read in Update, which is why it is volatile.
        /// </summary>
        private volatile bool m_configFileChanged;

        private void Awake()
        {
            Log = Logger;
            Settings.Bind(Config);
            ConfigSync.Init(Logger);
            Settings.RulesChanged += ToolSwitcher.Revalidate;

            Harmony harmony = new Harmony(MyPluginInfo.PLUGIN_GUID);
            // If patching fails, the compatibility patches and the file watcher are skipped as
            // well.
            if (!SafePatching.PatchAll(harmony, Logger)) return;
            VoxheimCompat.Apply(harmony, Logger);
            WatchConfigFile();

            Logger.LogInfo(ModInfo.Name + " " + ModInfo.Version + " loaded");
        }

        private void WatchConfigFile()
        {
            // Editors that write atomically rename a temporary file over the real one, so the watcher
            // has to ask for renames as well as content changes.
            string path = Config.ConfigFilePath;
            m_watcher = new FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path))
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size,
            };
            m_watcher.Changed += (_, __) => m_configFileChanged = true;
            m_watcher.Created += (_, __) => m_configFileChanged = true;
            m_watcher.Renamed += (_, __) => m_configFileChanged = true;
            m_watcher.EnableRaisingEvents = true;
        }

        private void Update()
        {
            // Each new file event pushes the reload back to one second after it, so a burst of
            // writes causes a single reload.
            if (m_configFileChanged)
            {
                m_configFileChanged = false;
                m_reloadAt = Time.unscaledTime + 1f;
            }

            // A value of -1 means no reload is pending.
            if (m_reloadAt < 0f || Time.unscaledTime < m_reloadAt) return;
            m_reloadAt = -1f;
            try
            {
                // If the file is missing at this moment, nothing is reloaded and no retry is
                // scheduled.
                if (File.Exists(Config.ConfigFilePath)) Config.Reload();
            }
            catch (IOException e)
            {
                Logger.LogWarning("Couldn't reload the config file yet: " + e.Message);
                // An IO error schedules another attempt one second later.
                m_reloadAt = Time.unscaledTime + 1f;
            }
        }

        private void OnDestroy() => m_watcher?.Dispose();
    }
}
