/*
 * Installs a patch package described by an IInstFile after three checks: the entry must be an
 * IMspFile, the package file must pass Security.IsTrusted, and its hash must match the one carried
 * by the entry. The package is looked up in a fixed folder under the common application data
 * directory. The resolved path is stored in mspFile, which InstallMsp reads, so it must be set
 * before that call. On success the package file is deleted; otherwise an InstallerException
 * carries the MSI error code. isBusy stays true only while Install runs.
 */
using SYRIVO.Helper.Common;
using SYRIVO.Helper.IO;
using SYRIVO.Setup.Helper.Msi;
using SYRIVO.Setup.Updater;
using SYRIVO.Setup.Updater.Data;
using System;
using System.IO;
using System.Diagnostics;

namespace SYRIVO.Setup.InstallationsDienst.BusinessLogik
{
    public class MspInstaller : IInstaller
    {
        /// <summary>
        /// Holds the path of the package last validated by Install; both InstallMsp overloads read
        /// it instead of taking a parameter.
        /// </summary>
        string mspFile;
        private bool isBusy = false;

        public void Install(IInstFile instFile)
        {
            if (instFile == null)
            {
                throw new ArgumentNullException("instFile");
            }
            // Set before validation; the finally block clears it on every exit path, including
            // thrown exceptions.
            isBusy = true;

            try
            {

                if (IsValid(instFile))
                {
                    // Only the file name part of instFile.FileName is kept, so a FileName of
                    // "C:\x\a.msp" resolves to "a.msp" inside the namespace-named installation
                    // folder.
                    var path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), HostInfo.GetThisNamespaceName()), Strings.PATH_INST_DIRECTORY_REL, Path.GetFileName(instFile.FileName));
                    Trace.TraceInformation("--InstallMsi installing {0} ", path);

                    if (!Security.IsTrusted(path))
                    {
                        Trace.TraceError("--InstallMsi not trusted file");
                        throw new InstallerException(MsiError.ERROR_INSTALL_PACKAGE_INVALID);
                    }

                    // Both hashes are compared as Base64 strings, so the byte arrays must match
                    // exactly in length and content.
                    var fileHash = Convert.ToBase64String(Security.HashFile(path));
                    var fileIdentHash = Convert.ToBase64String(instFile.Hash);

                    if (fileHash != fileIdentHash)
                    {
                        Trace.TraceError("--InstallMsi hashes are not consistent");
                        throw new InstallerException(MsiError.ERROR_INSTALL_PACKAGE_INVALID);
                    }
                    this.mspFile = path;
                    // A null or empty CommandLine falls back to
                    // MsiInstallerPerApi.DEFAULT_COMMANDLINE, although the installation itself
                    // runs through MsiInstallerPerDtf.
                    var commandline = string.IsNullOrEmpty(instFile.CommandLine) ? MsiInstallerPerApi.DEFAULT_COMMANDLINE : instFile.CommandLine;
                    var installationResult = InstallMsp(commandline);

                    if (installationResult == MsiError.ERROR_SUCCESS)
                    {
                        // The package file is removed only after ERROR_SUCCESS; on any other
                        // result it stays in place.
                        var fileHandler = new FileHandler<object>() { FilePath = path };
                        fileHandler.Delete();
                    }
                    else
                    {
                        Trace.TraceWarning("--InstallMsi result {0} ", installationResult);
                        this.isBusy = false;
                        // LastError is read statically from MsiInstallerPerApi and attached to the
                        // exception only when it is not blank.
                        if (string.IsNullOrWhiteSpace(MsiInstallerPerApi.LastError))
                        {
                            throw new InstallerException(installationResult);
                        }
                        else
                        {
                            throw new InstallerException(installationResult, MsiInstallerPerApi.LastError);
                        }
                    }
                    this.isBusy = false;
                }
                else
                {
                    this.isBusy = false;
                    throw new InstallerException(MsiError.ERROR_INSTALL_PACKAGE_INVALID);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                this.isBusy = false;
            }
        }

        /// <summary>
        /// Installs mspFile through MsiInstallerPerDtf and returns the MSI result code instead of
        /// throwing.
        /// </summary>
        private MsiError InstallMsp(string commandLine)
        {
            IMsiInstaller installer = new MsiInstallerPerDtf();//ist das vorrangige Standardvorgehen
            return installer.InstallMsp(this.mspFile, commandLine);
        }

        private MsiError InstallMsp()
        {
            IMsiInstaller installer = new MsiInstallerPerApi();//sollte nur benutzt werden, wenn der main thread ein ctrl thread ist
            return installer.InstallMsp(this.mspFile);
        }


        /// <summary>
        /// testet ob instFile eine datei ist
        /// </summary>
        /// <param name="file">das instFile</param>
        /// <returns>true if ok</returns>
        private static bool IsValid(IInstFile file)
        {
            var isValid = false;

            // Only the runtime type is checked here; existence and content are verified later by
            // the trust and hash checks.
            if (file is IMspFile)
            {
                isValid = true;
            }

            return isValid;
        }
        #region properties
        /// <summary>
        /// Exposes isBusy, which is true only while Install is running.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }
        }
        #endregion properties

    }
}
