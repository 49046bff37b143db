// The host: starts the game's world and the mod loader, then types each line of standard input
// (a player's word or a console command) until input ends, running frames all the while.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Host;

var game = new Game();
game.Start(Directory.GetCurrentDirectory());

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
