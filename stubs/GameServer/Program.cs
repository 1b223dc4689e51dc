// Stand-in for the game's server (not in this project): runs GameServer until Ctrl+C.
using System;
using System.IO;
using System.Threading;

namespace GameServerStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            // Default: the data folder next to the project (the build output sits three levels below it).
            string dir = args.Length > 1 ? args[1]
                : Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../data"));
            GameServer server = new GameServer(port, dir);
            server.Start();
            Console.WriteLine("GameServer on http://127.0.0.1:" + port + "/ data: " + dir);
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
        }
    }
}
