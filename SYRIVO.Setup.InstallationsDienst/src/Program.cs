/*
 * Sets up trace file output, then runs one Service under the service control manager until it
 * stops.
 */
using System.ServiceProcess;
using SYRIVO.Helper.Diagnostics;

namespace SYRIVO.Setup.InstallationsDienst
{
    static class Program
    {
        static void Main()
        {
            FileOptimizer.OptimizeTextWriterTraceListener();
            ServiceBase.Run(new ServiceBase[] { new Service() });
        }
    }
}
