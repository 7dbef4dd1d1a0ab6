using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpBits.Base;
using SYRIVO.Helper.Common;
using SYRIVO.Helper.Diagnostics;
using SYRIVO.Setup.Updater.Data;
using SYRIVO.Setup.Updater.Helper.Common;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// Klasse die den Dateidownload per BITS steuert: one BITS job per file, named with the
    /// <see cref="DownloadSignature"/>, progress taken from the jobs, files taken over into the
    /// <see cref="DownloadFolder"/> when transferred, errors and suspended jobs reported.
    /// </summary>
    public class DownloadManager : IDisposable
    {
        #region Members (6)

        // Private Members (6) 

        /// <summary>
        /// The connection to BITS; made again on first use after <see cref="Dispose()"/>.
        /// </summary>
        private BitsManager _bitsManager;

        /// <summary>
        /// The files to download (Has to be filled before start).
        /// </summary>
        private IList<DownloadFile> _filesToDownload = new SynchronizedCollection<DownloadFile>();

        /// <summary>
        /// Whether the current download was started by the user (passed on with errors).
        /// </summary>
        private bool _manuallyInitiated;

        private bool _isBusy;

        private string _downloadFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SYRIVO", "Updater", "Downloads");

        private readonly Object _syncRoot = new Object();

        #endregion Members 

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadManager"/> class and connects to BITS.
        /// </summary>
        protected DownloadManager()
        {
            Connect();
        }

        #endregion Constructors 

        #region Events (6)

        /// <summary>
        /// Raised when every file of <see cref="FilesToDownload"/> is downloaded (with the local paths set).
        /// </summary>
        public event EventHandler<AllFilesDownloadedEventArgs> AllFilesDownloaded;

        /// <summary>
        /// Raised when a download failed.
        /// </summary>
        public event EventHandler<ErrorOccuredEventArgs> ErrorOccured;

        /// <summary>
        /// Raised when the state or progress of a download changed.
        /// </summary>
        public event EventHandler DownloadProgess;

        /// <summary>
        /// Raised with a message of the downloader (a download was suspended).
        /// </summary>
        public event EventHandler<NewMessageEventArgs> NewMessage;

        /// <summary>
        /// Raised for each file <see cref="RestoreDownloadCollection"/> takes over from the saved jobs.
        /// </summary>
        public event EventHandler<FileAddedEventArgs> FileAdded;

        /// <summary>
        /// Raised for each file dropped from the list by <see cref="CancelDownload"/> or <see cref="Stop"/>.
        /// </summary>
        public event EventHandler<FileRemovedEventArgs> FileRemoved;

        #endregion Events 

        #region Properties (7)

        /// <summary>
        /// Gets or sets the folder the downloaded files are saved to.
        /// </summary>
        public string DownloadFolder
        {
            get { return _downloadFolder; }
            set { _downloadFolder = value; }
        }

        /// <summary>
        /// Gets or sets the signature that marks the BITS jobs of this download manager.
        /// </summary>
        public string DownloadSignature { get; set; }

        /// <summary>
        /// Gets the files to download.
        /// </summary>
        public IList<DownloadFile> FilesToDownload
        {
            get { return _filesToDownload; }
        }

        /// <summary>
        /// Gets whether a download was started and has not yet ended (all downloaded, failed or stopped).
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            protected set { _isBusy = value; }
        }

        /// <summary>
        /// Gets whether a file of the list is still waiting, loading or paused.
        /// </summary>
        public bool IsDownloading
        {
            get { return GetDownloadingFiles().Any(); }
        }

        /// <summary>
        /// Gets the downloaded part of all files as a fraction from 0 to 1 (0 while no size is known).
        /// </summary>
        public double PercentDownloaded
        {
            get
            {
                long total = 0;
                long transferred = 0;
                foreach (var file in Snapshot())
                {
                    total += file.BytesTotal;
                    transferred += file.BytesTransferred;
                }
                return total == 0 ? 0 : (double)transferred / total;
            }
        }

        /// <summary>
        /// Gets the connection to BITS, connecting again after <see cref="Dispose()"/>.
        /// </summary>
        private BitsManager Bits
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_bitsManager == null)
                    {
                        Connect();
                    }
                    return _bitsManager;
                }
            }
        }

        #endregion Properties 

        #region Methods

        // Public Methods 

        /// <summary>
        /// Answers whether BITS can be reached through its API. Only when it can't, the BITS service
        /// is started (<see cref="BitsUtil"/>) and BITS asked again.
        /// </summary>
        public static bool CheckBitsService()
        {
            if (IsBitsReachable())
            {
                return true;
            }

            try
            {
                try
                {
                    BitsUtil.StartBitsService();
                }
                catch (Exception ex)
                {
                    LoggingManager.TraceWarning("Der BITS-Dienst konnte nicht gestartet werden '{0}'.".FormatString(ex.Message));
                    BitsUtil.TryStartBitsServiceAsAdmin();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.TraceError("Der BITS-Dienst ist nicht verfügbar '{0}'.".FormatString(ex.ToString()));
                return false;
            }

            return IsBitsReachable();
        }

        /// <summary>
        /// Startet den Downloadprozess: a BITS job for each file of <see cref="FilesToDownload"/> that
        /// has none yet, every job of the list resumed but one the user suspended.
        /// </summary>
        /// <param name="priority">Die zu verwendende Priorität für den BITSJob</param>
        /// <param name="manuallyInitiated">Handelt es sich um eine manuelle Ausführung?</param>
        public void Start(JobPriority priority, bool manuallyInitiated)
        {
            _manuallyInitiated = manuallyInitiated;
            IsBusy = true;
            Directory.CreateDirectory(DownloadFolder);

            foreach (var file in Snapshot())
            {
                if (file.Status == DownloadFileStatusType.Completed)
                {
                    continue;
                }
                if (file.Url == null)
                {
                    LoggingManager.TraceWarning("Die Datei '{0}' hat keine Adresse und wird nicht geladen.".FormatString(file.DisplayName));
                    continue;
                }

                BitsJob job = GetCorrespondingJob(file.Url);
                if (job == null)
                {
                    string displayName = String.IsNullOrEmpty(file.DisplayName)
                        ? string.Format(StringResourcesType.References.GUIDownload, DownloadSignature, GetFileName(file))
                        : file.DisplayName;
                    job = Bits.CreateJob(displayName, JobType.Download);
                    try
                    {
                        job.Description = DownloadSignature;
                        job.AddFile(file.Url.ToString(), Path.Combine(DownloadFolder, GetFileName(file)));
                    }
                    catch (Exception)
                    {
                        // A job without its file would stay in the queue.
                        job.Cancel();
                        throw;
                    }
                }
                else if (job.State == JobState.Suspended)
                {
                    // Suspended by the user (SuspendDownload): stays so until ResumeDownload.
                    UpdateFiles(job);
                    continue;
                }
                job.Priority = priority;

                if (job.State == JobState.Transferred)
                {
                    TakeOver(job);
                }
                else
                {
                    LoggingManager.TraceInformation("Download von '{0}' wird gestartet.".FormatString(file.Url));
                    job.Resume();
                    UpdateFiles(job);
                }
            }

            CheckAllFilesDownloaded();
        }

        /// <summary>
        /// Stops the download: cancels the jobs of all files and empties the list.
        /// </summary>
        public void Stop()
        {
            foreach (var file in Snapshot())
            {
                CancelDownload(file);
            }
            IsBusy = false;
        }

        /// <summary>
        /// Answers whether a file of the same address is in the list already (waiting, loading or downloaded).
        /// </summary>
        public bool Exists(DownloadFile file)
        {
            return Snapshot().Any(f => f.Url != null && f.Url.Equals(file.Url));
        }

        /// <summary>
        /// Gets the BITS job of this download manager that downloads the given address, or null.
        /// </summary>
        public BitsJob GetCorrespondingJob(Uri url)
        {
            if (url == null)
            {
                return null;
            }

            return GetOwnJobs().FirstOrDefault(job => job.EnumFiles().Any(f => f.RemoteName == url.ToString()));
        }

        /// <summary>
        /// Gets the files of the list that are still waiting, loading or paused.
        /// </summary>
        public IEnumerable<DownloadFile> GetDownloadingFiles()
        {
            return Snapshot().Where(IsDownloadingFile).ToList();
        }

        /// <summary>
        /// Gets the files of the given id that are still waiting, loading or paused.
        /// </summary>
        public IEnumerable<DownloadFile> GetDownloadingFiles(Guid id)
        {
            return GetDownloadingFiles().Where(f => f.Id == id).ToList();
        }

        /// <summary>
        /// Cancels the job of the file and drops the file from the list.
        /// </summary>
        public void CancelDownload(DownloadFile file)
        {
            BitsJob job = GetCorrespondingJob(file.Url);
            if (job != null)
            {
                job.Cancel();
            }
            if (_filesToDownload.Remove(file))
            {
                OnFileRemoved(file);
            }
        }

        /// <summary>
        /// Suspends the job of the file.
        /// </summary>
        public void SuspendDownload(DownloadFile file)
        {
            BitsJob job = GetCorrespondingJob(file.Url);
            if (job != null && job.State != JobState.Transferred)
            {
                job.Suspend();
            }
        }

        /// <summary>
        /// Resumes the job of the file (also one that failed).
        /// </summary>
        public void ResumeDownload(DownloadFile file)
        {
            BitsJob job = GetCorrespondingJob(file.Url);
            if (job != null && job.State != JobState.Transferred)
            {
                job.Resume();
            }
        }

        /// <summary>
        /// Takes the saved jobs of this download manager into the list (a file of the same address
        /// is updated, not added twice) and raises <see cref="FileAdded"/> for each.
        /// </summary>
        public void RestoreDownloadCollection()
        {
            foreach (BitsJob job in GetOwnJobs())
            {
                BitsFile bitsFile = job.EnumFiles().FirstOrDefault();
                if (bitsFile == null)
                {
                    continue;
                }

                Uri url = new Uri(bitsFile.RemoteName);
                DownloadFile file = Snapshot().FirstOrDefault(f => url.Equals(f.Url));
                if (file == null)
                {
                    file = new DownloadFile() { Id = job.JobId, DisplayName = job.DisplayName, Url = url };
                    _filesToDownload.Add(file);
                }

                if (job.State == JobState.Transferred)
                {
                    TakeOver(job);
                }
                else
                {
                    UpdateFiles(job);
                }
                OnFileAdded(file);
            }
        }

        /// <summary>
        /// Raises the <see cref="ErrorOccured"/> event.
        /// </summary>
        protected void RaiseErrorOccured(object sender, ErrorOccuredEventArgs e)
        {
            var handler = ErrorOccured;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        // Private Methods 

        private static bool IsBitsReachable()
        {
            try
            {
                using (var bitsManager = new BitsManager())
                {
                    bitsManager.EnumJobs(JobOwner.CurrentUser);
                }
                return true;
            }
            catch (Exception ex)
            {
                LoggingManager.TraceWarning("BITS ist nicht erreichbar '{0}'.".FormatString(ex.Message));
                return false;
            }
        }

        private static bool IsDownloadingFile(DownloadFile file)
        {
            return file.Url != null
                && (file.Status == DownloadFileStatusType.WaitingForConnection
                    || file.Status == DownloadFileStatusType.Loading
                    || file.Status == DownloadFileStatusType.Paused);
        }

        /// <summary>
        /// The name the file gets in the download folder: the last part of its address.
        /// </summary>
        private static string GetFileName(DownloadFile file)
        {
            string name = Path.GetFileName(file.Url.LocalPath);
            return String.IsNullOrEmpty(name) ? file.Id.ToString("N") : name;
        }

        private void Connect()
        {
            _bitsManager = new BitsManager();
            _bitsManager.OnJobModified += bitsManager_OnJobModified;
            _bitsManager.OnJobTransferred += bitsManager_OnJobTransferred;
            _bitsManager.OnJobError += bitsManager_OnJobError;
        }

        private DownloadFile[] Snapshot()
        {
            lock (((SynchronizedCollection<DownloadFile>)_filesToDownload).SyncRoot)
            {
                return _filesToDownload.ToArray();
            }
        }

        private IEnumerable<BitsJob> GetOwnJobs()
        {
            return Bits.EnumJobs(JobOwner.CurrentUser).Values.Where(job => job.Description == DownloadSignature).ToList();
        }

        /// <summary>
        /// The files of the list that the job downloads.
        /// </summary>
        private DownloadFile[] GetFiles(BitsJob job)
        {
            var remoteNames = job.EnumFiles().Select(f => f.RemoteName).ToList();
            return Snapshot().Where(f => f.Url != null && remoteNames.Contains(f.Url.ToString())).ToArray();
        }

        /// <summary>
        /// The files of the list that the job downloads, when it is a job of this download manager.
        /// </summary>
        private DownloadFile[] GetOwnFiles(BitsJob job)
        {
            return job.Description == DownloadSignature ? GetFiles(job) : new DownloadFile[0];
        }

        /// <summary>
        /// Copies state and progress of the job to its files that are not downloaded yet; true when a
        /// file went into the suspended state.
        /// </summary>
        private bool UpdateFiles(BitsJob job)
        {
            JobState state = job.State;
            JobProgress progress = job.Progress;
            BitsError error = job.Error;
            bool suspended = false;
            lock (_syncRoot)
            {
                // A file taken over meanwhile (on the transferring thread) keeps its state.
                foreach (var file in GetFiles(job).Where(f => f.Status != DownloadFileStatusType.Completed))
                {
                    DownloadFileStatusType status = DownloadFileStatusMapper.MapToDownloadFileStatusType(state);
                    suspended |= status == DownloadFileStatusType.Paused && file.Status != DownloadFileStatusType.Paused;
                    if (status != DownloadFileStatusType.Completed)
                    {
                        // Completed comes with the local path, when the file is taken over (TakeOver).
                        file.Status = status;
                    }
                    file.StatusText = error == null ? null : error.Description;
                    file.BytesTotal = progress.BytesTotal == ulong.MaxValue ? 0 : (long)progress.BytesTotal;
                    file.BytesTransferred = (long)progress.BytesTransferred;
                }
            }
            return suspended;
        }

        /// <summary>
        /// Completes a transferred job, so its files are saved in the download folder, and sets their local paths.
        /// </summary>
        private void TakeOver(BitsJob job)
        {
            UpdateFiles(job);
            var localNames = job.EnumFiles().ToDictionary(f => f.RemoteName, f => f.LocalName);
            try
            {
                job.Complete();
            }
            catch (InvalidOperationException)
            {
                // Start and the transferring thread both found the job transferred: the other one took it over.
                return;
            }
            lock (_syncRoot)
            {
                foreach (var file in GetFiles(job))
                {
                    file.LocalFilePath = localNames[file.Url.ToString()];
                    file.Status = DownloadFileStatusType.Completed;
                    LoggingManager.TraceInformation("Download von '{0}' nach '{1}' abgeschlossen.".FormatString(file.Url, file.LocalFilePath));
                }
            }
        }

        /// <summary>
        /// Ends the download when every file of the list is downloaded.
        /// </summary>
        private void CheckAllFilesDownloaded()
        {
            lock (_syncRoot)
            {
                DownloadFile[] files = Snapshot().Where(f => f.Url != null).ToArray();
                if (!IsBusy || files.Any(f => f.Status != DownloadFileStatusType.Completed))
                {
                    return;
                }
                IsBusy = false;
                if (files.Length == 0)
                {
                    return;
                }
            }

            var handler = AllFilesDownloaded;
            if (handler != null)
            {
                handler(this, new AllFilesDownloadedEventArgs(_filesToDownload));
            }
        }

        private void OnDownloadProgess()
        {
            var handler = DownloadProgess;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnFileAdded(DownloadFile file)
        {
            var handler = FileAdded;
            if (handler != null)
            {
                handler(this, new FileAddedEventArgs(file));
            }
        }

        private void OnFileRemoved(DownloadFile file)
        {
            var handler = FileRemoved;
            if (handler != null)
            {
                handler(this, new FileRemovedEventArgs(file));
            }
        }

        private void bitsManager_OnJobModified(object sender, NotificationEventArgs e)
        {
            if (GetOwnFiles(e.Job).Length == 0 || e.Job.State == JobState.Transferred || e.Job.State == JobState.Error)
            {
                // Not a job of this list; transferred and failed jobs are reported by OnJobTransferred and OnJobError.
                return;
            }
            if (UpdateFiles(e.Job))
            {
                var handler = NewMessage;
                if (handler != null)
                {
                    handler(this, new NewMessageEventArgs("Der Download '{0}' wurde angehalten.".FormatString(e.Job.DisplayName)));
                }
            }
            OnDownloadProgess();
        }

        private void bitsManager_OnJobTransferred(object sender, NotificationEventArgs e)
        {
            if (GetOwnFiles(e.Job).Length == 0)
            {
                // A job of another download manager, or of a file not in the list yet.
                return;
            }
            TakeOver(e.Job);
            OnDownloadProgess();
            CheckAllFilesDownloaded();
        }

        private void bitsManager_OnJobError(object sender, ErrorNotificationEventArgs e)
        {
            if (GetOwnFiles(e.Job).Length == 0)
            {
                return;
            }
            UpdateFiles(e.Job);
            string message = "Der Download '{0}' ist fehlgeschlagen: {1}".FormatString(e.Job.DisplayName, e.Error.Description);
            LoggingManager.TraceError(message);
            if (!GetDownloadingFiles().Any())
            {
                IsBusy = false;
            }
            RaiseErrorOccured(this, new ErrorOccuredEventArgs(message, ErrorOccuredType.BeforeInstall, _manuallyInitiated));
        }

        #endregion Methods 

        #region I Disposable

        /// <summary>
        /// Releases the connection to BITS; the jobs go on. The next use connects again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_syncRoot)
                {
                    if (_bitsManager != null)
                    {
                        _bitsManager.OnJobModified -= bitsManager_OnJobModified;
                        _bitsManager.OnJobTransferred -= bitsManager_OnJobTransferred;
                        _bitsManager.OnJobError -= bitsManager_OnJobError;
                        _bitsManager.Dispose();
                        _bitsManager = null;
                    }
                }
            }
        }

        #endregion
    }
}
