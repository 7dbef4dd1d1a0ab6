/*
 * Drives Controller as the tray app does: a search, then DownloadUpdates, against an
 * UpdateServerHost. The host serves a small catalog and its files from a temporary folder, on the
 * port of the test configuration's client endpoint. Each test gets its own folder and environment
 * variables, which Dispose restores. Controller events are recorded in a list, and ReadyToInstall
 * or ErrorOccured sets a wait handle the test blocks on. PatchDownloadManager is a shared
 * singleton, so it is stopped before each search and again on dispose.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Threading;
using SYRIVO.Setup.Updater.Interfaces;
using SYRIVO.Setup.Updater.TrayApp;
using SYRIVO.Tests.Msi;
using UpdateServer;
using Xunit;
using Configuration = SYRIVO.Setup.Updater.TrayApp.Configuration;

namespace SYRIVO.Tests.Downloads
{
    /// <summary>
    /// Controller.DownloadUpdates after a search, as ViewController drives it, against an in-process update
    /// server stand-in (the test config's endpoint port) serving the files, the Windows Installer stand-in and
    /// the BITS stand-in.
    /// </summary>
    [Collection(MsiStoreCollection.Name)]
    public class ControllerDownloadTests : IDisposable
    {
        /// <summary>
        /// Static, so installer.txt and the catalog written in the constructor name the same
        /// upgrade code, and the catalog's entries match the installed product.
        /// </summary>
        static readonly Guid UpgradeCode = Guid.NewGuid();
        readonly string folder = Path.Combine(Path.GetTempPath(), "cdl-" + Guid.NewGuid().ToString("N"));
        readonly string oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        readonly List<string> events = new List<string>();
        readonly ManualResetEvent ended = new ManualResetEvent(false);
        /// <summary>
        /// Read from the client endpoint's address, so the server host listens where the controller
        /// connects.
        /// </summary>
        readonly int port;

        /// <summary>
        /// Under Mono the first ChannelFactory of the endpoint in a process fails (ReflectionTypeLoadException: the
        /// contract is looked up in the loaded assemblies, the tray app's WPF types don't load); later ones work.
        /// </summary>
        static ControllerDownloadTests()
        {
            try { new ChannelFactory<IBTUpdateCheckDienst>("WSHttpBinding_IBTUpdateCheckDienst").Abort(); }
            catch (ReflectionTypeLoadException) { }
        }

        public ControllerDownloadTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "downloads"));
            Environment.SetEnvironmentVariable("SYRIVO_MSI_STORE", folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            // One installed product, version 1.0.0, under UpgradeCode.
            File.WriteAllText(Path.Combine(folder, "installer.txt"), $"product {Guid.NewGuid():B} {UpgradeCode:B} 1.0.0 Demo\n");
            // Offers a 1.0.1 patch and a 2.0.0 Full setup for that upgrade code. The file contents
            // "patch" and "setup" are checked after the download.
            File.WriteAllText(Path.Combine(folder, "catalog.xml"), $@"<Catalog>
  <Product UpgradeCode='{UpgradeCode:B}'><Patch Id='{Guid.NewGuid():B}' PackageCode='{Guid.NewGuid():B}' Version='1.0.1' File='new.msp' /></Product>
  <Bundle UpgradeCode='{UpgradeCode:B}'><Setup Id='{Guid.NewGuid():B}' Version='2.0.0' Type='Full' File='setup.exe' /></Bundle>
</Catalog>");
            File.WriteAllText(Path.Combine(folder, "new.msp"), "patch");
            File.WriteAllText(Path.Combine(folder, "setup.exe"), "setup");
            var client = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            // Single throws if the configuration has no endpoint of that name, or more than one.
            port = client.Endpoints.Cast<ChannelEndpointElement>().Single(e => e.Name == "WSHttpBinding_IBTUpdateCheckDienst").Address.Port;
        }

        public void Dispose()
        {
            // Stops the shared manager before the folder it downloads into is deleted.
            PatchDownloadManager.Instance.Stop();
            Environment.SetEnvironmentVariable("SYRIVO_MSI_STORE", null);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
            Directory.Delete(folder, true);
        }

        /// <summary>Events come from the download threads too.</summary>
        void Log(string e)
        {
            lock (events) events.Add(e);
        }

        /// <summary>Starts a controller as ViewController does and searches (no automatic download).</summary>
        Controller SearchedController()
        {
            PatchDownloadManager.Instance.Stop();
            PatchDownloadManager.Instance.DownloadFolder = Path.Combine(folder, "downloads");
            // Automatic check and download are off, so searching and downloading happen only
            // through the test's own calls.
            new Configuration { AutomaticCheck = false, AutomaticDownload = false }.Save();
            var controller = new Controller();
            controller.ReadyToInstall += (s, e) => { Log("ReadyToInstall"); ended.Set(); };
            controller.ErrorOccured += (s, e) => { Log("ErrorOccured " + e.Message); ended.Set(); };
            controller.DownloadProgress += (s, e) => Log("DownloadProgress");
            controller.Init();
            controller.SearchForPatches(true);
            Assert.Equal(UpdateStatusType.UpdatesAvailable, controller.UpdateStatus.UpdateStatus);
            return controller;
        }

        [Fact]
        public void DownloadUpdates_LoadsNewFiles_SetsLocalPaths_ReadyToInstall()
        {
            using (new UpdateServerHost(Path.Combine(folder, "catalog.xml"), port))
            using (var controller = SearchedController())
            {
                controller.DownloadUpdates(true);
                // WaitOne returns false after 15 seconds, so a download that never ends fails the
                // test instead of hanging it.
                Assert.True(ended.WaitOne(15000));
                Assert.Equal(UpdateStatusType.ReadyToInstall, controller.UpdateStatus.UpdateStatus);
                Assert.Contains("DownloadProgress", events);
                // 1.0 is the full fraction: all files are downloaded.
                Assert.Equal(1.0, controller.UpdateStatus.PercentDownloaded);
                var patch = controller.Updates.ProductInstallations.SelectMany(p => p.PatchInstallations).Single();
                var setup = controller.Updates.BundleInstallations.SelectMany(b => b.Descendants).Single();
                Assert.Equal("patch", File.ReadAllText(patch.LocalFilePath));
                Assert.Equal("setup", File.ReadAllText(setup.LocalFilePath));

                // The next search finds the same files: none is queued again, they are ready at once.
                events.Clear();
                controller.SearchForPatches(true);
                controller.DownloadUpdates(true);
                // The list is checked right after DownloadUpdates returns, without waiting. So
                // ReadyToInstall is raised within the call, and no DownloadProgress occurs.
                Assert.Equal(new[] { "ReadyToInstall" }, events);
                // The manager still lists both files from the first download.
                Assert.Equal(2, PatchDownloadManager.Instance.FilesToDownload.Count);
            }
        }

        [Fact]
        public void DownloadUpdates_MissingFileEndsInError_CancelDownloadReturnsToStarted()
        {
            Controller controller;
            using (new UpdateServerHost(Path.Combine(folder, "catalog.xml"), port))
            {
                controller = SearchedController();
                // With the patch file gone, the server answers 404, which the single ErrorOccured
                // message must contain.
                File.Delete(Path.Combine(folder, "new.msp"));
                controller.DownloadUpdates(true);
                Assert.True(ended.WaitOne(15000));
                Assert.Equal(UpdateStatusType.Error, controller.UpdateStatus.UpdateStatus);
                Assert.Contains("404", Assert.Single(events, e => e.StartsWith("ErrorOccured")));
                // Searched again while the server still runs, so the controller has updates for
                // the download below.
                controller.SearchForPatches(true);
            }
            // A server that takes the connection and never answers: the failed file's job waits.
            var silent = new TcpListener(IPAddress.Loopback, port);
            silent.Start();
            // The controller is disposed after the try block, that is, after the listener has been
            // stopped.
            using (controller)
            try
            {
                // The server never answers, so the download cannot finish, and the call returns
                // while it is still in progress.
                controller.DownloadUpdates(false);
                Assert.Equal(UpdateStatusType.DownloadInProgress, controller.UpdateStatus.UpdateStatus);
                Assert.True(controller.IsDownloading);

                controller.CancelDownload();
                // Cancelling returns the status to Started, empties the manager's file list and
                // leaves no job for the patch URL.
                Assert.Equal(UpdateStatusType.Started, controller.UpdateStatus.UpdateStatus);
                Assert.Empty(PatchDownloadManager.Instance.FilesToDownload);
                Assert.Null(PatchDownloadManager.Instance.GetCorrespondingJob(new Uri($"http://127.0.0.1:{port}/files/new.msp")));
            }
            finally { silent.Stop(); }
        }
    }
}
