using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace ValheimMods.Shared;

internal static class PatchGuard
{
    /// <summary>
    /// Swallows an exception thrown from a patch, reporting it once per feature. Only exceptions whose stack reaches this
    /// assembly are claimed as ours; ones with no managed frames can belong to anyone, so those pass through untouched.
    /// </summary>
    public static Exception? Contain(Exception? exception, string feature)
    {
        if (exception == null || !FromThisMod(exception))
        {
            return exception;
        }

        // The first error in each feature is logged and shown; later ones are swallowed silently.
        if (s_reported.Add(feature))
        {
            ModInfo.Log.LogError($"Error in {feature} (further errors there aren't logged): {exception}");
            PlayerNotice.Show($"{ModInfo.Name}: {feature} hit an error and may not work until the game restarts. Details are in BepInEx/LogOutput.log.");
        }

        // Null tells the caller the exception has been handled.
        return null;
    }

    private static bool FromThisMod(Exception exception)
    {
        Assembly own = typeof(PatchGuard).Assembly;
        // Inner exceptions are walked too, so an error wrapped by other code still counts as this
        // mod's.
        for (Exception? e = exception; e != null; e = e.InnerException)
        {
            // No file info is asked for; only the declaring assembly of each frame is used.
            StackFrame[] frames = new StackTrace(e, false).GetFrames() ?? [];
            foreach (StackFrame frame in frames)
            {
                if (frame.GetMethod()?.DeclaringType?.Assembly == own)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static readonly HashSet<string> s_reported = [];
}
