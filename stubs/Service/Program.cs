// Start of the stand-in for the ePass web service, with its proxy:
// `dotnet run --project stubs/Service -- 8080 8081`.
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
            int proxyPort = args.Length > 1 ? int.Parse(args[1]) : 8081;
            string authority = Path.Combine(Path.GetTempPath(), "epass-stand-in-ca.pem");
            using (ServiceStandIn service = new ServiceStandIn(Path.Combine(AppContext.BaseDirectory, "data.json")))
            {
                service.Start(port, proxyPort);
                File.WriteAllText(authority, service.Proxy.Authority.ExportCertificatePem());
                Console.WriteLine("ePass web service stand-in at " + service.Address);
                Console.WriteLine("its proxy at http://127.0.0.1:" + service.Proxy.Port + ", its certificate authority in " + authority);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
