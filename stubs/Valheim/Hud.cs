// Stand-in for the game's HUD and input: the radial menu, its key hints, the message HUD, the
// console, ZInput's buttons and keys (pressed and released by the host, frame by frame) and
// Localization's English. Prints to standard output instead of drawing; not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Valheim.UI;

public class Hud : MonoBehaviour
{
    public static Hud? instance;

    public RadialBase m_radialMenu = null!;
    public KeyHintsRadial m_radialHints = null!;
    public bool m_pieceSelectionVisible;

    private void Awake()
    {
        instance = this;
        m_radialMenu = new GameObject("Radial").AddComponent<RadialBase>();
        m_radialHints = new GameObject("KeyHintsRadial").AddComponent<KeyHintsRadial>();
    }

    public static bool InRadial() => instance && instance!.m_radialMenu.Active;

    public static bool IsPieceSelectionVisible() => instance && instance!.m_pieceSelectionVisible;
}

// The key hints under the radial: the drop hints are shown whenever a radial config opens.
public class KeyHintsRadial : MonoBehaviour
{
    public Image m_gamepadDrop = null!, m_gamepadDropMulti = null!;
    public GameObject m_kbDrop = null!, m_kbDropMulti = null!;

    private void Awake()
    {
        m_gamepadDrop = new GameObject("gamepadDrop").AddComponent<Image>();
        m_gamepadDropMulti = new GameObject("gamepadDropMulti").AddComponent<Image>();
        m_kbDrop = new GameObject("kbDrop");
        m_kbDropMulti = new GameObject("kbDropMulti");
    }

    public bool DropHintsShown => m_gamepadDrop.gameObject.activeSelf || m_gamepadDropMulti.gameObject.activeSelf || m_kbDrop.activeSelf || m_kbDropMulti.activeSelf;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRadialHints(RadialBase radial)
    {
        m_gamepadDrop.gameObject.SetActive(true);
        m_gamepadDropMulti.gameObject.SetActive(true);
        m_kbDrop.SetActive(true);
        m_kbDropMulti.SetActive(true);
    }
}

public static class PlayerController
{
    public static float m_takeInputDelay;

    public static void SetTakeInputDelay(float delay) => m_takeInputDelay = delay;
}

public class MessageHud : MonoBehaviour
{
    public static MessageHud? instance;

    public enum MessageType { TopLeft = 1, Center = 2 }

    private void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text) => System.Console.WriteLine($"[Message {type}] {text}");
}

public class Terminal : MonoBehaviour
{
    private static readonly Dictionary<string, ConsoleCommand> s_commands = new Dictionary<string, ConsoleCommand>();

    public delegate void ConsoleEvent(ConsoleEventArgs args);

    /// <summary>
    /// This stub's arguments carry only the terminal. The game's ConsoleEventArgs also carries the
    /// words of the line (Args) and the whole line (FullLine), so a command written against this
    /// stub cannot read any argument typed after its name.
    /// </summary>
    public class ConsoleEventArgs
    {
        public ConsoleEventArgs(Terminal context) => Context = context;

        public Terminal Context { get; }
    }

    public class ConsoleCommand
    {
        /// <summary>
        /// The game's constructor also takes optional flags such as isCheat. This stub has none of
        /// them, so every command registered here runs whether or not cheats are on. A later
        /// command with the same lowercase name replaces the earlier one in the shared table.
        /// </summary>
        public ConsoleCommand(string command, string description, ConsoleEvent action)
        {
            Command = command;
            Description = description;
            Action = action;
            s_commands[command.ToLowerInvariant()] = this;
        }

        public string Command { get; }
        public string Description { get; }
        public ConsoleEvent Action { get; }
    }

    // The game's own commands.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitTerminal()
    {
        new ConsoleCommand("help", "Shows the commands", args =>
        {
            foreach (ConsoleCommand command in s_commands.Values.OrderBy(c => c.Command)) args.Context.AddString(command.Command + " - " + command.Description);
        });
    }

    // Runs the command the line names.
    public void TryRunCommand(string line)
    {
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        if (s_commands.TryGetValue(words[0].ToLowerInvariant(), out ConsoleCommand command)) command.Action(new ConsoleEventArgs(this));
        else AddString("Unknown command " + words[0]);
    }

