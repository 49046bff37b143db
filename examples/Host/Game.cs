// The host's part: as the mod loader, it loads the plugin through the stand-in chainloader with the
// config under the given folder; as the game, it builds a small world (item database, HUD, console,
// the local player with nothing) and feeds it the player's input, one word a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Valheim.UI;

namespace Host;

/// <summary>
/// Start or StartServer must run first: they load the plugin and create the objects that the other
/// methods reach through Hud.instance, ObjectDB.instance and Console.instance.
/// </summary>
public sealed class Game
{
    /// <summary>
    /// Carries the word attack over to the next line of input.
    /// </summary>
    private bool m_nextInAttack;

    /// <summary>
    /// Stays null after StartServer alone; NewPlayer replaces it with a new player rather than
    /// reusing the old one.
    /// </summary>
    public Player Player { get; private set; } = null!;

    /// <summary>
    /// Load runs first, so the plugin exists before the HUD, console and player are made; the
    /// closing Frame gives every component one Update before any input arrives.
    /// </summary>
    public void Start(string folder, bool voxheim = false)
    {
        Load(folder, voxheim);
        new GameObject("Hud").AddComponent<Hud>();
        new GameObject("MessageHud").AddComponent<MessageHud>();
        new GameObject("Console").AddComponent<global::Console>();
        NewPlayer();
        Frame();
    }

    // A dedicated server: no player, no HUD; it listens on 127.0.0.1:port.
    public void StartServer(string folder, int port, bool voxheim = false)
    {
        Load(folder, voxheim);
        new GameObject("Console").AddComponent<global::Console>();
        Print("Server listening on 127.0.0.1:" + new GameObject("ZNet").AddComponent<ZNet>().StartServer(port));
    }

    // The player's session joins the server on 127.0.0.1:port, and the world loads for a moment.
    public void Connect(int port)
    {
        ZNet net = new GameObject("ZNet").AddComponent<ZNet>();
        try { net.Connect(port); }
        catch (System.Net.Sockets.SocketException e)
        {
            Print(e.Message);
            return;
        }
        // Waits in frames of about 20 ms, so components keep updating, until m_connected is set or
        // 10 real seconds pass; then 0.2 seconds more of frames run either way before the result
        // prints.
        DateTime until = DateTime.UtcNow.AddSeconds(10);
        while (!net.m_connected && DateTime.UtcNow < until) Wait(0.02);
        Wait(0.2);
        Print(net.m_connected ? "Connected to 127.0.0.1:" + port : "No answer from 127.0.0.1:" + port);
    }

    private static void Load(string folder, bool voxheim)
    {
        // Must be set before Chainloader.Load, because each plugin's constructor opens its .cfg
        // file under Paths.ConfigPath; a folder named run gives run/BepInEx/config, with the
        // platform's separator.
        Paths.ConfigPath = Path.Combine(folder, "BepInEx", "config");
        // Created before the plugins, so the item database is there before any plugin is created.
        new GameObject("ObjectDB").AddComponent<ObjectDB>();
        Assembly plugin = Assembly.Load("EverythingsANail");
        // With voxheim, Voxheim's plugin comes first; the chainloader lists both in PluginInfos
        // before creating either, so each one's Awake can already find the other's entry.
        Chainloader.Load(voxheim ? new[] { Assembly.Load("Voxheim"), plugin } : new[] { plugin });
    }

    // A new local player, carrying nothing and having owned nothing.
    public void NewPlayer()
    {
        // The old player's GameObject is destroyed, so its components get OnDestroy, before the
        // new player replaces both Player and Player.m_localPlayer.
        if (Player) UnityEngine.Object.Destroy(Player.gameObject);
        Player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
    }

    public void Frame() => FrameLoop.RunFrame();

    // Runs frames for the given time.
    public void Wait(double seconds)
    {
        // A do-while loop, so at least one frame runs even for zero or negative seconds; each
        // frame is followed by a 20 ms sleep, so 0.5 seconds gives about 25 frames, or fewer if
        // Updates are slow.
        DateTime until = DateTime.UtcNow.AddSeconds(seconds);
        do
        {
            Frame();
            Thread.Sleep(20);
        } while (DateTime.UtcNow < until);
    }

