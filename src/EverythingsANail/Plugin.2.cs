using System.IO;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using ValheimMods.Shared;

namespace EverythingsANail;

[BepInPlugin("ralletro.EverythingsANail", "EverythingsANail", "1.0.3")]
public class Plugin : BaseUnityPlugin
{
  internal static BepInEx.Logging.ManualLogSource Log;

  private FileSystemWatcher m_watcher;
  private volatile bool m_configFileChanged;
  private float m_reloadAt = -1f;

  private void Awake()
  {
    Log = Logger;
    Settings.Bind(Config);
    ConfigSync.Init(Logger);
    // Subscribed before patching so rule changes during startup already reach the switcher.
    Settings.RulesChanged += ToolSwitcher.Revalidate;
    // On a failed patch the config watcher is never started.
    if (!SafePatching.PatchAll(new Harmony("ralletro.EverythingsANail"), Logger)) return; // see SafePatching for what's isolated
    WatchConfigFile();
    Logger.LogInfo($"{ModInfo.Name} {ModInfo.Version} loaded");
  }

  private void WatchConfigFile()
  {
    var file = Config.ConfigFilePath;
    m_watcher = new FileSystemWatcher(Path.GetDirectoryName(file), Path.GetFileName(file))
    {
      NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size,
    };
    // Only sets a flag; these handlers run on the watcher's thread and must not touch Unity or the
    // config.
    m_watcher.Changed += (_, __) => m_configFileChanged = true;
    m_watcher.Created += (_, __) => m_configFileChanged = true;
    m_watcher.Renamed += (_, __) => m_configFileChanged = true;
    m_watcher.EnableRaisingEvents = true;
  }

  // The watcher runs on another thread; the reload happens here (and is deferred a second once the file stops
  // changing, since editors write in more than one step), where ConfigFile and its bindings may be touched safely.
  private void Update()
  {
    if (m_configFileChanged)
    {
      m_configFileChanged = false;
      // Each new change pushes the reload a second further, so a burst of writes gives one reload.
      m_reloadAt = Time.unscaledTime + 1f;
    }

    if (m_reloadAt >= 0f && Time.unscaledTime >= m_reloadAt)
    {
      m_reloadAt = -1f;
      try
      {
        // A missing file, e.g. mid-rename, skips this reload; the next file event schedules
        // another.
        if (File.Exists(Config.ConfigFilePath)) Config.Reload();
      }
      catch (IOException e)
      {
        Logger.LogWarning("Couldn't reload the config file yet: " + e.Message);
        // Retried a second later, since another process may still hold the file.
        m_reloadAt = Time.unscaledTime + 1f;
      }
    }
  }

  private void OnDestroy() => m_watcher?.Dispose();
}
