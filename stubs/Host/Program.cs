// Start of the console stand-in for the Android head: `dotnet run --project stubs/Host -- 360 640`,
// then commands on standard input (see README.md).
using System;

namespace epass.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int width = args.Length > 0 ? int.Parse(args[0]) : 360;
            int height = args.Length > 1 ? int.Parse(args[1]) : 640;
            ConsolePlatform.Init();
            ConsoleHost host = new ConsoleHost(width, height, Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                host.Execute(line);
            }
        }
    }
}
