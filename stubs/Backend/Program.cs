// Stand-in for the IXVORIX backend: the program that starts it (port from --port N, else IXVORIX_BACKEND_PORT, else 5080).
using System;

namespace IXVORIX.Backend
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = 5080;
            var i = Array.IndexOf(args, "--port");
            if (i >= 0 && i + 1 < args.Length)
                port = int.Parse(args[i + 1]);
            else if (int.TryParse(Environment.GetEnvironmentVariable("IXVORIX_BACKEND_PORT"), out var p))
                port = p;
            var server = BackendServer.Start(port);
            Console.WriteLine("IXVORIX backend listening on " + server.BaseAddress);
            server.WaitForShutdown();
        }
    }
}
