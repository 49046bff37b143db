// The game as the host starts it with --voxheim, once for every test: the plugins loaded by the stand-in
// chainloader with its config in a folder of its own. The game's state is static, so tests run
// one at a time.
using System;
using System.IO;
using System.Linq;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EverythingsANail.Tests;

internal static class World
{
    private static readonly Lazy<(Game Game, string Folder, string Log)> s_started = new(() =>
    {
        string folder = Path.Combine(Path.GetTempPath(), "nail-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(folder, true);
        var game = new Game();
        string log = Output(() => game.Start(folder, voxheim: true));
        return (game, folder, log);
    });

    public static Game Game => s_started.Value.Game;
    public static Player Player => Game.Player;
    public static string StartLog => s_started.Value.Log;
    public static string ConfigFile => Path.Combine(s_started.Value.Folder, "BepInEx", "config", "ralletro.EverythingsANail.cfg");

    // A new player with nothing, no radial open, and the settings at their defaults.
    public static Game Fresh()
    {
        Game.NewPlayer();
        Hud.instance!.m_radialMenu.Close();
        Settings.Categories.Value = (ToolCategories)Settings.Categories.DefaultValue;
        Settings.OnlyAllow.Value = Settings.Exclude.Value = Settings.OtherHammers.Value = "";
        return Game;
    }

    // The first carried item made from that prefab.
    public static ItemDrop.ItemData Item(string prefab) => Player.GetInventory().GetAllItems().First(item => item.m_dropPrefab!.name == prefab);

    // What the action printed.
    public static string Output(Action action)
    {
        TextWriter previous = System.Console.Out;
        var output = new StringWriter();
        System.Console.SetOut(output);
        try { action(); }
        finally { System.Console.SetOut(previous); }
        return output.ToString();
    }

    public static string Type(params string[] lines) => Output(() => { foreach (string line in lines) Game.Type(line); });

    // Rewrites one setting in the file and runs frames until the plugin has read it back.
    public static void EditConfig(string key, string value, Func<bool> applied)
    {
        string[] lines = File.ReadAllLines(ConfigFile);
        for (int i = 0; i < lines.Length; i++)
            if (lines[i].StartsWith(key + " =")) lines[i] = key + " = " + value;
        File.WriteAllLines(ConfigFile, lines);
        DateTime until = DateTime.UtcNow.AddSeconds(10);
        while (!applied() && DateTime.UtcNow < until) Game.Wait(0.1);
    }
}
