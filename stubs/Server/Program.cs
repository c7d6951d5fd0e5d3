// Start program of the stand-in web server: Server <port> <folder>; stops on Ctrl-C or when stdin closes.
using System;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Server <port> <folder>");
                return 2;
            }
            StandInServer server = new StandInServer();
            int port = server.Start(args[1], int.Parse(args[0]));
            Console.WriteLine("Server: listening on http://127.0.0.1:" + port + "/ serving " + args[1]);

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            Thread stdin = new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); });
            stdin.IsBackground = true;
            stdin.Start();
            stop.WaitOne();
            server.Stop();
            Console.WriteLine("Server: stopped");
            return 0;
        }
    }
}
