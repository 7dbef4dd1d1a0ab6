namespace SYRIVO.Setup.Helper.Process
{
    using System;
    using System.ComponentModel;
    using System.IO;

    /// <summary>
    /// Hilfsklasse zum Neustart des Rechners.
    /// </summary>
    public static class ShutdownHelper
    {
        /// <summary>
        /// Startet den Rechner sofort neu (shutdown.exe /r /t 0 aus dem Systemverzeichnis).
        /// </summary>
        /// <exception cref="Win32Exception">shutdown.exe fehlt oder meldet einen Fehler.</exception>
        public static void Reboot()
        {
            var startInfo = new System.Diagnostics.ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "shutdown.exe"), "/r /t 0")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (var process = System.Diagnostics.Process.Start(startInfo))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new Win32Exception(process.ExitCode);
                }
            }
        }
    }
}
