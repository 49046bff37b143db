/*
 * Queues messages for the player and shows them in the top-left HUD and the console once a local
 * player and the message HUD exist, using one hidden object created on the first Show.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValheimMods.Shared;

internal sealed class PlayerNotice : MonoBehaviour
{
    private readonly List<string> m_pending = new();
    private static PlayerNotice? s_instance;

    public static void Show(string message)
    {
        if (!s_instance)
        {
            var host = new GameObject($"{ModInfo.Name}.PlayerNotice");
            // Keeps the host across scene loads so that queued messages survive until the player
            // is in game.
            DontDestroyOnLoad(host);
            s_instance = host.AddComponent<PlayerNotice>();
        }

        s_instance.m_pending.Add(message);
    }

    private void Update()
    {
        // Messages stay queued until both exist, so a notice raised at startup appears after the
        // player spawns.
        if (m_pending.Count == 0 || !Player.m_localPlayer || !MessageHud.instance) return;

        try
        {
            foreach (string message in m_pending) Send(message);
        }
        catch (System.Exception e)
        {
            ModInfo.Log.LogWarning($"Couldn't show a message in game: {e.Message}");
        }

        // The queue is emptied even if sending threw, so nothing is retried on the next frame.
        m_pending.Clear();
    }

    private static void Send(string message)
    {
        Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, message, 0, null);
        if (Console.instance) Console.instance.Print(message);
    }
}
