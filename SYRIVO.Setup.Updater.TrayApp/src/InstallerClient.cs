namespace SYRIVO.Setup.Updater.TrayApp
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using SYRIVO.Helper.Common;
    using SYRIVO.Helper.Diagnostics;
    using SYRIVO.Setup.Helper.Msi;
    using SYRIVO.Setup.Helper.SharedMemory;
    using SYRIVO.Setup.Updater.Data;

    /// <summary>
    /// Übergibt heruntergeladene Updates dem Installationsdienst: jede Datei wird in dessen
    /// Installationsverzeichnis gelegt und per Mail ("InstFile") an seine Mailbox geschickt;
    /// die Antwort ("InstallResult") kommt in die eigene Mailbox dieses Clients.
    /// </summary>
    public class InstallerClient : IDisposable
    {
        #region Members

        /// <summary>
        /// Die Mailbox des Installationsdienstes.
        /// </summary>
        private const string SERVICE_MAILBOX_NAME = "UpdaterInstallationsDienst";

        /// <summary>
        /// Der Datenordner des Installationsdienstes unter CommonApplicationData (der Namespace seiner Geschäftslogik).
        /// </summary>
        private const string SERVICE_DATA_FOLDER = "SYRIVO.Setup.InstallationsDienst.BusinessLogik";

        private const int MAILBOX_SIZE = 65535;

        private readonly string _downloadFolder;

        private readonly AutoResetEvent _resultArrived = new AutoResetEvent(false);

        private readonly ManualResetEvent _stopRequested = new ManualResetEvent(false);

        private MsiError _result;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallerClient"/> class.
        /// </summary>
        /// <param name="downloadFolder">Der Ordner der heruntergeladenen Dateien; relative Dateipfade gelten in ihm.</param>
        public InstallerClient(string downloadFolder)
        {
            _downloadFolder = downloadFolder;
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Raised before each file is handed to the service.
        /// </summary>
        public event EventHandler<ProgressEventArgs> Progress;

        /// <summary>
        /// Raised once all files are installed, when one of them needs a reboot.
        /// </summary>
        public event EventHandler RebootRequired;

        /// <summary>
        /// Raised when a file could not be installed; the remaining files are not handed over.
        /// </summary>
        public event EventHandler<ErrorOccuredEventArgs> ErrorOccured;

        /// <summary>
        /// Raised when <see cref="Stop"/> ended the installation.
        /// </summary>
        public event EventHandler Canceled;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets the installation folder of the service, where its installers read the files.
        /// </summary>
        public static string InstallationDirectory
        {
            get
            {
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SERVICE_DATA_FOLDER), Updater.Strings.PATH_INST_DIRECTORY_REL);
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Installs the downloaded files of the updates one after another through the installation
        /// service (setups of the bundles first, then the patches) and returns when done.
        /// </summary>
        /// <param name="updates">The updates with the local paths of their downloads.</param>
        public void Start(UpdateInstallationCollection updates)
        {
            if (updates == null)
            {
                throw new ArgumentNullException("updates");
            }

            var mailBox = new ProcessMailBox("UpdaterInstallerClient" + Guid.NewGuid().ToString("N"), MAILBOX_SIZE);
            var mailWatcher = new MailWatcher(mailBox);
            mailWatcher.NewMailArrived += mailWatcher_NewMailArrived;
            try
            {
                List<KeyValuePair<string, InstFile>> files = GetInstallationFiles(updates);
                bool rebootRequired = false;
                for (int i = 0; i < files.Count; i++)
                {
                    OnProgress(new ProgressEventArgs("Installiere {0} ({1} von {2})".FormatString(files[i].Value.FileName, i + 1, files.Count)));
                    if (_stopRequested.WaitOne(0))
                    {
                        OnCanceled();
                        return;
                    }

                    MsiError? result;
                    try
                    {
                        result = Install(files[i].Key, files[i].Value, mailBox);
                    }
                    catch (Exception ex)
                    {
                        LoggingManager.TraceException(ex);
                        OnErrorOccured(new ErrorOccuredEventArgs(ex.Message, ErrorOccuredType.AfterInstall));
                        return;
                    }

                    if (result == null)
                    {
                        OnCanceled();
                        return;
                    }

                    LoggingManager.TraceInformation("Installation von {0}: {1}".FormatString(files[i].Value, result));
                    if (result == MsiError.ERROR_SUCCESS_REBOOT_REQUIRED)
                    {
                        rebootRequired = true;
                    }
                    else if (result != MsiError.ERROR_SUCCESS)
                    {
                        OnErrorOccured(new ErrorOccuredEventArgs("Die Installation von {0} ist fehlgeschlagen: {1} ({2}).".FormatString(files[i].Value.FileName, result, (int)result), ErrorOccuredType.AfterInstall));
                        return;
                    }
                }

                if (rebootRequired)
                {
                    OnRebootRequired();
                }
            }
            finally
            {
                // A Stop that came before Start (while the installation was being prepared) has ended this run.
                _stopRequested.Reset();
                mailWatcher.Dispose();
                File.Delete(mailBox.FileName);
            }
        }

        /// <summary>
        /// Stops the installation: the file being installed is no longer waited for and no further file is handed over.
        /// </summary>
        public void Stop()
        {
            _stopRequested.Set();
        }

        /// <summary>
        /// Builds the installation files of the downloaded setups and patches, each with the path of its download.
        /// </summary>
        private List<KeyValuePair<string, InstFile>> GetInstallationFiles(UpdateInstallationCollection updates)
        {
            var files = new List<KeyValuePair<string, InstFile>>();
            if (updates.BundleInstallations != null)
            {
                foreach (BundleInstallation bundleInstallation in updates.BundleInstallations)
                {
                    foreach (BundleInstallation descendant in bundleInstallation.Descendants)
                    {
                        if (!string.IsNullOrEmpty(descendant.LocalFilePath))
                        {
                            files.Add(CreateInstallationFile(new ExeFile() { PackageCode = descendant.Id }, descendant.LocalFilePath, descendant.BundleToInstall.Download));
                        }
                    }
                }
            }

            if (updates.ProductInstallations != null)
            {
                foreach (ProductInstallation productInstallation in updates.ProductInstallations)
                {
                    foreach (PatchInstallation patchInstallation in productInstallation.PatchInstallations)
                    {
                        if (!string.IsNullOrEmpty(patchInstallation.LocalFilePath))
                        {
                            InstFile file = patchInstallation.IsOnlyMsp ? (InstFile)new MspFile() : new ExeFile();
                            file.PackageCode = patchInstallation.PatchToInstall.PackageCode;
                            file.CommandLine = patchInstallation.PatchToInstall.CommandLine;
                            files.Add(CreateInstallationFile(file, patchInstallation.LocalFilePath, patchInstallation.PatchToInstall.RequestDownload));
                        }
                    }
                }
            }

            return files;
        }

        /// <summary>
        /// Completes the installation file with the file name and the hash the update server gave for the download.
        /// </summary>
        private KeyValuePair<string, InstFile> CreateInstallationFile(InstFile file, string localFilePath, Data.DownloadFile download)
        {
            string path = Path.Combine(_downloadFolder, localFilePath);
            file.FileName = Path.GetFileName(path);
            file.Hash = download.Hash;
            return new KeyValuePair<string, InstFile>(path, file);
        }

        /// <summary>
        /// Copies the file into the service's installation folder, mails it to the service and waits for the result.
        /// </summary>
        /// <returns>The service's result, or null when <see cref="Stop"/> ended the wait.</returns>
        private MsiError? Install(string path, InstFile file, ProcessMailBox mailBox)
        {
            File.Copy(path, Path.Combine(InstallationDirectory, file.FileName), true);
            _resultArrived.Reset();
            var serviceMailBox = new ProcessMailBox(SERVICE_MAILBOX_NAME, MAILBOX_SIZE);
            if (!serviceMailBox.TryWriteContent(new MailObject(new MailCommand(MailCommands.InstFile, file), mailBox.Name, mailBox.FileName)))
            {
                throw new InvalidOperationException("Der Installationsdienst nimmt keine Aufträge an ({0}).".FormatString(serviceMailBox.FileName));
            }

            return WaitHandle.WaitAny(new WaitHandle[] { _resultArrived, _stopRequested }) == 0 ? _result : (MsiError?)null;
        }

        private void mailWatcher_NewMailArrived(object sender, NewMailEventArgs e)
        {
            var mailCommand = e.NewContent.Obj as MailCommand;
            if (mailCommand != null && mailCommand.Command == MailCommands.InstallResult)
            {
                _result = (MsiError)mailCommand.Message;
                _resultArrived.Set();
            }
        }

        private void OnProgress(ProgressEventArgs e)
        {
            if (Progress != null)
                Progress(this, e);
        }

        private void OnRebootRequired()
        {
            if (RebootRequired != null)
                RebootRequired(this, EventArgs.Empty);
        }

        private void OnErrorOccured(ErrorOccuredEventArgs e)
        {
            LoggingManager.TraceError(e.Message);
            if (ErrorOccured != null)
                ErrorOccured(this, e);
        }

        private void OnCanceled()
        {
            LoggingManager.TraceInformation("Installation abgebrochen");
            if (Canceled != null)
                Canceled(this, EventArgs.Empty);
        }

        #endregion Methods

        #region IDisposable

        /// <summary>
        /// Stops a running installation.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _stopRequested.Set();
            }
        }

        #endregion IDisposable
    }
}
