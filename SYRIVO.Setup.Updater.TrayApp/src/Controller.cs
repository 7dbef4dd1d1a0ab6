/*
 * Drives the tray updater's update cycle. On timer ticks or user requests it asks the update
 * service for patches that match locally installed products, downloads them through the BITS-based
 * download manager, and installs them through the installer client, either on request or when the
 * scheduled alert fires. Progress lives in one shared Status object whose UpdateStatus value works
 * as a state machine: each public step checks it before acting, and the handlers for download
 * manager and installer client events move it forward, to Error, or back to Started. Failed
 * searches and downloads are counted against the configured maximum before an error is reported.
 * Callers subscribe to the events first and then call Init, which loads state and configuration
 * and arms the check timer and the installation alert.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using SYRIVO.Helper.Common;
using SYRIVO.Helper.Diagnostics;
using SYRIVO.Setup.Helper.Network;
using SYRIVO.Setup.Helper.Process;
using SYRIVO.Setup.Updater.Data;
using SYRIVO.Setup.Updater.Interfaces;
using SYRIVO.Setup.Updater.Properties;
using SharpBits.Base;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// Application controller. Main logic resides here.
    /// </summary>
    public class Controller : ModelBase, IDisposable
    {
        #region Private Variables

        /// <summary>
        /// Taken from PatchDownloadManager.Instance in the constructor; its completion, error,
        /// progress and message events feed back into the status below.
        /// </summary>
        private PatchDownloadManager _downloadManager;

        private AutoUpdaterServiceConnectionManager _connectionManager =
            new AutoUpdaterServiceConnectionManager();

        /// <summary>
        /// Shared, persisted state: loaded in Init and saved after each successful search, on
        /// reboot-required and in Dispose. Its UpdateStatus gates the public actions, and any
        /// change away from ReadyToInstall stops a pending shifted installation.
        /// </summary>
        private Status _status = new Status();
        private ConnectivityChecker _connectivityChecker = new ConnectivityChecker();
        private UpdateInstallationCollection _updates;
        private Configuration _configuration = new Configuration();
        
        /// <summary>
        /// Armed only after a reboot-required notice; it then raises RebootRequired again every two
        /// minutes, since a System.Timers.Timer repeats by default.
        /// </summary>
        private System.Timers.Timer _resetTimer = new System.Timers.Timer();
        /// <summary>
        /// Raises ReadyToInstall repeatedly while the status stays ReadyToInstall;
        /// _status_PropertyChanged stops it once the status moves on.
        /// </summary>
        private System.Timers.Timer _shiftInstallationTimer = new System.Timers.Timer();
        /// <summary>
        /// Drives automatic searches: the first tick comes a few seconds after Init, then roughly
        /// every 13 minutes. Connectivity changes and the AutomaticCheck setting start and stop it.
        /// </summary>
        private System.Timers.Timer _checkTimer = new System.Timers.Timer();
        private Alert _alert;
        private InstallerClient _installerClient;
        /// <summary>
        /// Counts search attempts. It is incremented at the start of each search and reset here
        /// only when all files are downloaded or when a search error is finally reported.
        /// </summary>
        private RetryCounter _retryCounter = new RetryCounter();

        #endregion

        #region Events

        public event EventHandler<UpdatesAvailableEventArgs> NewPatchesAvailable;
        public event EventHandler ReadyToInstall;
        public event EventHandler<ErrorOccuredEventArgs> ErrorOccured;
        public event EventHandler InstallationSucceeded;
        public event EventHandler RebootRequired;
        public event EventHandler DownloadProgress;
        public event EventHandler ConfigurationLoadingError;

        #endregion

        public Controller()
        {
            // If the download manager instance cannot be obtained, the constructor throws
            // InvalidOperationException with the BITS failure message, replacing the original
            // exception. The rest only wires handlers; nothing is loaded until Init.
            try
            {
                _downloadManager = PatchDownloadManager.Instance;
            }
            catch
            {
                throw new InvalidOperationException(Resources.UI_BITS_failed);
            }

            _downloadManager.AllFilesDownloaded += downloadManager_AllFilesDownloaded;
            _downloadManager.ErrorOccured += downloadManager_ErrorOccured;
            _downloadManager.DownloadProgess += downloadManagerDownloadProgess;
            _downloadManager.NewMessage += downloadManagerNewMessage;
            _installerClient = new InstallerClient(_downloadManager.DownloadFolder);
            _installerClient.ErrorOccured += installerClient_ErrorOccured;
            _installerClient.RebootRequired += installerClient_RebootRequired;
            _installerClient.Progress += installerClient_Progress;
            _installerClient.Canceled += installerClient_Canceled;
            _configuration.PropertyChanged += configuration_PropertyChanged;
            // Watching the status lets a pending shifted installation be cancelled whenever
            // UpdateStatus leaves ReadyToInstall.
            _status.PropertyChanged += _status_PropertyChanged;
            _shiftInstallationTimer.Elapsed += shiftInstallationTimer_Elapsed;
            _resetTimer.Enabled = false;
            _shiftInstallationTimer.Enabled = false;
            _connectivityChecker.InternetConnected += connectivityChecker_InternetConnected;
            _connectivityChecker.InternetDisconnected += connectivityChecker_InternetDisconnected;
        }
        
        /// <summary>
        /// Copies the download manager's latest message into the status so observers of the status
        /// see it.
        /// </summary>
        private void downloadManagerNewMessage(object sender, NewMessageEventArgs e)
        {
            LoggingManager.TraceInformation(SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_downloadManagerNewMessage_Downloader_message);
            _status.Message = e.Message;
        }

        /// <summary>
        /// Initialization logic puts here. This must be called after the events subscription.
        /// </summary>
        public void Init()
        {
            // Status must be loaded before the check below reads LastChecked, and configuration
            // before UpdateCheckTime, the timer and the alert use it. Init can raise
            // ConfigurationLoadingError, which is why subscribers must attach first.
            _status.Load();
            loadConfiguration();
            // Regenerates the next check time only when the last check is more than a year old,
            // for example a LastChecked of DateTime.MinValue; otherwise the persisted next check
            // time is kept.
            if (DateTime.Now.AddYears(-1) > _status.LastChecked)
            {
                _status.GenerateNextUpdateCheckTime(_configuration.UpdateCheckTime);
            }
            SetupAutomaticCheckTimer();
            SetupAlert();
        }

        /// <summary>
        /// Searches only if the scheduled NextUpdateCheckTime has passed, and passes true as
        /// manuallyInitiated, so any failure is reported at once instead of being retried.
        /// </summary>
        public void SearchForPatchesIfNecessary()
        {
            if (DateTime.Now > UpdateStatus.NextUpdateCheckTime)
            {
                SearchForPatches(true);
            }
        }

        /// <summary>
        /// Requests update to the update server.
        /// </summary>
        public void SearchForPatches(bool manuallyInitiated)
        {
            // Searching is refused while an installation runs or a reboot is pending, so a new
            // result cannot replace the update collection being installed.
            if (UpdateStatus.UpdateStatus != UpdateStatusType.RebootRequired
                && UpdateStatus.UpdateStatus != UpdateStatusType.InstallationInProgress)
            {
                UpdateStatus.UpdateStatus = UpdateStatusType.UpdateSearchInProgress;
                try
                {
                    LoggingManager.TraceStart<Controller>(SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_SearchForPatches_);
                    // Counted before the request so that a failure below already sees this attempt
                    // in ReachedMaxRetries.
                    _retryCounter.Increment(@"Retry count");
                    LoggingManager.TraceInformation(
                        SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_SearchForPatches_Getting_list_of_installed_products_from_registry);
                    var installedProducts = GetInstallationsFromRegistry();
                    LoggingManager.TraceInformation(String.Format(
                        SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_SearchForPatches__0__product_s_found_,
                        installedProducts.Count));
                    // Replaces the whole update collection, so any earlier result, including the
                    // local file paths set on it, is dropped.
                    _updates = new UpdateInstallationCollection(_connectionManager.GetUpdates(installedProducts,
                        _configuration.ConsumerId));
                    LoggingManager.TraceInformation(String.Format(
                        SYRIVO.Setup.Updater.TrayApp.Properties.Resources._0__patch_s_found_in_update_server_,
                        _updates.Count));
                    UpdateStatus.LastChecked = DateTime.Now;
                    // Advances the schedule only after a successful query. A failed automatic
                    // attempt leaves NextUpdateCheckTime in the past, so the next check timer tick
                    // tries again.
                    UpdateStatus.GenerateNextUpdateCheckTime(Configuration.UpdateCheckTime);
                    UpdateStatus.HasUpgrade = _updates.BundleInstallations.IsThereAnyFullUpgrade();
                    UpdateStatus.Save();
                    if (ThereAreUpdates())
                    {
                        UpdateStatus.UpdateStatus = UpdateStatusType.UpdatesAvailable;

                        if(NewPatchesAvailable != null)
                            NewPatchesAvailable(this, new UpdatesAvailableEventArgs(_updates));
                        
                        // Downloads right away when automatic download is on, or when the download
                        // manager reports a download already in progress; otherwise
                        // DownloadUpdates has to be called later.
                        if (_configuration.AutomaticDownload || _downloadManager.IsDownloading)
                        {
                            DownloadUpdates(manuallyInitiated);
                        }
                    }
                    else
                    {
                        LoggingManager.TraceInformation(SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Res_UpToDate);
                        UpdateStatus.UpdateStatus = UpdateStatusType.NoUpdates;
                    }
                }
                catch (Exception ex)
                {
                    LoggingManager.TraceException(ex);
                    // Example with MaxRetries 3 and the error notifier enabled: automatic attempts
                    // one and two fall back to Started and are retried on later ticks; the third
                    // reports Error and resets the counter. A manual search reports on its first
                    // failure.
                    if (ReachedMaxRetries(manuallyInitiated))
                    {
                        _retryCounter.Reset();
                        UpdateStatus.UpdateStatus = UpdateStatusType.Error;
                        UpdateStatus.Message = ex.Message;
                        UpdateStatus.LastErrorType = ErrorOccuredType.BeforeInstall;
                        if (ErrorOccured != null)
                            ErrorOccured(this,
                                new ErrorOccuredEventArgs(Resources.Res_FailedToDownloadPatch,
                                    ErrorOccuredType.BeforeInstall));
                    }
                    else
                    {
                        // Started lets the next check timer tick retry, because the next check
                        // time was not advanced.
                        UpdateStatus.UpdateStatus = UpdateStatusType.Started;
                    }
                }
                finally
                {
                    TraceStop();
                }
            }
        }

        /// <summary>
        /// True for any manual search. For automatic ones it is true only once the count reaches
        /// MaxRetries, and never while NoConnectionErrorNotifier is set, so in that mode automatic
        /// failures are not reported and keep retrying.
        /// </summary>
        private bool ReachedMaxRetries(bool manuallyInitiated)
        {
            return manuallyInitiated || (_retryCounter.Count >= _configuration.MaxRetries && !_configuration.NoConnectionErrorNotifier);
        }

        /// <summary>
        /// Reboots immediately.
        /// </summary>
        public static void Reboot()
        {
            try
            {
                Trace.TraceInformation(SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_OnRebootRequired_Notify);
                // If the reboot request throws, the user is shown an error; either way the finally
                // block shuts the application down.
                ShutdownHelper.Reboot();
            }
            catch
            {
                MessageBox.Show(Resources.Res_FailedToRestart, Resources.UI_An_Error_has_occured,
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Shutdown is run synchronously on the WPF application's dispatcher thread,
                // because Application methods need that thread and Reboot, being static, can be
                // called from any thread.
                Dispatcher.FromThread(Application.Current.Dispatcher.Thread)
                          .Invoke(DispatcherPriority.Normal, (Action) (() => Application.Current.Shutdown(0)));
            }
        }

        /// <summary>
        /// Installs updates and reboots if necessary.
        /// </summary>
        public void Install()
        {
            // Installing needs the ReadyToInstall status, which is set once all files are
            // downloaded; in any other state the call only logs and returns. Via OnAlert it runs
            // on a thread pool thread.
            if (UpdateStatus.UpdateStatus == UpdateStatusType.ReadyToInstall)
            {
                LoggingManager.TraceStart<Controller>(SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_OnInstallLater_);

                UpdateStatus.UpdateStatus = UpdateStatusType.InstallationInProgress;
                LoggingManager.TraceInformation(
                    SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_OnInstallLater_Applying_update_automatically);

                if (Updates.Count > 0)
                {
                    UpdateStatus.UpdateStatus = UpdateStatusType.InstallationInProgress;
                    UpdateStatus.InstallationProgressMessage = SYRIVO.Setup.Updater.TrayApp.Properties.Resources.UI__Preparing;
                    // Prunes unwanted bundle descendants again before installing, the same pruning
                    // done when the download list was built.
                    Updates.BundleInstallations.RemoveUnwantedDescendants();
                    
                    // Start gets a new collection holding the same bundle and product lists. The
                    // check after it reads the status as the installer client's handlers left it:
                    // Error from installerClient_ErrorOccured or the catch, RebootRequired from
                    // the reboot handler, or ReadyToInstall from installerClient_Canceled. If none
                    // of those is set, the status still reads InstallationInProgress and becomes
                    // InstallationSuccess.
                    try
                    {
                        _installerClient.Start(new UpdateInstallationCollection()
                        {
                            BundleInstallations = _updates.BundleInstallations,
                            ProductInstallations = _updates.ProductInstallations
                        });
                    }
                    catch (Exception e)
                    {
                        LoggingManager.TraceException(e);
                        _status.Message = e.Message;
                        _status.UpdateStatus = UpdateStatusType.Error;
                    }
                    //Do not change the status if there is error or reboot is required.
                    if (_status.UpdateStatus != UpdateStatusType.RebootRequired
                        && _status.UpdateStatus != UpdateStatusType.Error
                        && UpdateStatus.UpdateStatus != UpdateStatusType.ReadyToInstall)
                    {
                        _status.UpdateStatus = UpdateStatusType.InstallationSuccess;
                        // BeginInvoke raises InstallationSucceeded asynchronously, so its handlers
                        // do not run on this thread.
                        if(InstallationSucceeded != null)
                            InstallationSucceeded.BeginInvoke(this, null, null, null);
                    }
                    // Set whatever the outcome, including error and cancellation.
                    _status.LastInstalled = DateTime.Now;
                }
                else
                {
                    // Being ready with nothing to install is reported as an after-install error.
                    LoggingManager.TraceError(SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Res_NoFiles);
                    TraceStop();
                    _status.UpdateStatus = UpdateStatusType.Error;
                    _status.Message = Resources.Res_NoFiles;
                    if (ErrorOccured != null)
                        ErrorOccured(this,
                            new ErrorOccuredEventArgs(Resources.Res_NoFiles,
                                ErrorOccuredType.AfterInstall));
                }
            }
            else
            {
                LoggingManager.TraceInformation(SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_OnInstallLater_Not_ready_to_install_);
                TraceStop();
            }
        }

        /// <summary>
        /// Cancel installing updates.
        /// </summary>
        public void CancelInstallation()
        {
            if (UpdateStatus.UpdateStatus == UpdateStatusType.InstallationInProgress)
            {
                // Only tells the installer to stop; this method does not change the status itself,
                // which installerClient_Canceled sets back to ReadyToInstall if the client raises
                // Canceled.
                _installerClient.Stop();
            }
        }

        /// <summary>
        /// Cancel downloading updates.
        /// </summary>
        public void CancelDownload()
        {
            if (UpdateStatus.UpdateStatus == UpdateStatusType.DownloadInProgress)
            {
                // Going back to Started keeps the updates in memory, but DownloadUpdates refuses
                // them until a new search sets UpdatesAvailable again.
                _downloadManager.Stop();
                UpdateStatus.UpdateStatus = UpdateStatusType.Started;
            }
        }

        public void DownloadUpdates(bool manuallyInitiated)
        {
            // Acts only right after a search found updates; in every other status the call does
            // nothing.
            if (UpdateStatus.UpdateStatus == UpdateStatusType.UpdatesAvailable)
            {
                try
                {
                    LoggingManager.TraceStart<Controller>(SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_OnDownloadSelected_Downloading_updates);
                    // If the BITS service check fails, the status becomes Error and a
                    // before-install error is raised without queuing anything.
                    if (DownloadManager.CheckBitsService())
                    {
                        _status.PercentDownloaded = 0;
                        _status.Message = String.Empty;
                        // The list covers every remaining bundle descendant and product patch;
                        // each one is queued in FilesToDownload only if the download manager does
                        // not already have it.
                        var files = GetFilesToBeDownloaded();
                        foreach (var file in files)
                        {
                            //Download only if file doesn't exist.
                            if (!_downloadManager.Exists(file))
                            {
                                LoggingManager.TraceInformation(String.Format(
                                    SYRIVO.Setup.Updater.TrayApp.Properties.Resources._0__asked_for_download, file));
                                _downloadManager.FilesToDownload.Add(file);
                            }
                        }
                        // Updates never returns null, so this catches an empty collection, which
                        // resets the status to Started without starting a transfer.
                        if (Updates == null || Updates.Count < 1)
                        {
                            _status.UpdateStatus = UpdateStatusType.Started;
                            return;
                        }
                        UpdateStatus.UpdateStatus = UpdateStatusType.DownloadInProgress;
                        LoggingManager.TraceInformation(
                            SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_OnDownloadSelected_Transfering_files_);
                        
                        // When ProxySupportsRangeHeader is set the BITS job runs at Normal
                        // priority, otherwise at ForeGround. Completion and failure come back
                        // later through the events wired in the constructor.
                        _downloadManager.Start(_configuration.ProxySupportsRangeHeader ?
                            JobPriority.Normal : JobPriority.ForeGround, manuallyInitiated);
                    }
                    else
                    {
                        UpdateStatus.UpdateStatus = UpdateStatusType.Error;
                        if (ErrorOccured != null)
                            ErrorOccured(this,
                                         new ErrorOccuredEventArgs(Resources.Res_FailedToDownloadPatch,
                                                                   ErrorOccuredType.BeforeInstall));
                    }
                }
                catch (Exception e)
                {
                    UpdateStatus.UpdateStatus = UpdateStatusType.Error;
                    if (ErrorOccured != null)
                        ErrorOccured(this, new ErrorOccuredEventArgs(e.Message, ErrorOccuredType.BeforeInstall));
                }
                finally
                {
                    TraceStop();
                }
            }
        }

        /// <summary>
        /// Builds one DownloadFile per bundle descendant, using the bundle's download URL, and one
        /// per product patch, using the patch's request download URL. The Id later maps each
        /// downloaded file back to its installation. Example: one bundle with two descendants plus
        /// one product with one patch gives three entries.
        /// </summary>
        private List<DownloadFile> GetFilesToBeDownloaded()
        {
            var list = new List<DownloadFile>();
            Updates.BundleInstallations.RemoveUnwantedDescendants();
            foreach (var bundleInstallation in Updates.BundleInstallations)
            {
                foreach (var descendant in bundleInstallation.Descendants)
                {
                    list.Add(new DownloadFile() { Id = descendant.Id, Url = descendant.BundleToInstall.Download.Url });
                }
            }

            foreach (var productInstallation in Updates.ProductInstallations)
            {
                foreach (var patch in productInstallation.PatchInstallations)
                {
                    list.Add(new DownloadFile()
                         {Id = patch.Id, Url = patch.PatchToInstall.RequestDownload.Url});
                }
            }
            return list;
        }

        /// <summary>
        /// automatically installs after a while unless the user action is made.
        /// </summary>
        public void ShiftInstallation()
        {
            if (UpdateStatus.UpdateStatus == UpdateStatusType.ReadyToInstall)
            {
                // 360000 ms is six minutes. The timer repeats, so ReadyToInstall is raised every
                // six minutes until the status leaves ReadyToInstall.
                _shiftInstallationTimer.Interval = 360000;
                _shiftInstallationTimer.Start();
                LoggingManager.TraceInformation(String.Format(
                    SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_ShiftInstallation_Reshift_installation_time__after__0__seconds_,
                    _shiftInstallationTimer.Interval));
            }
        }

        public void SkipTurn()
        {
            _status.SkipTurn = true;
            // Pushes the next automatic search a full day out; setting Started also stops any
            // pending shifted installation.
            _status.NextUpdateCheckTime = DateTime.Now.AddDays(1);
            _status.UpdateStatus = UpdateStatusType.Started;
        }

        public bool IsBusy
        {
            get { return _connectionManager.IsBusy || _downloadManager.IsBusy; }
        }

        public Status UpdateStatus
        {
            get { return _status; }
            // Replacing the Status object raises a change notification named UpdateStatus.
            protected set
            {
                _status = value;
                OnPropertyChanged("UpdateStatus");
            }
        }

        public bool IsDownloading
        {
            get { return _downloadManager != null && _downloadManager.IsDownloading; }
        }

        public Configuration Configuration
        {
            get { return _configuration; }
        }

        public UpdateInstallationCollection Updates
        {
            get
            {
                // Lazily creates an empty collection, so callers never get null, even before the
                // first search.
                if (_updates == null) _updates = new UpdateInstallationCollection();
                return _updates;
            }
        }

        private void loadConfiguration()
        {
            // A failed load is reported through ConfigurationLoadingError but does not stop
            // execution; the code goes on with whatever values the configuration holds.
            if (!_configuration.Load())
            {
                if(ConfigurationLoadingError != null)
                    ConfigurationLoadingError(this, null);
            }
            if (String.IsNullOrWhiteSpace(_configuration.ConsumerId))
            {
                // Without a consumer id, one is generated as the MD5 hash of a new GUID. This
                // class sends it with the update request and the upgrade-code request.
                _configuration.ConsumerId = CommonUtility.GetMD5Hash(Guid.NewGuid());
            }
        }

        void shiftInstallationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread pool thread, because the timer has no synchronizing object, so
            // handlers of ReadyToInstall must not assume the UI thread.
            if(ReadyToInstall != null)
                ReadyToInstall(this, null);
        }

        void downloadManagerDownloadProgess(object sender, EventArgs e)
        {
            Trace.TraceInformation(
                SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_downloadManagerDownloadProgess_updating_Bits_progress);
            // Copies the manager's percentage into the status before notifying, so
            // DownloadProgress handlers read the new value from UpdateStatus.
            _status.PercentDownloaded = _downloadManager.PercentDownloaded;
            if (DownloadProgress != null)
                DownloadProgress(this, null);
        }

        /// <summary>
        /// Records the pending reboot and saves it at once. Setting NextUpdateCheckTime to now
        /// makes the first check tick after Init on the next start eligible to search.
        /// RebootRequired is then raised immediately and repeated by the reset timer.
        /// </summary>
        void installerClient_RebootRequired(object sender, EventArgs e)
        {
            _status.UpdateStatus = UpdateStatusType.RebootRequired;
            _status.Message = Resources.Res_PleaseReboot;
            _status.NextUpdateCheckTime = DateTime.Now;
            _status.LastInstalled = DateTime.Now;
            _status.Save();
            _resetTimer.Interval = 2 * 60 * 1000; //2 minutes
            _resetTimer.Start();
            // With null as the second argument, the ElapsedEventArgs overload is chosen because it
            // is more specific, so this raises RebootRequired instead of calling this method
            // again.
            installerClient_RebootRequired(this, null);
            // The same overload also serves as the reset timer's Elapsed handler, giving the
            // two-minute repeat.
            _resetTimer.Elapsed += installerClient_RebootRequired;
        }

        private void installerClient_Canceled(object sender, EventArgs e)
        {
            // A cancelled installation returns to ReadyToInstall and re-arms the six-minute
            // reminder.
            _status.UpdateStatus = UpdateStatusType.ReadyToInstall;
            ShiftInstallation();
        }

        void installerClient_RebootRequired(object sender, ElapsedEventArgs e)
        {
            if (RebootRequired != null)
                RebootRequired(this, null);
        }

        void installerClient_ErrorOccured(object sender, ErrorOccuredEventArgs e)
        {
            LoggingManager.TraceError(string.Format(SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_downloadManager_ErrorOccured_, e.Message));
            _status.UpdateStatus = UpdateStatusType.Error;
            _status.Message = e.Message;
            _status.LastErrorType = e.ErrorType;
            TraceStop();
            // Subscribers get a fixed resolved message and an AfterInstall type, while the
            // installer's own text and error type stay in the status.
            if (ErrorOccured != null)
                ErrorOccured(this, new ErrorOccuredEventArgs(ResourceStrings.ResolveString(1056973727), ErrorOccuredType.AfterInstall));
        }

        private ProductCollection GetInstallationsFromRegistry()
        {
            try
            {
                // Upgrade codes come from the update service for this consumer id and are then
                // looked up among local installations. Exceptions reach the catch in
                // SearchForPatches, where they count as a failed attempt.
                return LocalInstallation.GetInstalledProductsFromUpgradeCodes(
                    AutoUpdaterServiceConnectionManager.GetUpgradeCodes(_configuration.ConsumerId));
            }
            catch (Exception)
            {
                throw;
            }
        }

        void connectivityChecker_InternetDisconnected(object sender, EventArgs e)
        {
            Trace.TraceInformation(
                SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_connectivityChecker_InternetDisconnected_);
            // Automatic checks pause while offline; the connected handler below starts the timer
            // again.
            _checkTimer.Stop();
        }

        void connectivityChecker_InternetConnected(object sender, EventArgs e)
        {
            Trace.TraceInformation(
    SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_connectivityChecker_InternetConnected_
    );
            _checkTimer.Start();
        }

        private bool ThereAreUpdates()
        {
            return Updates.Count > 0;
        }

        void downloadManager_ErrorOccured(object sender, ErrorOccuredEventArgs e)
        {
            LoggingManager.TraceError(string.Format(SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_connectionManager_ErrorOccured_Error_occured_,
                                                    e.Message));
            // Unlike ReachedMaxRetries, this check does not read NoConnectionErrorNotifier: a
            // manual download or a retry count at MaxRetries reports the error to subscribers.
            if (e.ManuallyInitated || _retryCounter.Count >= _configuration.MaxRetries)
            {
                TraceStop();
                _status.UpdateStatus = UpdateStatusType.Error;
                _status.Message = e.Message;
                if (ErrorOccured != null)
                    ErrorOccured(this, e);
            }
            else
            {
                TraceStop();
                // Below the limit the status falls back to Started, so a later search and download
                // can try again.
                UpdateStatus.UpdateStatus = UpdateStatusType.Started;
            }
        }

        private static void TraceStop()
        {
            LoggingManager.TraceStop<Controller>(SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_TraceStop_);
        }

        void downloadManager_AllFilesDownloaded(object sender, AllFilesDownloadedEventArgs e)
        {
            LoggingManager.TraceInformation(SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_downloadManager_AllFilesDownloaded);
            // A completed download clears the failed-attempt count.
            _retryCounter.Reset();
            // Paths must be set before ReadyToInstall, because Install passes these same
            // installation objects to the installer client.
            UpdateLocalFilePaths(e.DownloadedFiles);
            UpdateProductFilePaths(e.DownloadedFiles);
            UpdateStatus.UpdateStatus = UpdateStatusType.ReadyToInstall;
            if(ReadyToInstall != null)
                ReadyToInstall(this, null);
            // Starts the six-minute reminder cycle.
            ShiftInstallation();
        }

        private void UpdateLocalFilePaths(IList<DownloadFile> downloadFiles)
        {
            foreach (var downloadFile in downloadFiles)
            {
                // Every bundle descendant with a matching Id gets the path, not only the first.
                foreach (var installation in Updates.BundleInstallations.SelectMany(x => x.Descendants).Where(installation => installation.Id == downloadFile.Id))
                {
                    LoggingManager.TraceInformation(string.Format(SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_downloadManager_AllFilesDownloaded_Setting__0__path_to__1_, installation.LocalFilePath, downloadFile.LocalFilePath));
                    installation.LocalFilePath = downloadFile.LocalFilePath;
                }
            }
        }

        private void UpdateProductFilePaths(IList<DownloadFile> downloadFiles)
        {
            foreach (var downloadFile in downloadFiles)
            {
                // Only the first patch with a matching Id gets the path; a downloaded file with no
                // matching patch is ignored here.
                var patchInstallation = Updates.ProductInstallations.SelectMany(x => x.PatchInstallations).FirstOrDefault(innerPatch => innerPatch.Id == downloadFile.Id);
                if (patchInstallation != null)
                {
                    LoggingManager.TraceInformation(string.Format(SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_downloadManager_AllFilesDownloaded_Setting__0__path_to__1_, patchInstallation.PatchToInstall.DisplayName, downloadFile.LocalFilePath));
                    patchInstallation.LocalFilePath = downloadFile.LocalFilePath;
                }
            }
        }

        void _status_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change away from ReadyToInstall, such as Install setting InstallationInProgress,
            // cancels the pending reminder.
            if (e.PropertyName == "UpdateStatus" && _status.UpdateStatus != UpdateStatusType.ReadyToInstall)
            {
                //cancel any shift install...
                if(_shiftInstallationTimer.Enabled)
                    _shiftInstallationTimer.Stop();
            }
        }

        void configuration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Settings take effect at once: AutomaticCheck switches the check timer,
            // AutomaticInstallation arms the alert, and InstallationTime recomputes when it fires.
            // The null checks cover changes raised before SetupAlert has created the alert.
            if ((e.PropertyName == "AutomaticCheck"))
                _checkTimer.Enabled = _configuration.AutomaticCheck;

            if ((e.PropertyName == "AutomaticInstallation") && _alert != null)
                _alert.IsAlertOn = _configuration.AutomaticInstallation;

            if ((e.PropertyName == "InstallationTime") && _alert != null)
                _alert.AlertTime = Status.GetNextInstallationTime(_configuration.InstallationTime);
        }

        void installerClient_Progress(object sender, ProgressEventArgs e)
        {
            UpdateStatus.InstallationProgressMessage = e.ProgressMessage;
        }

        private void SetupAutomaticCheckTimer()
        {
            // The first check comes 3000 to 19158 ms after Init, because Random.Next excludes the
            // upper bound.
            _checkTimer.Interval = new Random().Next(3000, 19159);
            LoggingManager.TraceInformation(String.Format(
                SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_SetupSystemTimer_First_check_will_be__0__seconds_from_now_,
                _checkTimer.Interval));
            _checkTimer.Elapsed += checkTimer_Elapsed;
            // The timer stays stopped when offline or when automatic checks are off; the
            // connectivity and configuration handlers can start it later.
            if (ConnectivityChecker.IsConnectedToInternet() && _configuration.AutomaticCheck)
            {
                _checkTimer.Start();
                LoggingManager.TraceInformation(SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_SetupSystemTimer_);
            }
            else
            {
                LoggingManager.TraceInformation(
                    SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_SetupSystemTimer_Update_checker_is_set_to_manual);
            }
        }

        private void SetupAlert()
        {
            // The alert fires at the next configured installation time and is switched on only
            // when AutomaticInstallation is set.
            _alert = new Alert(Status.GetNextInstallationTime(_configuration.InstallationTime), 5,
                                    _configuration.AutomaticInstallation);
            _alert.AlertRaised += OnAlert;
        }

        private void OnAlert(object sender, EventArgs e)
        {
            // Install runs on a thread pool thread so the alert handler returns at once; the alert
            // is then moved to the next installation time. Install itself does nothing unless the
            // status is ReadyToInstall.
            ThreadPool.QueueUserWorkItem(OnInstallCallback);
            _alert.AlertTime = Status.GetNextInstallationTime(_configuration.InstallationTime);
            _alert.IsAlertOn = _configuration.AutomaticInstallation;
        }

        private void checkTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // After the first tick the interval becomes 772000 to 787999 ms, about 12.9 to 13.1
            // minutes.
            _checkTimer.Interval = new Random().Next(772000, 788000); //13 minutes more
            // Searches only when the schedule is due and the machine is online. The search counts
            // as automatic, so a failure is retried on later ticks.
            if (_status.NextUpdateCheckTime < DateTime.Now && ConnectivityChecker.IsConnectedToInternet())
            {
                SearchForPatches(false);
            }
        }

        private void OnInstallCallback(object state)
        {
            Install();
        }

        #region IDispose

        /// <summary>
        /// Only the disposing path does work: it detaches handlers, saves the status, and disposes
        /// and clears the owned components. The finalizer path does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _downloadManager.AllFilesDownloaded -= downloadManager_AllFilesDownloaded;
                _downloadManager.ErrorOccured -= downloadManager_ErrorOccured;
                _downloadManager.DownloadProgess -= downloadManagerDownloadProgess;
                _downloadManager.NewMessage -= downloadManagerNewMessage;
                _installerClient.ErrorOccured -= installerClient_ErrorOccured;
                _installerClient.RebootRequired -= installerClient_RebootRequired;
                _installerClient.Progress -= installerClient_Progress;
                _configuration.PropertyChanged -= configuration_PropertyChanged;
                _status.PropertyChanged -= _status_PropertyChanged;
                this._shiftInstallationTimer.Elapsed -= this.shiftInstallationTimer_Elapsed;
                _connectivityChecker.InternetConnected -= connectivityChecker_InternetConnected;
                _connectivityChecker.InternetDisconnected -= connectivityChecker_InternetDisconnected;
                // The status is saved before teardown so the schedule and last results are still
                // there after a restart.
                _status.Save();
                _connectivityChecker.Dispose();
                _connectivityChecker = null;
                _connectionManager.Dispose();
                _connectionManager = null;
                _configuration.Dispose();
                _configuration = null;
                _shiftInstallationTimer.Dispose();
                _shiftInstallationTimer = null;
                _installerClient.Dispose();
                _installerClient = null;
                _resetTimer.Dispose();
                _resetTimer = null;
                _checkTimer.Dispose();
                _checkTimer = null;
                _alert.Dispose();
                _alert = null;
                _retryCounter.Dispose();
                _retryCounter = null;
                if (_downloadManager != null)
                    _downloadManager.Dispose();
            }
        }

        public void Dispose()
        {
            Trace.TraceInformation(
                SYRIVO.Setup.Updater.TrayApp.Properties.Resources.Controller_Dispose_Starting_Controller_cleanup___);
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Controller()
        {
            Dispose(false);
        }

        #endregion
    }
}
