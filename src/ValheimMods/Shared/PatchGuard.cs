/*
 * Decides whether a caught exception came from this mod's code: if so, it is logged and the player
 * told once per feature, and null is returned so the caller can drop it; any other exception is
 * returned unchanged for the caller to pass on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace ValheimMods.Shared;

// An exception thrown from this mod's code is logged once per feature and swallowed; any other passes through.
internal static class PatchGuard
{
    private static readonly HashSet<string> s_reported = new();

    public static Exception? Contain(Exception? exception, string feature)
    {
        if (exception is null || !FromThisMod(exception)) return exception;

        // Add returns false for a feature already reported, so later errors there are swallowed
        // without a log or a notice.
        if (s_reported.Add(feature))
        {
            ModInfo.Log.LogError($"Error in {feature} (further errors there aren't logged): {exception}");
            PlayerNotice.Show($"{ModInfo.Name}: {feature} hit an error and may not work until the game restarts. "
                            + "Details are in BepInEx/LogOutput.log.");
        }

        return null;
    }

    private static bool FromThisMod(Exception exception)
    {
        Assembly own = typeof(PatchGuard).Assembly;
        // Inner exceptions are walked too, so an error from this assembly that was wrapped by
        // other code still counts.
        for (Exception? current = exception; current is not null; current = current.InnerException)
        {
            // GetFrames can give null, in which case no frames are checked; a frame whose method
            // has no declaring type never matches.
            foreach (StackFrame frame in new StackTrace(current, false).GetFrames() ?? Array.Empty<StackFrame>())
            {
                if (frame.GetMethod()?.DeclaringType?.Assembly == own) return true;
            }
        }

        return false;
    }
}
