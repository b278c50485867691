using System;
using System.IO;
using UnityStandIn;
using Veldador.Server;

namespace Game.Tests
{
    /// <summary>
    /// A fresh run of the game as the player starts it: the back end stand-in on its seed data, and
    /// the host booted on the first scene with an empty data folder.
    /// </summary>
    public sealed class GameRun : IDisposable
    {
        public readonly BackEnd Server;
        public readonly Host Host;
        public readonly string DataFolder;

        GameRun(Action<string> prepare)
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "veldador-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            prepare?.Invoke(DataFolder);
            Server = BackEnd.Start();
            Host = Host.Boot("StartingScene", DataFolder);
            Host.Settle();
        }

        /// <summary>Starts the game; prepare may put files in the data folder first (stored PlayerPrefs).</summary>
        public static GameRun Start(Action<string> prepare = null) => new GameRun(prepare);

        public string Screen() => Host.Do("screen");
        public string Do(string command) => Host.Do(command);

        public void Dispose()
        {
            Server.Dispose();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
