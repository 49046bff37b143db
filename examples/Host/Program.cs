// The host: starts the game's world and the mod loader, then types each line of standard input
// (a player's word or a console command) until input ends, running frames all the while.
// --server PORT runs a dedicated server on 127.0.0.1:PORT instead; --connect PORT joins one;
// --voxheim loads the Voxheim mod too, before this one.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Host;

int Port(string option) => Array.IndexOf(args, option) is int at and >= 0 ? int.Parse(args[at + 1]) : 0;

var game = new Game();
bool voxheim = Array.IndexOf(args, "--voxheim") >= 0;
if (Port("--server") is int server and > 0) game.StartServer(Directory.GetCurrentDirectory(), server, voxheim);
else
{
    game.Start(Directory.GetCurrentDirectory(), voxheim);
    if (Port("--connect") is int port and > 0) game.Connect(port);
}

var lines = new BlockingCollection<string>();
new Thread(() =>
{
    for (string? line; (line = System.Console.In.ReadLine()) != null;) lines.Add(line);
    lines.CompleteAdding();
}) { IsBackground = true }.Start();

while (!lines.IsCompleted)
{
    if (lines.TryTake(out string? line, 20)) game.Type(line);
    game.Frame();
}
