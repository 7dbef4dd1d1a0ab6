/*
 * Installs one downloaded executable. It builds the file's path in the shared program data folder
 * and refuses the file unless Security.IsTrusted accepts it and its hash matches the one the
 * IInstFile carries. Only then does it run the file and wait for the exit code. Every failure is
 * thrown as an InstallerException carrying an MsiError, and the file is deleted only after a
 * successful run. IsBusy stays true for the whole of Install, including the wait for the process.
 */
using SYRIVO.Helper.IO;
using SYRIVO.Setup.Helper.Msi;
using SYRIVO.Setup.Updater;
using SYRIVO.Setup.Updater.Data;
using System;
using System.Diagnostics;
using System.IO;

namespace SYRIVO.Setup.InstallationsDienst.BusinessLogik
{
    /// <summary>
    /// Installiert eine EXE-Datei: prüft wie der MspInstaller Signatur und Hash, startet die Datei
    /// und bildet ihren Exit-Code auf MsiError ab.
    /// </summary>
    public class ExeInstaller : IInstaller
    {
        /// <summary>
        /// Schalter für eine Installation ohne Oberfläche.
        /// </summary>
        public const string SILENT_SWITCH = "/quiet";

        private bool isBusy = false;

        #region properties

        /// <summary>
        /// true: die Datei wird mit <see cref="SILENT_SWITCH"/> gestartet.
        /// </summary>
        public bool IsSilent { get; set; }

        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }
        }

        #endregion properties

        public void Install(IInstFile instFile)
        {
            if (instFile == null)
            {
                throw new ArgumentNullException("instFile");
            }
            isBusy = true;

            try
            {
                // Only the file name part of instFile.FileName is used. Any folder in it is
                // dropped, and the file is expected in the installation folder under
                // CommonApplicationData.
                var path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), HostInfo.GetThisNamespaceName()), Strings.PATH_INST_DIRECTORY_REL, Path.GetFileName(instFile.FileName));
                Trace.TraceInformation("--InstallExe installing {0} ", path);

                if (!Security.IsTrusted(path))
                {
                    Trace.TraceError("--InstallExe not trusted file");
                    throw new InstallerException(MsiError.ERROR_INSTALL_PACKAGE_INVALID);
                }

                // Both hashes are compared as Base64 text, so a match needs equal length and equal
                // bytes.
                if (Convert.ToBase64String(Security.HashFile(path)) != Convert.ToBase64String(instFile.Hash))
                {
                    Trace.TraceError("--InstallExe hashes are not consistent");
                    throw new InstallerException(MsiError.ERROR_INSTALL_PACKAGE_INVALID);
                }

                var installationResult = RunExe(path, instFile.CommandLine);
                if (installationResult != MsiError.ERROR_SUCCESS)
                {
                    Trace.TraceWarning("--InstallExe result {0} ", installationResult);
                    throw new InstallerException(installationResult);
                }

                // Reached only when every check and the run succeeded. On any exception the file
                // stays in place.
                new FileHandler<object>() { FilePath = path }.Delete();
            }
            finally
            {
                // Runs on success and on every exception, so IsBusy never stays true after Install
                // returns or throws.
                this.isBusy = false;
            }
        }

        /// <summary>
        /// startet die datei und wartet auf ihr ende
        /// </summary>
        /// <returns>der Exit-Code als MsiError</returns>
        private MsiError RunExe(string path, string commandLine)
        {
            // Example: IsSilent true and commandLine "A=1" give "/quiet A=1". IsSilent false and a
            // null commandLine give " ", which Trim turns into an empty string.
            var arguments = string.Join(" ", IsSilent ? SILENT_SWITCH : string.Empty, commandLine ?? string.Empty).Trim();
            var startInfo = new ProcessStartInfo(path, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = Path.GetDirectoryName(path)
            };

            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return (MsiError)process.ExitCode;
            }
        }
    }
}
