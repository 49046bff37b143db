/*
 * Reads BepInEx keyboard shortcuts through the game's input wrapper: Pressed matches an exact
 * combination on the frame its main key goes down, Held checks a combination continuously, and
 * IsTyping tells callers when to ignore keys.
 */
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace ValheimMods.Shared;

// Any one of these held beyond the shortcut's own modifiers means the exact combination isn't pressed.
internal static class Hotkeys
{
    private static readonly KeyCode[] s_modifierKeys =
    {
        KeyCode.LeftControl, KeyCode.RightControl,
        KeyCode.LeftShift, KeyCode.RightShift,
        KeyCode.LeftAlt, KeyCode.RightAlt,
        KeyCode.LeftCommand, KeyCode.RightCommand,
    };

    public static bool Pressed(ConfigEntry<KeyboardShortcut> entry)
    {
        KeyboardShortcut shortcut = entry.Value;
        // An unset shortcut, with MainKey None, never fires; GetKeyDown is true only on the frame
        // the key goes down.
        if (shortcut.MainKey == default(KeyCode) || !ZInput.GetKeyDown(shortcut.MainKey)) return false;

        var modifiers = shortcut.Modifiers.ToList();
        // For a Ctrl+Z shortcut, holding LeftControl with LeftShift gives false, because LeftShift
        // is held but isn't among its modifiers.
        return modifiers.All(key => ZInput.GetKey(key))
            && !s_modifierKeys.Any(key => !modifiers.Contains(key) && ZInput.GetKey(key));
    }

    public static bool Held(ConfigEntry<KeyboardShortcut> entry)
    {
        KeyboardShortcut shortcut = entry.Value;
        // Unlike Pressed, this ignores extra modifiers and stays true every frame the keys are
        // down.
        return shortcut.MainKey != default(KeyCode) && ZInput.GetKey(shortcut.MainKey) && shortcut.Modifiers.All(key => ZInput.GetKey(key));
    }

    // True while the player is typing somewhere, so a key press there isn't taken as a shortcut.
    public static bool IsTyping() => Console.IsVisible() || TextInput.IsVisible() || Menu.IsVisible()
        || Minimap.InTextInput() || Chat.instance && Chat.instance.HasFocus();
}
