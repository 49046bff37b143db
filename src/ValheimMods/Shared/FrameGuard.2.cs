using System;
using UnityEngine;

namespace ValheimMods.Shared;

/// <summary>
/// Counts a feature's errors: the first is logged, and after too many the owner is switched off and the player told.
/// Each feature gets its own instance, so one broken feature can't disable anything else.
/// </summary>
internal sealed class FrameGuard(Behaviour owner, string feature)
{
    private const int MaxErrors = 10;

    private readonly Behaviour m_owner = owner;
    private readonly string m_feature = feature;
    private int m_errors;

    public void Report(Exception exception)
    {
        // The count never resets, so ten errors over a whole session also switch the owner off.
        m_errors++;
        if (m_errors == 1)
        {
            // Only the first error is logged so a failure repeating every frame can't flood the
            // log.
            ModInfo.Log.LogError($"Error in {m_feature}: {exception}");
        }

        if (m_errors < MaxErrors)
        {
            return;
        }

        // Runs again on every report past the limit, so the message is repeated each time.
        m_owner.enabled = false;
        var message = $"{ModInfo.Name}: {m_feature} kept failing and is off until the game restarts. Details are in BepInEx/LogOutput.log.";
        ModInfo.Log.LogError(message);
        PlayerNotice.Show(message);
    }
}
