/*
 * Counts the errors reported for one feature run by a Unity Behaviour, logging only the first in
 * full, and on the tenth report disables that Behaviour and tells the player.
 */
using System;
using UnityEngine;

namespace ValheimMods.Shared;

// The first error is logged in full; after the tenth the feature turns itself off until the game restarts.
internal sealed class FrameGuard
{
    private const int MaxErrors = 10;
    private readonly Behaviour m_owner;
    private readonly string m_feature;
    private int m_errors;

    public FrameGuard(Behaviour owner, string feature)
    {
        m_owner = owner;
        m_feature = feature;
    }

    public void Report(Exception e)
    {
        m_errors++;
        if (m_errors == 1) ModInfo.Log.LogError($"Error in {m_feature}: {e}");
        // Reports two to nine are only counted; on the tenth, m_errors is 10, which is not below
        // MaxErrors, so the code goes on to disable.
        if (m_errors < MaxErrors) return;

        // A disabled Behaviour no longer gets Update calls from Unity, which stops the failing
        // work.
        m_owner.enabled = false;
        string notice = $"{ModInfo.Name}: {m_feature} kept failing and is off until the game restarts. "
                      + $"Details are in BepInEx/LogOutput.log.";
        ModInfo.Log.LogError(notice);
        PlayerNotice.Show(notice);
    }
}
