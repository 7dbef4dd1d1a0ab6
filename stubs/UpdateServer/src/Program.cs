// Stand-in for the update web service behind IBTUpdateCheckDienst (the real one is a server of the
// maker that can't be had): a console program that hosts the contract with the project's own data
// classes on 127.0.0.1, answers GetUpgradeCodes, CheckVersion and IsAlive from a catalog file read
// at start (see Catalog.cs for its format), and serves the catalog's patch files over HTTP.
//
//   mono UpdateServer.exe [catalog.xml] [port]      (defaults: sample/catalog.xml beside the program, 8733)
using System;
using System.IO;
using System.Threading;

namespace UpdateServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string catalog = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample", "catalog.xml");
            int port = args.Length > 1 ? int.Parse(args[1]) : 8733;
            try
            {
                using (var host = new UpdateServerHost(catalog, port))
                {
                    Console.WriteLine("Update server stand-in: catalog {0}", Path.GetFullPath(catalog));
                    Console.WriteLine("  service {0}", host.ServiceAddress);
                    Console.WriteLine("  files   {0}", host.FileAddress);
                    Console.WriteLine("Press Ctrl+C to stop.");
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                return 1;
            }
            return 0;
        }
    }
}
