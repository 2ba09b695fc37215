// Start of the stand-in for the ePass web service: `dotnet run --project stubs/Service -- 8080`.
using System;
using System.IO;
using System.Threading;

namespace epass.Service
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            using (ServiceStandIn service = new ServiceStandIn(Path.Combine(AppContext.BaseDirectory, "data.json")))
            {
                service.Start(port);
                Console.WriteLine("ePass web service stand-in at " + service.Address);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
