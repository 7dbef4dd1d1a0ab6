namespace SYRIVO.Setup.Updater.TrayApp
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.ServiceProcess;
    using Microsoft.Win32;

    /// <summary>
    /// A class which methods releated to the bits service
    /// </summary>
    public static class BitsUtil
    {
        /// <summary>
        /// service controller object
        /// </summary>
        private static ServiceController Controller = new ServiceController("BITS");

        /// <summary>
        /// Determines whether [is correct].
        /// </summary>
        /// <returns>Return true, if the service status is correct</returns>
        public static bool IsBitsServiceCorrect()
        {
            // The service counts as correct if it is running, or at least not disabled so it can
            // be started on demand. The shared controller caches its status until refreshed.
            Controller.Refresh();
            return Controller.Status == ServiceControllerStatus.Running || Controller.GetStartType() != ServiceStartMode.Disabled;
        }

        /// <summary>
        /// Starts the service if it disabled or stopped.
        /// </summary>
        public static void StartBitsService()
        {
            // The start type is set to Manual first because starting a disabled service fails.
            // Changing it and starting the service usually need administrator rights.
            Controller.SetStartType(ServiceStartMode.Manual);
            Controller.Refresh();
            Trace.TraceInformation("Service '{0}' is {1}. Starting...", Controller.DisplayName, Controller.Status.ToString().ToLower(CultureInfo.CurrentCulture));
            Controller.Start();
        }

        /// <summary>
        /// Tries the start bits service as admin.
        /// </summary>
        /// <exception cref="Exception">Will be thrown if bitsControl start command throws one</exception>
        public static void TryStartBitsServiceAsAdmin()
        {
            try
            {
                // CodeBase is a file URI. Removing its scheme prefix leaves a local path whose
                // directory holds the CommandLine helper.
                string currentPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().CodeBase.Replace("file:///", string.Empty));
                string bitsPath = System.IO.Path.Combine(currentPath, @"CommandLine\BITSControl.exe");
                ProcessStartInfo info = new ProcessStartInfo(string.Format(@"{0}", bitsPath), @" /START");
                using (var startingProcess = System.Diagnostics.Process.Start(info))
                {
                    // The wait ends after at most 60 seconds, even if the helper is still running, and
                    // its exit code is not read.
                    startingProcess.WaitForExit(60000);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("bitsControl start command thrown an exception. Maybe administrator rights missing? {0}", ex.ToString());
                throw;
            }
        }
    }
}
