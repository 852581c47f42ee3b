// Stand-in for the migration platform: starts PlatformServer with a seed file.
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace Platform
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: Platform.exe <port> <seed.json> [uploads folder]");
                return;
            }
            int port = int.Parse(args[0]);
            PlatformState state = JsonConvert.DeserializeObject<PlatformState>(File.ReadAllText(args[1]));
            new PlatformServer(port, state, args.Length > 2 ? args[2] : "uploads").Start();
            Console.WriteLine($"Platform stand-in listening on http://127.0.0.1:{port}/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
