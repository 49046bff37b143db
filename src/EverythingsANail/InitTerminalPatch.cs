using HarmonyLib;

namespace EverythingsANail;

// The console is ready to take commands once its own setup has run.
[HarmonyPatch(typeof(Terminal), nameof(Terminal.InitTerminal))]
internal static class InitTerminalPatch
{
  /// <summary>
  /// Runs on every terminal setup, so the command is registered each time a console is built.
  /// </summary>
  private static void Postfix() => Commands.Register();
}
