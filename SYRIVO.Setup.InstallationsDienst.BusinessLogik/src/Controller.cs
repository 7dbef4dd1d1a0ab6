/*
 * Runs the installation service's logic. It listens on a shared-memory mailbox, installs the files
 * that arrive by mail and answers each request through the reply mailbox named in that mail. The
 * constructor builds the data paths and the mailbox watcher. Start then prepares the directories
 * and blocks the calling thread on an event until Stop or Dispose sets it. Each incoming mail
 * picks the EXE or MSP installer by the file's type and is answered with a Windows Installer
 * result, while IsBusy combines both installers' state for busy queries and for Stop.
 */
using SYRIVO.Helper.Common;
using SYRIVO.Helper.Diagnostics;
using SYRIVO.Setup.Helper.Msi;
using SYRIVO.Setup.Helper.SharedMemory;
using SYRIVO.Setup.Updater;
using SYRIVO.Setup.Updater.Data;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace SYRIVO.Setup.InstallationsDienst.BusinessLogik
{
   public class Controller : IController, IDisposable
    {
        #region Felder

        private readonly string pathDownloadDirectory;
        private readonly string pathInstDirectory;

        private static readonly DateTime lastUpdate = new DateTime(2013, 06, 02);
        private ProcessMailBox PMB;

        private MailWatcher mailWatcher;

        IInstaller exeInstaller = new ExeInstaller() { IsSilent = true };
        IInstaller mspInstaller = new MspInstaller();
        private bool managerIsAlive = false;
        AutoResetEvent _autoResetEvent = new AutoResetEvent(false);
        #endregion

        #region Construtors

        public Controller()
        {
            // The data root is the common application data folder plus this namespace's name, e.g.
            // C:\ProgramData\SYRIVO.Setup.InstallationsDienst.BusinessLogik on a usual system.
            var pathCommonData = string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), HostInfo.GetThisNamespaceName());

            // string.Concat adds no separator, unlike Path.Combine below, so
            // PATH_DOWNLOAD_DIRECTORY_REL must carry its own leading backslash.
            this.pathDownloadDirectory = string.Concat(pathCommonData, Strings.PATH_DOWNLOAD_DIRECTORY_REL);
            this.pathInstDirectory = Path.Combine(pathCommonData, Strings.PATH_INST_DIRECTORY_REL);


            Trace.TraceInformation("--Controller()");

            try
            {
                // Clients address the service by this mailbox name; the same 65535 is passed for
                // every reply mailbox opened per mail.
                PMB = new ProcessMailBox("UpdaterInstallationsDienst", 65535);

                mailWatcher = new MailWatcher(PMB);
                mailWatcher.NewMailArrived += ManagerMailBox_NewMailArrived;
            }
            catch (Exception exc)
            {
                Trace.TraceError("konstruktor mainctrl: {0}", exc.ToString());
                // Rethrown after tracing, so no Controller exists without a working mailbox and
                // watcher.
                throw;
            }
        }
        #endregion

        #region IController
        #region Properties
        public bool IsBusy
        {
            // Busy while either installer is running or while managerIsAlive is set.
            get { return mspInstaller.IsBusy || exeInstaller.IsBusy || managerIsAlive; }
        }
        #endregion Properties

        #region Methoden

        public void Start()
        {
            // Each preparation step has its own try, so a failure to create the directories still
            // lets the rights be tried and the thread still reaches the wait.
            try
            {
                CreateDirectories();
            }
            catch (Exception exc)
            {
                Trace.TraceWarning("Directories konnten nicht eingerichtet werden {0}", exc.ToString());
            }
            try
            {
                SetStandardRights();
                LoggingManager.TraceInformation("directories konnten angelegt werden");
            }
            catch (Exception exc)
            {
                LoggingManager.TraceWarning(CommonExtensions.FormatString("keine rechte für directories konnten nicht vergeben werden: {0}", exc.Message));
            }
            LoggingManager.TraceInformation("---controller/mainthread exit");
            // Blocks until Stop or Dispose sets the event; until then the watcher's events do all
            // the work.
            _autoResetEvent.WaitOne();
            LoggingManager.TraceInformation("--ctrl. thread freigeworden");

        }

        public void Stop()
        {
            this._autoResetEvent.Set();
            // No timeout: Stop returns only once neither installer nor the flag reports busy.
            SpinWait.SpinUntil(() => !this.IsBusy);
        }
        #endregion
        #endregion 


        #region Event Handler
        private void ManagerMailBox_NewMailArrived(object sender, NewMailEventArgs e)
        {
            Trace.TraceInformation("newMailArrived:{0}", e.NewContent);

            // A direct cast, so content whose object is no MailCommand throws here before any
            // reply is sent.
            var mailCommand = (MailCommand)e.NewContent.Obj;
            // Each mail names its own reply mailbox, so answers go only to the sender.
            ProcessMailBox replyMailBox = new ProcessMailBox(e.NewContent.ReplyMailBoxName, e.NewContent.ReplyFileName, 65535);
            // A command matching none of these cases gets no reply at all.
            switch (mailCommand.Command)
            {
                case MailCommands.ServiceInstance:
                    // Every reply carries this service's mailbox name and file, so the receiver
                    // can write back.
                    replyMailBox.TryWriteContent(new MailObject(new MailCommand(MailCommands.KillService, null), PMB.Name, PMB.FileName));
                    break;

                case MailCommands.GetIsBusyCommand:
                    replyMailBox.TryWriteContent(new MailObject(new MailCommand(MailCommands.AnswerCommand, (this.IsBusy ? Strings.MESSAGE_BUSY : Strings.MESSAGE_NOTBUSY)), PMB.Name, PMB.FileName));
                    break;

                case MailCommands.InstFile:
                    InstallFromMail(mailCommand, replyMailBox);
                    break;

            }
        }

        #endregion

        #region 

        /// <summary>
        /// erzeugt benötigte verzeichnisse
        /// </summary>
        private void CreateDirectories()
        {
            Directory.CreateDirectory(this.pathInstDirectory);
            Directory.CreateDirectory(this.pathDownloadDirectory);
        }
        private IInstaller GetInstaller(IInstFile file)
        {
            // Anything that is not an ExeFile, null included, goes to the MSP installer.
            if (file is ExeFile)
            {
                return this.exeInstaller;
            }
            else
            {
                return this.mspInstaller;
            }
        }
        /// <summary>
        /// nimmt die mail zur installation und startet die installation
        /// </summary>
        /// <param name="mailCommand">the mail</param>
        /// <param name="replyMailBox">the sharedmemory mail contact</param>
        private void InstallFromMail(MailCommand mailCommand, ProcessMailBox replyMailBox)
        {
            var instObject = mailCommand.Message as IInstFile;
            // Starts as failure so the reply in finally reports failure unless Install returns
            // normally.
            MsiError instResult = MsiError.ERROR_INSTALL_FAILURE;

            try
            {
                GetInstaller(instObject).Install(instObject);
                instResult = MsiError.ERROR_SUCCESS;
            }
            catch (InstallerException instExc)
            {
                LoggingManager.TraceWarning(CommonExtensions.FormatString("installationsfehler ({0})", instExc.MsiErrorCode));
                instResult = instExc.MsiErrorCode;
            }
            finally
            {
                replyMailBox.TryWriteContent(new MailObject(new MailCommand(MailCommands.InstallResult, instResult), PMB.Name, PMB.FileName));
            }
        }

        /// <summary>
        /// führt die installation über die einzelne installationsdatei aus
        /// </summary>
        /// <param name="file">the file</param>
        private void InstallViaFile(IInstFile file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file muss angegeben werden");
            }

            this.mspInstaller.Install(file);
        }

        /// <summary>
        /// einzelnes Directory einrichten
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="identity"></param>
        private void SetDirectoryRight(String directory, String identity)
        {
            if (directory == null)
                throw new ArgumentNullException("pfulpathes");

            DirectorySecurity ds = Directory.GetAccessControl(directory);
            // The rule is added to the ACL read above, so existing entries stay; it allows reading
            // and creating files, not changing or deleting them.
            ds.AddAccessRule(new FileSystemAccessRule(identity, FileSystemRights.ReadAndExecute | FileSystemRights.CreateFiles, AccessControlType.Allow));
            Directory.SetAccessControl(directory, ds);
        }
        /// <summary>
        /// erlaubt Everyone, die Verzeichnisse zu lesen und Dateien darin anzulegen
        /// </summary>
        private void SetStandardRights()
        {
            // Translating the well-known SID yields the account name in the system's language,
            // which a fixed "Everyone" string would not match.
            var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null)
                .Translate(typeof(NTAccount)) as NTAccount;

            var userName = everyone.ToString();
            // Separate tries so a failure on the install directory still lets the download
            // directory get its rights.
            try
            {
                SetDirectoryRight(pathInstDirectory, userName);
            }
            catch
            {
                LoggingManager.TraceWarning(CommonExtensions.FormatString("konnte Rechte für Directory {0} nicht setzen", pathInstDirectory));
            }
            try
            {
                SetDirectoryRight(pathDownloadDirectory, userName);
            }
            catch
            {
                LoggingManager.TraceWarning(CommonExtensions.FormatString("konnte Rechte für Directory {0} nicht setzen", pathDownloadDirectory));
            }
        }
        #endregion

        #region IDisposable

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Controller()
        {
            this.Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases a thread blocked in Start, so disposing also ends the service loop.
                this._autoResetEvent.Set();
                if (this.mailWatcher != null)
                {
                    // Nulling the field makes a second Dispose skip the watcher.
                    this.mailWatcher.Dispose();
                    this.mailWatcher = null;
                }
            }
        }
        #endregion


        /*******************End of Class*******************************/
    }
}
