/*
 * Tests that drive the process-wide patch download manager against real BITS jobs. Each test
 * instance stops the shared manager and points it at a new temp folder, and Dispose stops it again
 * and deletes that folder. The status mapping and percentage tests check pure calculations. The
 * restore test creates a saved BITS job directly and expects the manager to adopt it. The
 * lifecycle test downloads from an in-memory HTTP server that holds one file at its halfway point,
 * so a suspend can be seen in the middle of a transfer. WaitFor polls because progress arrives on
 * other threads.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SharpBits.Base;
using SYRIVO.Setup.Helper.Common;
using SYRIVO.Setup.Updater.Data;
using SYRIVO.Setup.Updater.TrayApp;
using Xunit;

namespace SYRIVO.Tests.Downloads
{
    /// <summary>
    /// PatchDownloadManager (a process-wide singleton) over the BITS stand-in, downloading from a FileServer.
    /// Each test empties its list first and downloads into a folder of its own. The singleton is shared with
    /// the tray app tests, so these run in their collection.
    /// </summary>
    [Collection(SYRIVO.Tests.Msi.MsiStoreCollection.Name)]
    public class DownloadManagerTests : IDisposable
    {
        readonly PatchDownloadManager manager = PatchDownloadManager.Instance;
        /// <summary>
        /// The GUID in "N" format (32 hex digits, no dashes) gives every test instance its own
        /// folder, so leftover files from other runs are never seen.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "dl-" + Guid.NewGuid().ToString("N"));

        public DownloadManagerTests()
        {
            // Stopping before the folder is set leaves the list empty for this test; the
            // percentage test relies on that by expecting 0 before it adds anything.
            manager.Stop();
            manager.DownloadFolder = folder;
        }

        public void Dispose()
        {
            manager.Stop();
            // The constructor never creates the folder, so a test that downloaded nothing may
            // leave none; hence the existence check before the recursive delete.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        /// <summary>
        /// Polls up to 750 times at 20 ms, about 15 seconds in all, and stops early once the
        /// condition holds. The final Assert evaluates the condition again, so a timeout fails the
        /// test instead of returning quietly.
        /// </summary>
        internal static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 750 && !condition(); i++) Thread.Sleep(20);
            Assert.True(condition());
        }

        [Fact]
        public void StatusMapping_JoinsBitsStatesToTheEnum()
        {
            // BITS and the enum use different names (Transferring/Downloading,
            // Transferred/Downloaded), so each pair is pinned one by one.
            Assert.Equal(DownloadFileStatusType.Queued, DownloadFileStatusMapper.MapToDownloadFileStatusType(JobState.Queued));
            Assert.Equal(DownloadFileStatusType.Downloading, DownloadFileStatusMapper.MapToDownloadFileStatusType(JobState.Transferring));
            Assert.Equal(DownloadFileStatusType.Suspended, DownloadFileStatusMapper.MapToDownloadFileStatusType(JobState.Suspended));
            Assert.Equal(DownloadFileStatusType.Downloaded, DownloadFileStatusMapper.MapToDownloadFileStatusType(JobState.Transferred));
            Assert.Equal(DownloadFileStatusType.Error, DownloadFileStatusMapper.MapToDownloadFileStatusType(JobState.Error));
        }

        [Fact]
        public void PercentDownloaded_IsTheFractionOfAllBytes()
        {
            // With an empty list the result is 0, not a division by zero.
            Assert.Equal(0, manager.PercentDownloaded);
            manager.FilesToDownload.Add(new SYRIVO.Setup.Updater.TrayApp.DownloadFile { BytesTotal = 1000, BytesTransferred = 250 });
            manager.FilesToDownload.Add(new SYRIVO.Setup.Updater.TrayApp.DownloadFile { BytesTotal = 3000, BytesTransferred = 1750 });
            // A file with no sizes adds 0 to both sums, so it does not change the result.
            manager.FilesToDownload.Add(new SYRIVO.Setup.Updater.TrayApp.DownloadFile());
            // Worked: (250 + 1750) / (1000 + 3000) = 2000 / 4000 = 0.5, compared to six places.
            // Averaging the per-file fractions (0.25, 0.583, 0) would give about 0.28 instead.
            Assert.Equal(0.5, manager.PercentDownloaded, 6);
        }

        [Fact]
        public void Restore_TakesSavedJobsIntoTheListOnce()
        {
            // The random file name keeps this URL apart from any saved job that other runs left in
            // BITS.
            var url = new Uri("http://127.0.0.1:9/saved-" + Guid.NewGuid().ToString("N") + ".msp");
            using (var bits = new BitsManager())
            {
                // The job is created and never resumed, so BITS keeps it suspended; restore is
                // expected to show it as Paused.
                var job = bits.CreateJob("Saved", JobType.Download);
                // This description marks the job as a patch download, which restore is expected to
                // look for.
                job.Description = CommonConstants.PatchDownloadSignature;
                job.AddFile(url.ToString(), Path.Combine(folder, "saved.msp"));
            }
            int added = 0;
            EventHandler<FileAddedEventArgs> onAdded = (s, e) => { if (url.Equals(e.AddedFile.Url)) added++; };
            manager.FileAdded += onAdded;
            try
            {
                // Restoring twice checks for duplicates: the list must hold the file once
                // (Assert.Single), while FileAdded is expected to fire on both calls (added == 2).
                manager.RestoreDownloadCollection();
                manager.RestoreDownloadCollection();
            }
            finally { manager.FileAdded -= onAdded; }

            var file = Assert.Single(manager.FilesToDownload, f => url.Equals(f.Url));
            Assert.Equal(2, added);
            Assert.Equal("Saved", file.DisplayName);
            Assert.Equal(DownloadFileStatusType.Paused, file.Status);
            Assert.NotNull(manager.GetCorrespondingJob(url));
        }

        /// <summary>
        /// The calls the download manager program makes: add and start, suspend, continue, stop.
        /// </summary>
        [Fact]
        public void ManagerProgram_AddSuspendContinueStop()
        {
            // 300000 bytes of i * 7 cut to a byte give content that varies, so a misplaced range
            // would show in the byte comparison at the end. Because the file is gated, the server
            // sends 150000 bytes and then waits.
            var data = Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray();
            using (var server = new FileServer { Gated = "big.bin" })
            {
                var big = new SYRIVO.Setup.Updater.TrayApp.DownloadFile { DisplayName = "Big", Url = server.Add("big.bin", data) };
                string message = null;
                SYRIVO.Setup.Updater.TrayApp.DownloadFile removed = null;
                EventHandler<NewMessageEventArgs> onMessage = (s, e) => message = e.Message;
                EventHandler<FileRemovedEventArgs> onRemoved = (s, e) => removed = e.RemovedFile;
                manager.NewMessage += onMessage;
                manager.FileRemoved += onRemoved;
                try
                {
                    manager.FilesToDownload.Add(big);
                    manager.Start();
                    // Half of the data (150000 bytes) is all the gate lets through, so reaching it
                    // proves the transfer is running while still incomplete.
                    WaitFor(() => big.BytesTransferred >= data.Length / 2);
                    Assert.Equal(DownloadFileStatusType.Loading, big.Status);
                    Assert.True(manager.IsDownloading);

                    // Suspending is expected to raise NewMessage; the test waits for that message
                    // before it checks Paused, because the message arrives asynchronously.
                    manager.SuspendDownload(big);
                    WaitFor(() => message != null);
                    Assert.Equal(DownloadFileStatusType.Paused, big.Status);

                    // Adding a download starts the list again; the suspended one stays suspended.
                    var missing = new SYRIVO.Setup.Updater.TrayApp.DownloadFile { Url = server.Url("missing.bin") };
                    // missing.bin was never added to the server, so the server answers 404, which
                    // is expected in both the Error status and its text.
                    manager.FilesToDownload.Add(missing);
                    manager.Start();
                    Assert.Equal(DownloadFileStatusType.Paused, big.Status);
                    WaitFor(() => missing.Status == DownloadFileStatusType.Error);
                    Assert.Contains("404", missing.StatusText);
                    // Cancelling is expected to raise FileRemoved with the same instance, drop the
                    // BITS job and leave only the suspended file in the list.
                    manager.CancelDownload(missing);
                    Assert.Same(missing, removed);
                    Assert.Null(manager.GetCorrespondingJob(missing.Url));
                    Assert.Equal(new[] { big }, manager.FilesToDownload.ToArray());

                    // The gate is a manual-reset event, so once opened it releases any answer
                    // still held, and later full requests are never held again.
                    server.Open();
                    manager.ResumeDownload(big);
                    WaitFor(() => big.Status == DownloadFileStatusType.Completed);
                    // The file is saved in the download folder under the name taken from the URL.
                    Assert.Equal(Path.Combine(folder, "big.bin"), big.LocalFilePath);
                    Assert.Equal(data, File.ReadAllBytes(big.LocalFilePath));
                    // Only the completed file is left, so the fraction is exactly 1.0.
                    Assert.Equal(1.0, manager.PercentDownloaded);
                }
                finally
                {
                    // The manager outlives this test, so the handlers are removed in finally;
                    // otherwise later events would still write into these closures.
                    manager.NewMessage -= onMessage;
                    manager.FileRemoved -= onRemoved;
                }
            }
        }
    }
}
