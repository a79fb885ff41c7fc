// Stand-in servers (content, backend, relay, tts) and the relay's client: the command that starts one of them.
using System;
using System.Linq;
using System.Threading;

namespace Servers
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var names = StandInServer.Names().ToArray();
            if (args.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project stubs/Servers -- <" + string.Join("|", names) + "> [--port N]");
                return 2;
            }
            int port = 0;
            int at = Array.IndexOf(args, "--port");
            if (at >= 0 && at + 1 < args.Length) port = int.Parse(args[at + 1]);
            var server = StandInServer.Create(args[0]);
            if (server == null)
            {
                Console.WriteLine("unknown server " + args[0] + "; servers: " + string.Join(", ", names));
                return 2;
            }
            server.Log = Console.WriteLine;
            server.Start(port > 0 ? port : server.DefaultPort);
            Console.WriteLine(args[0] + " listening on 127.0.0.1:" + server.Port);
            server.Run();
            return 0;
        }
    }
}
