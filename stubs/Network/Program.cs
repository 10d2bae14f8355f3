/*
 * Runs a StandInNetwork from the arguments and blocks forever, so it serves until the process
 * ends.
 */
using System;
using System.IO;
using System.Threading;

namespace StandIn
{
    static class Program
    {
        /// <summary>
        /// Arguments: [HTTP port, default 8090] [mDNS UDP port, default 5354] [data file, default data.json beside the program].
        /// </summary>
        static void Main(string[] args)
        {
            var httpPort = args.Length > 0 ? int.Parse(args[0]) : 8090;
            var mdnsPort = args.Length > 1 ? int.Parse(args[1]) : 5354;
            var data = args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "data.json");
            using (new StandInNetwork(data, httpPort, mdnsPort))
            {
                Console.WriteLine($"[network] portal http://127.0.0.1:{httpPort}/api/appv1, connectivity http://127.0.0.1:{httpPort}/, remote access http://127.0.0.1:{httpPort}/RemoteAccess3XPN, hotspot device 127.0.0.1:{httpPort}, mDNS 127.0.0.1:{mdnsPort}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
