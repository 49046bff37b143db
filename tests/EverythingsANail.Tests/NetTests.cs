/*
 * Checks how rules travel over the mod's rules RPC. A real server process sends its config on
 * connect and after a file change, and a client refuses packages in another format or cut short.
 * Remote rules also end with the session, and a server ignores rules sent to it. Helpers open a
 * fake server end over loopback TCP, send a package while capturing output, and find a free port.
 * Each test destroys the ZNet it made in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

namespace EverythingsANail.Tests;

public class NetTests
{
    /// <summary>
    /// This is the RPC name the fake server end invokes, so it has to equal the name the client
    /// listens on.
    /// </summary>
    private const string RulesRpc = "ralletro.EverythingsANail.Rules";

    [Fact]
    public void A_server_sends_its_rules_on_connect_and_after_a_config_change_and_the_client_uses_them_while_connected()
    {
        World.Fresh();
        // Each run gets its own folder, so the server reads only the config written here. The
        // folder is deleted afterwards.
        string folder = Path.Combine(Path.GetTempPath(), "nail-server-" + Guid.NewGuid().ToString("N"));
        string config = Path.Combine(folder, "BepInEx", "config", "ralletro.EverythingsANail.cfg");
        Directory.CreateDirectory(Path.GetDirectoryName(config)!);
        // The hoe is allowed at connect time, and the later edit removes it.
        File.WriteAllText(config, "[Tools]\nCategories = Mining\nOnlyAllow = PickaxeIron, Hoe\n");
        int port = FreePort();
        var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Host.dll")}\" --server {port}")
        {
            WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true,
        };
        using Process server = Process.Start(start)!;
        try
        {
            // Reads the server's output until it reports it is listening, so Connect does not run
            // before the port is open. The loop also stops if the output ends.
            while (server.StandardOutput.ReadLine() is { } line && !line.StartsWith("Server listening")) { }
            World.Type("give Hammer", "give Hoe");
            Assert.Contains("Connected", World.Output(() => World.Game.Connect(port)));
            Assert.StartsWith("Rules from the server: categories Mining, only allow PickaxeIron, Hoe (categories ignored)", World.Type("nail_tools"));

            World.Type("equip Hammer", "radial", "choose 2");
            Assert.Equal("Hoe", Api.ActingAs(World.Item("Hammer")));
            // Rewriting the file without Hoe must push new rules. The loop waits up to 100 steps
            // of 0.1 for the hammer to stop acting as the hoe.
            string sentBack = World.Output(() =>
            {
                File.WriteAllText(config, "[Tools]\nCategories = Mining\nOnlyAllow = PickaxeIron\n");
                for (int i = 0; i < 100 && Api.ActingAs(World.Item("Hammer")) != null; i++) World.Game.Wait(0.1);
            });
            Assert.Contains("[Message Center] Hoe isn't allowed here; back to Hammer", sentBack);

            World.Type("leave");
            // After leaving, the local config is in force again.
            Assert.StartsWith("Rules from your config", World.Type("nail_tools"));
        }
        finally
        {
            // The process is killed and awaited first, so the folder is no longer in use by the
            // server when it is deleted.
            server.Kill();
            server.WaitForExit();
            Directory.Delete(folder, true);
            if (ZNet.instance) UnityEngine.Object.Destroy(ZNet.instance!.gameObject);
        }
    }

    [Fact]
    public void A_client_keeps_its_own_rules_on_a_package_in_another_format_or_cut_short()
    {
        World.Fresh();
        ZRpc server = ConnectToFakeServer();
        try
        {
            // A package whose first number is 2 instead of 1 is refused with a warning, and no
            // remote rules are kept.
            var otherFormat = new ZPackage();
            otherFormat.Write(2);
            otherFormat.Write(32);
            Assert.Contains("[Warning: EverythingsANail] Server sent tool rules in format 2, expected 1; update the mod on both sides. Using local rules.",
                Send(server, otherFormat));
            Assert.Null(ConfigSync.Remote);

            // Format 1 followed by too little data is reported as unreadable, and Remote stays
            // null.
            var cutShort = new ZPackage();
            cutShort.Write(1);
            cutShort.Write(32);
            Assert.Contains("[Warning: EverythingsANail] Server sent tool rules that couldn't be read (", Send(server, cutShort));
            Assert.Null(ConfigSync.Remote);
        }
        finally
        {
            UnityEngine.Object.Destroy(ZNet.instance!.gameObject);
        }
    }

    [Fact]
    public void The_servers_rules_hold_only_while_the_same_session_lives()
    {
        World.Fresh();
        ZRpc server = ConnectToFakeServer();
        Send(server, ConfigSync.Write(new Rules { Categories = ToolCategories.Fishing }));
        Assert.Equal(ToolCategories.Fishing, Settings.Active.Categories);

        // Destroying the ZNet and creating a new one starts a new session, in which the old
        // server's rules are gone and Active is again the Local object itself.
        UnityEngine.Object.Destroy(ZNet.instance!.gameObject);
        new GameObject("ZNet").AddComponent<ZNet>();
        try
        {
            Assert.Null(ConfigSync.Remote);
            Assert.Same(Settings.Local, Settings.Active);
        }
        finally
        {
            UnityEngine.Object.Destroy(ZNet.instance!.gameObject);
        }
    }

    [Fact]
    public void A_server_ignores_rules_sent_to_it()
    {
        World.Fresh();
        // StartServer(0) returns the port it listens on, and the raw TCP client below connects to
        // it.
        int port = new GameObject("ZNet").AddComponent<ZNet>().StartServer(0);
        try
        {
            var client = new TcpClient();
            client.Connect(IPAddress.Loopback, port);
            World.Game.Wait(0.1);
            // Rules sent to a server print nothing and leave Remote null.
            Assert.Equal("", Send(new ZRpc(client.GetStream()), ConfigSync.Write(new Rules { Categories = ToolCategories.Fishing })));
            Assert.Null(ConfigSync.Remote);
        }
        finally
        {
            UnityEngine.Object.Destroy(ZNet.instance!.gameObject);
        }
    }

    // A client session connected to a server end that the test drives itself.
    private static ZRpc ConnectToFakeServer()
    {
        // Port 0 lets the system pick a free port. The listener stops after accepting the one
        // connection, and the accepted stream serves as the server end.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        new GameObject("ZNet").AddComponent<ZNet>().Connect(((IPEndPoint)listener.LocalEndpoint).Port);
        TcpClient accepted = listener.AcceptTcpClient();
        listener.Stop();
        return new ZRpc(accepted.GetStream());
    }

    /// <summary>
    /// Waits 0.3 of game time after sending, so the client has handled the package before the
    /// output is returned.
    /// </summary>
    private static string Send(ZRpc rpc, ZPackage pkg) => World.Output(() =>
    {
        rpc.Invoke(RulesRpc, pkg);
        World.Game.Wait(0.3);
    });

    /// <summary>
    /// The port is released again before it is returned, so the caller can bind it itself.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
