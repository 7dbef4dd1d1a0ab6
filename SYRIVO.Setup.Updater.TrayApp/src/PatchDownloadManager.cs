using System;
using System.Collections.Generic;
using System.Linq;
using SharpBits.Base;
using SYRIVO.Setup.Updater.Data;
using SYRIVO.Setup.Helper.Msi;
using SYRIVO.Setup.Updater.Model.Properties;
using System.Threading;
using System.Reflection;
using System.ServiceProcess;
using SYRIVO.Setup.Updater.Interfaces;
using SYRIVO.Setup.Updater.Model;
using System.Collections.ObjectModel;
using SYRIVO.Setup.Helper.Common;
using SYRIVO.Setup.Updater.Helper.Common;

using SYRIVO.Helper.Diagnostics;
using SYRIVO.Helper.Common;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// Klasse die den Dateidownload für Patches per BITS steuert.
    /// </summary>
    public partial class PatchDownloadManager : DownloadManager
    {
        #region Members (2)

        // Private Members (2) 

        /// <summary>
        /// the patches to download (Has to be set before start).
        /// </summary>
        private IList<PatchInstallation> patchesToDownload = new SynchronizedCollection<PatchInstallation>();

        /// <summary>
        /// This lock serializes Start, so concurrent callers cannot fill FilesToDownload at the
        /// same time.
        /// </summary>
        private Object _lock = new Object();

        #endregion Members 

        #region Constructors (1)

        // Private Constructors (1) 

        /// <summary>
        /// Prevents a default instance of the <see cref="PatchDownloadManager"/> class from being created.
        /// </summary>
        private PatchDownloadManager()
        {
            // The signature must be set before any Start, because Start uses it to build each
            // display name.
            DownloadSignature = CommonConstants.PatchDownloadSignature;
        }

        #endregion Constructors 

        #region Properties (2)

        // Private Fields (1) 

        private static Lazy<PatchDownloadManager> _lazy = new Lazy<PatchDownloadManager>(() => new PatchDownloadManager(), LazyThreadSafetyMode.ExecutionAndPublication);

        // Public Properties (2) 
        
        /// <summary>
        /// Gets the single instance of the <see cref="PatchDownloadManager"/> class.
        /// </summary>
        /// <value>The Instance.</value>
        public static PatchDownloadManager Instance
        {
            // The private constructor plus a Lazy in ExecutionAndPublication mode means only one
            // instance is ever created, even under concurrent first access.
            get { return _lazy.Value; }
        }

        /// <summary>
        /// Gets the patches that are to be downloaded.
        /// </summary>
        public IList<PatchInstallation> PatchesToDownload
        {
            get { return this.patchesToDownload; }
        }

        #endregion Properties 

        #region Methods (5)

        // Public Methods (5) 

        /// <summary>
        /// Startet den Downloadprozess unter Verwendung der angegebenen Einstellungen.
        /// </summary>
        public void Start()
        {
            Start(JobPriority.Normal, false);
        }

        /// <summary>
        /// Startet den Downloadprozess unter Verwendung der angegebenen Einstellungen.
        /// </summary>
        /// <param name="priority">Die zu verwendende Priorität für den BITSJob</param>
        /// <param name="manuallyInitiated">Handelt es sich um eine manuelle Ausführung?</param>
        public void Start(JobPriority priority, bool manuallyInitiated)
        {
            try
            {
                lock (_lock)
                {
                    IsBusy = true;

                    // Every call adds all patches to FilesToDownload again. This method does not
                    // clear that list beforehand.
                    foreach (PatchInstallation pi in PatchesToDownload)
                    {
                        var displayName = string.Format(StringResourcesType.References.GUIDownload, DownloadSignature, pi.PatchToInstall.PackageCode);
                        // The request URL is the only link between a patch and its BITS job.
                        // GetCorrespondingRequestJob and GetCorrespondingPatchInstallation both
                        // match on it.
                        FilesToDownload.Add(new DownloadFile() { Id = pi.Id, DisplayName = displayName, Url = pi.PatchToInstall.RequestDownload.Url });
                    }

                    base.Start(priority, manuallyInitiated);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are not passed to the caller. They are logged and reported through
                // ErrorOccured as BeforeInstall, carrying manuallyInitiated along.
                LoggingManager.TraceError("Es ist ein Fehler beim Start aufgetreten '{0}'.".FormatString(ex.ToString()));
                RaiseErrorOccured(this, new ErrorOccuredEventArgs(ex.Message, ErrorOccuredType.BeforeInstall, manuallyInitiated));
            }
        }

        /// <summary>
        /// Gets the corresponding request job.
        /// </summary>
        /// <param name="patch">The patch.</param>
        /// <returns></returns>
        public BitsJob GetCorrespondingRequestJob(Patch patch)
        {
            if (patch == null)
            {
                throw new ArgumentNullException("patch");
            }
            else
            {
                // The job is looked up by the URL of the patch's RequestDownload, not by package
                // code.
                return GetCorrespondingJob(patch.RequestDownload.Url);
            }
        }

        /// <summary>
        /// Gets the corresponding patch installation for the passed job.
        /// </summary>
        public PatchInstallation GetCorrespondingPatchInstallation(BitsJob job)
        {
            if (job == null)
            {
                throw new ArgumentNullException("job");
            }

            foreach (var pi in PatchesToDownload)
            {
                // The first patch whose URL equals any file's RemoteName is returned, using an
                // exact, case-sensitive comparison. If nothing matches, the result is null.
                BitsFiles bitsFiles = job.EnumFiles();
                if (bitsFiles != null)
                {
                    foreach (SharpBits.Base.BitsFile bitsFile in bitsFiles)
                    {
                        if (bitsFile.RemoteName == pi.PatchToInstall.RequestDownload.Url.ToString())
                        {
                            return pi;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the downloadinginformation from the <see cref="SharpBits.Base.BitsJobCollection">BitsJobCollection</see> for downloading 
        /// patches mathing the criterias in the correlating <see cref="SharpBits.Base.JobState">JobState</see>.
        /// </summary>
        /// <param name="state">The needed state so take.</param>
        /// <returns>A enumeration of <see cref="PatchInstallation">PatchInstallations</see>.</returns>
        public IEnumerable<PatchInstallation> GetDownloadingPatches(JobState state)
        {
            var allItems = new ObservableCollection<PatchInstallation>();
            LoggingManager.TraceVerbose("Start patches from downloading jobs");

            BitsJob job;
            JobState jobState;
            
            // Release visibile patch infos
            foreach (var pi in PatchesToDownload)
            {
                LoggingManager.TraceVerbose("Request epilogue of correlating job");
                job = GetCorrespondingRequestJob(pi.PatchToInstall);
                // Patches without a matching job are skipped.
                if (job != null)
                {
                    jobState = job.State;

                    bool addPatchItem = false;
                    // JobState.All accepts every job state. Any other value requires an exact
                    // match with the job's current state.
                    switch (state)
                    {
                        case JobState.All:
                            addPatchItem = true;
                            break;
                        default:
                            if (jobState.Equals(state))
                            {
                                addPatchItem = true;
                            }
                            break;
                    }
                    if (addPatchItem)
                    {
                        // A copy is added, carrying the job's current state. The entries in
                        // PatchesToDownload are never modified here.
                        allItems.Add(new PatchInstallation()
                        {
                            Id = pi.Id,
                            ProductCodeToUpdate =  pi.ProductCodeToUpdate,
                            IsOnlyMsp = pi.IsOnlyMsp,
                            IsCritical = pi.IsCritical,
                            PatchToInstall = pi.PatchToInstall,
                            PreLicStage = pi.PreLicStage,
                            State = jobState
                        });
                    }
                }
            }
            LoggingManager.TraceVerbose("Finished and return results");

            // The result is empty when no patch qualifies. It is never null.
            return allItems;
        }

        #endregion Methods 

        #region I Disposable

        /// <summary>
        /// Performs the tasks defined by the <see cref="DownloadManager.Dispose()" /> method.
        /// </summary>
        public new void Dispose()
        {
            // This method hides, rather than overrides, the base Dispose. A call through a
            // DownloadManager reference therefore runs only the base method.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs the tasks defined by the <see cref="DownloadManager.Dispose()" /> method.
        /// </summary>
        ~PatchDownloadManager()
        {
            Dispose(false);
        }

        /// <param name="disposing"></param>
        protected virtual new void Dispose(bool disposing)
        {
            // Only the explicit Dispose path releases the base. The finalizer path does nothing.
            if (disposing)
            {
                base.Dispose();
            }
        }

        #endregion
    }
}
