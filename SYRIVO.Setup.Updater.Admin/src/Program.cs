/*
 * Reads one command-line argument and runs the matching Windows service action: starting BITS,
 * starting the service named RenvarexAutoUpdater, or setting BITS to manual start. Main compares
 * args[0] with the Commands constants and calls the matching helper, but it does not use the
 * helper's boolean result. Each helper creates its own ServiceController, so the calls share no
 * state.
 */
using System;
using System.Globalization;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;

namespace SYRIVO.Setup.Updater.Admin
{
    class Program
    {
        static void Main(string[] args)
        {
            // With no arguments nothing runs, and an argument that matches no constant also does
            // nothing.
            if (args.Length > 0)
            {
                if (args[0] == Commands.START_BITS)
                {
                    StartBits();
                }

                if (args[0] == Commands.START_INSTALLATIONSDIENST)
                {
                    StartInstallationsDienst();
                }

                if (args[0] == Commands.REPAIR_BITS)
                {
                    RepairBits();
                }
            }
        }

        static bool StartInstallationsDienst()
        {
            return StartService("RenvarexAutoUpdater");
        }

        static bool StartBits()
        {
            return StartService("BITS");
        }

        /// <summary>
        /// Returns false if the service cannot be opened or changed, because the helper catches
        /// every exception.
        /// </summary>
        static bool RepairBits()
        {
            return SetServiceStartType("BITS", (int)ServiceStartMode.Manual);
        }
    
        static bool SetServiceStartType(string serviceName, int startType)
        {
            if (string.IsNullOrWhiteSpace(serviceName))
            {
                throw new ArgumentNullException("serviceName");
            }

            try
            {
                var serviceController = new ServiceController(serviceName);
                serviceController.SetStartType(ServiceStartMode.Manual);
                return true;
            }
            catch
            {
                return false;
            }
        }

        static bool StartService(string serviceName)
        {
            var sc = new ServiceController(serviceName);
            if (string.IsNullOrWhiteSpace(serviceName))
            {
                throw new ArgumentNullException("serviceName");
            }

            try
            {
                // A service that is already running counts as success and is left untouched.
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    try
                    {
                        Trace.TraceInformation("{0} was {1}. Service will be started now.", sc.DisplayName, sc.Status.ToString().ToLower(CultureInfo.CurrentCulture));
                        sc.Start();
                        // WaitForStatus throws System.ServiceProcess.TimeoutException after 30
                        // seconds, and the inner catch turns that into false. If it returns in
                        // time, SpinUntil re-reads the status for up to 30000 ms and returns
                        // whether it is Running.
                        sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                        return SpinWait.SpinUntil(() =>
                        {
                            sc.Refresh();
                            return sc.Status == ServiceControllerStatus.Running;
                        }, 30000);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Bits Service cannot be started due to {0}", ex.ToString());
                        return false;
                    }
                }
                else
                {
                    Trace.TraceInformation("{0} is {1}", sc.DisplayName, sc.Status.ToString().ToLower(CultureInfo.CurrentCulture));
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Reached when reading Status fails, for example for an unknown service name,
                // which ServiceController reports as InvalidOperationException.
                Trace.TraceError("Error detecting Serive State {0}", ex.Message);
            }
            return false;
        }
    }
}