    // One line of input: a player's word, or else a console command.
    public void Type(string line)
    {
        // Empty words are dropped, so "give  X  3" gives give, X and 3; a missing second word
        // becomes the empty string.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        string arg = words.Length > 1 ? words[1] : "";
        if (Player) Player.m_inAttack = m_nextInAttack;
        m_nextInAttack = false;
        switch (words[0])
        {
            // The third word is the quality, read with int.Parse, so a non-number throws; "give X"
            // gives quality 1.
            case "give": Give(arg, words.Length > 2 ? int.Parse(words[2]) : 1); break;
            case "equip": Print(Item(arg) is { } item ? (Player.EquipItem(item) ? "Equipped " : "Couldn't equip ") + arg : "No " + arg); break;
            case "unequip": if (Item(arg) is { } worn) Player.UnequipItem(worn); break;
            case "radial": Tap("OpenRadial"); PrintRadial(); break;
            case "pad": Hold("JoyRadial", 0.5); PrintRadial(); break;
            // choose and more take the 1-based numbers PrintRadial shows, so "choose 2" selects
            // index 1 before the tap.
            case "choose": Radial.Selected = int.Parse(arg) - 1; Tap("RadialInteract"); PrintRadial(); break;
            case "more": Radial.Selected = int.Parse(arg) - 1; Tap("RadialSecondaryInteract"); PrintRadial(); break;
            case "back": Tap("JoyRadialBack"); PrintRadial(); break;
            case "attack": m_nextInAttack = true; break;
            case "station": Player.SetCraftingStation(new GameObject("piece_workbench").AddComponent<CraftingStation>()); break;
            // Adds original.Clone() to the inventory; the original item stays where it was.
            case "split": if (Item(arg) is { } original) Player.GetInventory().AddItem(original.Clone()); break;
            case "tooltip": if (Item(arg) is { } shown) Print(ItemDrop.ItemData.GetTooltip(shown, shown.m_quality, false, 1f, -1, true)); break;
            case "build": PrintBuildMenu(); break;
            // Parsed with the invariant culture, so "wait 0.5" means half a second whatever the
            // machine's culture is.
            case "wait": Wait(double.Parse(arg, System.Globalization.CultureInfo.InvariantCulture)); break;
            case "status": PrintStatus(); break;
            case "place": Place(); break;
            // Destroying ZNet's GameObject runs OnDestroy on its components; with no ZNet the word
            // does nothing.
            case "leave": if (ZNet.instance) UnityEngine.Object.Destroy(ZNet.instance!.gameObject); break;
            // Any other first word passes the whole line, unsplit, to the console.
            default: global::Console.instance!.TryRunCommand(line); break;
        }
        if (Player) Player.m_inAttack = false;
    }

    // What Voxheim does when the player places terrain with a hoe: the placement's cost comes
    // from the right item's durability while the cost override runs.
    private void Place()
    {
        // Needs Voxheim's GUID in PluginInfos and an item in the right hand; otherwise nothing is
        // placed.
        if (!Chainloader.PluginInfos.ContainsKey("com.bogey.voxheim") || Player.GetRightItem() is not { } item)
        {
            Print("Nothing to place with");
            return;
        }
        // The drain is read and subtracted only between BeginPlacementCostOverride and
        // EndPlacementCostOverride, so the printed cost is the value in force while the override
        // runs.
        Voxheim.Unity.HoeProgression.BeginPlacementCostOverride(Player);
        float cost = item.m_shared.m_useDurabilityDrain;
        item.m_durability -= cost;
        Voxheim.Unity.HoeProgression.EndPlacementCostOverride();
        // The format 0.# prints at most one decimal: 2.34 prints as 2.3 and 3 prints as 3.
        Print($"Placed at level {Voxheim.Unity.HoeProgression.GetLevel(Player)}, cost {cost:0.#}");
    }

    /// <summary>
    /// Read through Hud.instance on every use, so it needs the HUD that Start creates.
    /// </summary>
    private static RadialBase Radial => Hud.instance!.m_radialMenu;

