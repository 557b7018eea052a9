// Stand-in for the servers the app calls (the fuel-service API, Google Places and Geocoding,
// Yandex Kassa): starts FuelServer on 127.0.0.1 at the port given as the first argument or by
// SELRIVIO_SERVER_PORT (default 5080), keeping what it is told in the state file given as the
// second argument (if any), and runs until the process is stopped.
using System;
using System.Threading;

namespace SelriVio.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SELRIVIO_SERVER_PORT") ?? "5080");
            var server = new FuelServer(port, stateFile: args.Length > 1 ? args[1] : null);
            server.Start();
            Console.WriteLine("SelriVio server stand-in listening on " + server.BaseUrl);
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            server.Stop();
        }
    }
}