    public void AddString(string text) => System.Console.WriteLine(text);
}

public class Console : Terminal
{
    public static Console? instance;
    public bool m_visible;

    private void Awake()
    {
        instance = this;
        InitTerminal();
    }

    public static bool IsVisible() => instance && instance!.m_visible;

    public void Print(string text) => AddString(text);
}

public class Chat : Terminal
{
    public static Chat? instance;
    public bool m_hasFocus;

    private void Awake() => instance = this;

    public bool HasFocus() => m_hasFocus;
}

public static class Menu
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public static class Minimap
{
    public static bool m_inTextInput;

    public static bool InTextInput() => m_inTextInput;
}

public static class TextInput
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

// Buttons and keys as the host presses and releases them: a press is seen as "down" on the next
// frame that runs, a release as "up" on the next frame after it.
public static class ZInput
{
    private sealed class State
    {
        public bool Held;
        public int DownFrame = -1, UpFrame = -1;
        public float DownTime;
    }

    private static readonly Dictionary<string, State> s_buttons = new Dictionary<string, State>();
    private static readonly Dictionary<KeyCode, State> s_keys = new Dictionary<KeyCode, State>();

    // The keyboard key each button is bound to, as Localization's $KEY_ tokens show it.
    public static readonly Dictionary<string, string> m_bindings = new Dictionary<string, string> { { "OpenRadial", "T" } };

    public static void PressButton(string name) => Press(Get(s_buttons, name));
    public static void ReleaseButton(string name) => Release(Get(s_buttons, name));

    public static bool GetButtonDown(string name) => IsDown(Get(s_buttons, name));
    public static bool GetButton(string name) => Get(s_buttons, name).Held;
    public static bool GetButtonUp(string name) => Get(s_buttons, name).UpFrame == FrameLoop.FrameCount;
    public static float GetButtonPressedTimer(string name) => Get(s_buttons, name) is { Held: true } state ? Time.unscaledTime - state.DownTime : 0f;
    public static bool GetKey(KeyCode key, bool logWarning = true) => Get(s_keys, key).Held;
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => IsDown(Get(s_keys, key));

    private static void Press(State state)
    {
        state.Held = true;
        state.DownFrame = FrameLoop.FrameCount + 1;
        state.DownTime = Time.unscaledTime;
    }

    private static void Release(State state)
    {
        state.Held = false;
        state.UpFrame = FrameLoop.FrameCount + 1;
    }

    private static bool IsDown(State state) => state.Held && state.DownFrame == FrameLoop.FrameCount;

    private static State Get<TKey>(Dictionary<TKey, State> states, TKey key)
    {
        if (!states.TryGetValue(key, out State state)) states[key] = state = new State();
        return state;
    }
}

public class Localization
{
    public static Localization instance { get; } = new Localization();

    private static readonly Dictionary<string, string> s_english = new Dictionary<string, string>
    {
        { "item_hammer", "Hammer" }, { "item_hoe", "Hoe" }, { "item_cultivator", "Cultivator" },
        { "item_knife_butcher", "Butcher knife" }, { "item_scythe", "Scythe" }, { "item_fishingrod", "Fishing rod" },
        { "item_axe_stone", "Stone axe" }, { "item_axe_bronze", "Bronze axe" }, { "item_battleaxe", "Battleaxe" },
        { "item_pickaxe_antler", "Antler pickaxe" }, { "item_pickaxe_iron", "Iron pickaxe" },
        { "item_shovel_snow", "Snow shovel" }, { "item_sword_iron", "Iron sword" }, { "item_feast_platter", "Feast platter" },
    };

    // Each $token in English; $KEY_<button> is the key bound to that button. Unknown tokens stay.
    public string Localize(string text) => Regex.Replace(text ?? "", @"\$(\w+)", match =>
    {
        string token = match.Groups[1].Value;
        if (token.StartsWith("KEY_")) return ZInput.m_bindings.TryGetValue(token.Substring(4), out string key) ? key : match.Value;
        return s_english.TryGetValue(token, out string english) ? english : match.Value;
    });
}
