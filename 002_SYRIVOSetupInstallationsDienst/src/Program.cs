using System.ServiceProcess;
using SYRIVO.Setup.Helper.Tracing;

namespace SYRIVO.Setup.InstallationsDienst
{
    static class Program
    {
        static void Main()
        {
            // Called before the service is built, so its tracing is already affected.
            Optimizer.OptimizeTextWriterTraceListener();
            ServiceBase.Run(new ServiceBase[] { new Service() });
        }
    }
}