    private static void Print(string text) => System.Console.WriteLine(text);

    // The first carried item made from the prefab of that name.
    private ItemDrop.ItemData? Item(string name) =>
        Player.GetInventory().GetAllItems().FirstOrDefault(item => item.m_dropPrefab != null && item.m_dropPrefab.name == name);

    private void Give(string name, int quality)
    {
        // A name the database doesn't know prints No item and adds nothing.
        GameObject? prefab = ObjectDB.instance!.GetItemPrefab(name);
        if (prefab == null)
        {
            Print("No item " + name);
            return;
        }
        // The prefab's item data is cloned, so the prefab's own data keeps its values; the
        // durability is set after the quality, so it is the maximum GetMaxDurability gives at that
        // quality.
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>()!.m_itemData.Clone();
        item.m_quality = quality;
        item.m_durability = item.GetMaxDurability();
        Player.GetInventory().AddItem(item);
    }

    // Presses a button for one frame, releases it, and lets the next frames see the release.
    private void Tap(string button)
    {
        // A tap costs three frames in all: one pressed and two released.
        ZInput.PressButton(button);
        Frame();
        ZInput.ReleaseButton(button);
        Frame();
        Frame();
    }

    private void Hold(string button, double seconds)
    {
        // The button stays down for every frame that Wait runs, then one frame sees the release;
        // 0.5 seconds holds it for about 25 frames.
        ZInput.PressButton(button);
        Wait(seconds);
        ZInput.ReleaseButton(button);
        Frame();
    }

    private static void PrintRadial()
    {
        // With the menu closed, only "Radial closed" prints.
        if (!Radial.Active)
        {
            Print("Radial closed");
            return;
        }
        Print($"Radial {Radial.CurrentConfig!.LocalizedName} (drop hints {(Hud.instance!.m_radialHints.DropHintsShown ? "shown" : "hidden")}):");
        for (int i = 0; i < Radial.Elements.Count; i++)
        {
            RadialMenuElement element = Radial.Elements[i];
            // An icon shows only for group elements whose image object is active and has a sprite;
            // the sprite test uses Unity's object truth, so a destroyed sprite counts as none.
            string icon = element is GroupElement { Icon: var image } && image.gameObject.activeSelf && image.sprite ? " [" + image.sprite!.name + "]" : "";
            // Numbers start at 1, matching what choose and more take; the subtitle is added only
            // when it isn't empty.
            Print($"  {i + 1}. {element.Name}{(element.SubTitle.Length > 0 ? " - " + element.SubTitle : "")}{icon}");
        }
    }

    private void PrintBuildMenu()
    {
        var tables = new List<PieceTable>();
        Player.GetInventory().GetAllPieceTables(tables);
        // An empty list of tables prints "Build menu: none".
        Print("Build menu:" + (tables.Count == 0 ? " none" : ""));
        foreach (PieceTable table in tables) Print($"  {table.name}: {string.Join(", ", table.m_pieces.Select(piece => piece.name))}");
    }

    private void PrintStatus()
    {
        // Each hand prints the item held and, separately, the model the visible equipment shows,
        // found by its hash in the item database.
        PrintHand("Right", Player.m_rightItem, Player.m_visEquipment.m_currentRightItemHash);
        PrintHand("Left", Player.m_leftItem, Player.m_visEquipment.m_currentLeftItemHash);
    }

    private static void PrintHand(string hand, ItemDrop.ItemData? item, int modelHash)
    {
        if (item == null)
        {
            Print(hand + ": empty");
            return;
        }
        // A null from ActingAs prints as -.
        string actingAs = EverythingsANail.Api.ActingAs(item) ?? "-";
        string icon = item.m_shared.m_icons.FirstOrDefault() is { } sprite ? sprite.name : "-";
        // A hash with no matching prefab in the database prints -.
        string model = ObjectDB.instance!.GetItemPrefab(modelHash)?.name ?? "-";
        Print($"{hand}: {item.m_dropPrefab!.name} (quality {item.m_quality}, durability {item.m_durability:0}/{item.GetMaxDurability():0}), acting as {actingAs}, icon {icon}, model {model}");
    }
}
