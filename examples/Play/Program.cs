// The start of the game: the host's part and no more. It boots the first scene on the engine
// stand-in, with PlayerPrefs kept in a data folder (the first argument, or the user's local
// application data), then reads the player's commands from standard input.
using System;
using System.IO;
using UnityStandIn;

static class Program
{
    static void Main(string[] args)
    {
        string data = args.Length > 0 ? args[0]
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Veldador");
        var host = Host.Boot("StartingScene", data);
        host.Run(Console.In);
    }
}
