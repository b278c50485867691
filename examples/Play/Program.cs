// The start of the game: the host's part and no more. It starts the back end stand-in (its state
// kept in the data folder), boots the first scene on the engine stand-in with PlayerPrefs kept in
// the same data folder (the first argument, or the user's local application data), then reads the
// player's commands from standard input.
using System;
using System.IO;
using UnityStandIn;
using Veldador.Server;

static class Program
{
    static void Main(string[] args)
    {
        string data = args.Length > 0 ? args[0]
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Veldador");
        using var backEnd = BackEnd.Start(saveFile: Path.Combine(data, "BackEnd.json"));
        var host = Host.Boot("StartingScene", data);
        host.Run(Console.In);
    }
}
