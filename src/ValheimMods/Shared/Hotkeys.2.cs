using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace ValheimMods.Shared;

/// <summary>
/// Keyboard hotkeys from BepInEx shortcuts, read through ZInput. <see cref="Pressed"/> is the edge version (once per press), for actions.
/// </summary>
internal static class Hotkeys
{
    /// <summary>True while the console, a text field, the menu, a map pin name or the chat has the keyboard.</summary>
    public static bool IsTyping() => Console.IsVisible() || TextInput.IsVisible() || Menu.IsVisible() || Minimap.InTextInput()
                                     || Chat.instance && Chat.instance.HasFocus();

    /// <summary>The main key went down this frame with exactly the shortcut's modifiers held.</summary>
    public static bool Pressed(ConfigEntry<KeyboardShortcut> entry)
    {
        KeyboardShortcut shortcut = entry.Value;
        // An unbound shortcut never fires.
        if (shortcut.MainKey == KeyCode.None || !ZInput.GetKeyDown(shortcut.MainKey, false))
        {
            return false;
        }

        List<KeyCode> modifiers = shortcut.Modifiers.ToList();
        // Modifiers must match exactly: Ctrl+K does not fire for Ctrl+Shift+K, nor for K with Ctrl
        // held when none is configured.
        return modifiers.All(key => ZInput.GetKey(key, false))
               && !s_modifierKeys.Any(key => !modifiers.Contains(key) && ZInput.GetKey(key, false));
    }

    /// <summary>Whether the main key and all of its modifiers are down right now.</summary>
    public static bool Held(ConfigEntry<KeyboardShortcut> entry)
    {
        KeyboardShortcut shortcut = entry.Value;
        // Unlike Pressed, extra modifiers held alongside still count.
        return shortcut.MainKey != KeyCode.None
               && ZInput.GetKey(shortcut.MainKey, false)
               && shortcut.Modifiers.All(key => ZInput.GetKey(key, false));
    }

    private static readonly KeyCode[] s_modifierKeys =
    [
        KeyCode.LeftShift, KeyCode.RightShift, KeyCode.LeftControl, KeyCode.RightControl,
        KeyCode.LeftAlt, KeyCode.RightAlt, KeyCode.LeftCommand, KeyCode.RightCommand,
    ];
}
