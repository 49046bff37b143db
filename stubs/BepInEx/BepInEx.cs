// Stand-in for the BepInEx mod loader: plugin attributes, the plugin base class, paths, log sources
// (console and BepInEx/LogOutput.log), and the chainloader's own work (find the plugin classes of
// the given assemblies, fill PluginInfos, create each plugin on a GameObject so that Awake runs).
// Not the real loader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2,
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public static class Paths
    {
        // The folder the plugins' .cfg files live in; the host sets it.
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>()
                ?? throw new InvalidOperationException(GetType().Name + " has no BepInPlugin attribute");
            Logger = Logging.Logger.CreateLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), metadata);
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }

    public sealed class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; } = null!;
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        // Loads the plugin classes of the assemblies in the order given: every one is listed in
        // PluginInfos first, then each is created on a GameObject of its own.
        public static void Load(params Assembly[] assemblies)
        {
            var plugins = assemblies
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => typeof(BaseUnityPlugin).IsAssignableFrom(type) && !type.IsAbstract)
                .Select(type => (Type: type, Info: new PluginInfo { Metadata = type.GetCustomAttribute<BepInPlugin>() }))
                .Where(plugin => plugin.Info.Metadata != null)
                .ToList();
            foreach (var plugin in plugins) PluginInfos[plugin.Info.Metadata.GUID] = plugin.Info;
            foreach (var plugin in plugins)
            {
                var host = new GameObject(plugin.Info.Metadata.Name);
                UnityEngine.Object.DontDestroyOnLoad(host);
                host.AddComponent(plugin.Type);
            }
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        // Each line goes to the console and, as the loader's does, to LogOutput.log in the BepInEx folder.
        private void Log(string level, object data)
        {
            string line = $"[{level}: {SourceName}] {data}";
            System.Console.WriteLine(line);
            string folder = Path.GetDirectoryName(Paths.ConfigPath)!;
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "LogOutput.log"), line + Environment.NewLine);
        }
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}

namespace HarmonyLib
{
    // The loader's HarmonyX has UnpatchSelf; Lib.Harmony has UnpatchAll(id), which does the same.
    public static class HarmonyUnpatchSelf
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
