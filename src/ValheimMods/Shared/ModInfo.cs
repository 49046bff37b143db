/*
 * Gives the shared helpers the mod's name and version, both read from its assembly, and one log
 * source named after it.
 */
using System.Reflection;
using BepInEx.Logging;

namespace ValheimMods.Shared;

internal static class ModInfo
{
    public static readonly string Name = typeof(ModInfo).Assembly.GetName().Name;

    /// <summary>
    /// The informational version is preferred; otherwise the assembly version is cut to three
    /// parts, for example 1.2.0.
    /// </summary>
    public static readonly string Version = typeof(ModInfo).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                                         ?? typeof(ModInfo).Assembly.GetName().Version.ToString(3);

    private static ManualLogSource? s_log;
    /// <summary>
    /// Created on first use and reused afterwards.
    /// </summary>
    public static ManualLogSource Log => s_log ??= BepInEx.Logging.Logger.CreateLogSource(Name);
}
