using System.Reflection;
using BepInEx.Logging;

namespace ValheimMods.Shared;

/// <summary>Per-mod identity, resolved at runtime from the plugin's own assembly; the only place Shared code is allowed
/// to know which mod it's running inside.</summary>
internal static class ModInfo
{
    private static ManualLogSource? s_log;

    /// <summary>
    /// Created on first use, so the log source takes the assembly name.
    /// </summary>
    public static ManualLogSource Log => s_log ??= BepInEx.Logging.Logger.CreateLogSource(Name);

    public static readonly string Name = typeof(ModInfo).Assembly.GetName().Name;

    /// <summary>
    /// The informational version is preferred; otherwise the three-part assembly version, e.g.
    /// 1.0.3.
    /// </summary>
    public static readonly string Version = typeof(ModInfo).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                                            ?? typeof(ModInfo).Assembly.GetName().Version.ToString(3);
}
