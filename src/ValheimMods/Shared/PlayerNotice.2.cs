using System.Collections.Generic;
using UnityEngine;

namespace ValheimMods.Shared;

/// <summary>
/// MessageHud only exists once a world is loaded, so a failure reported at startup has to wait until there is a player
/// and a message HUD to show it.
/// </summary>
internal sealed class PlayerNotice : MonoBehaviour
{
    private static PlayerNotice? s_instance;

    public static void Show(string message)
    {
        // The host object is created on first use and kept across scene loads, so messages queued
        // at startup survive into a world.
        if (!s_instance)
        {
            var host = new GameObject($"{ModInfo.Name}.PlayerNotice");
            DontDestroyOnLoad(host);
            s_instance = host.AddComponent<PlayerNotice>();
        }

        s_instance.m_pending.Add(message);
    }

    private readonly List<string> m_pending = [];

    private void Update()
    {
        // Waits until both a local player and the HUD exist.
        if (m_pending.Count == 0 || !Player.m_localPlayer || !MessageHud.instance)
        {
            return;
        }

        try
        {
            foreach (var message in m_pending)
            {
                Send(message);
            }
        }
        catch (System.Exception exception)
        {
            ModInfo.Log.LogWarning($"Couldn't show a message in game: {exception.Message}");
        }

        // Cleared even after a failure, so one bad message isn't retried every frame.
        m_pending.Clear();
    }

    private static void Send(string message)
    {
        Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, message);
        if (Console.instance)
        {
            Console.instance.Print(message);
        }
    }
}
