// Stand-in for the game's back end, run on its own: `dotnet run --project stubs/Server [dataFolder] [port]`.
// Serves until Ctrl-C, SIGTERM, or the end of standard input (unless standard input is /dev/null,
// as for a job started in the background).
using System;
using System.IO;
using System.Threading;

namespace Veldador.Server
{
  static class Program
  {
    static int Main(string[] args)
    {
      string folder = args.Length > 0 ? args[0] : null;
      int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
      using (var backEnd = BackEnd.Start(folder, port))
      {
        Console.WriteLine("Back end stand-in on " + backEnd.Address + " (data: " + backEnd.DataFolder + ")");
        var done = new ManualResetEventSlim();
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
        if (!StandardInputIsDevNull())
          new Thread(() => { while (Console.In.ReadLine() != null) { } done.Set(); }) { IsBackground = true }.Start();
        done.Wait();
      }
      return 0;
    }

    static bool StandardInputIsDevNull()
    {
      try { return new FileInfo("/proc/self/fd/0").LinkTarget == "/dev/null"; }
      catch (Exception) { return false; }
    }
  }
}
