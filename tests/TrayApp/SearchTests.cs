/*
 * Drives the tray app's Controller through Init and SearchForPatches against an in-process
 * UpdateServerHost. The host serves catalog.xml on the port of the configured client endpoint,
 * while the product store holds one product at a chosen version. Each test's folder serves as the
 * store, as XDG_CONFIG_HOME and as the catalog location, and Dispose restores the previous
 * XDG_CONFIG_HOME. Controller events are recorded as strings so assertions can compare the exact
 * sequence. Tests that never call StartServer have no server, which is how connection failures and
 * retries are reached.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using SYRIVO.Setup.Updater.Interfaces;
using SYRIVO.Setup.Updater.TrayApp;
using SYRIVO.Tests.Msi;
using UpdateServer;
using Xunit;
using Configuration = SYRIVO.Setup.Updater.TrayApp.Configuration;

namespace SYRIVO.Tests.TrayApp
{
    /// <summary>
    /// The tray app's search, driven through Controller as ViewController does, against an in-process
    /// update server stand-in (port of the test config's endpoint) and the Windows Installer stand-in.
    /// Configuration and status go to XDG_CONFIG_HOME (Mono's application data), set per test.
    /// </summary>
    [Collection(MsiStoreCollection.Name)]
    public class SearchTests : IDisposable
    {
        /// <summary>
        /// Shared by the catalog and installer.txt. NewPatch is the package code of the only patch
        /// newer than the installed 1.0.0.
        /// </summary>
        static readonly Guid UpgradeCode = Guid.NewGuid(), ProductCode = Guid.NewGuid(), NewPatch = Guid.NewGuid();
        readonly string folder = Path.Combine(Path.GetTempPath(), "search-" + Guid.NewGuid().ToString("N"));
        readonly string oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        readonly List<string> events = new List<string>();

        static SearchTests()
        {
            // Mono's ChannelFactory looks the configured contract up by scanning the loaded assemblies and
            // fails once (ReflectionTypeLoadException) on the tray app's WPF types when it meets the tray
            // app before SYRIVO.Setup.Updater; it skips that assembly afterwards. Take that failure here,
            // with both assemblies loaded.
            GC.KeepAlive(typeof(Controller));
            try { new ChannelFactory<IBTUpdateCheckDienst>("WSHttpBinding_IBTUpdateCheckDienst").Close(); }
            catch (ReflectionTypeLoadException) { }
        }

        public SearchTests()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("SYRIVO_MSI_STORE", folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            // With 1.0.0 installed, the 1.0.1 patch and the 2.0.0 bundle are newer and the 0.9.0
            // patch is not.
            Install("1.0.0");
            File.WriteAllText(Path.Combine(folder, "catalog.xml"), $@"<Catalog>
  <Product UpgradeCode='{UpgradeCode:B}'>
    <Patch Id='{Guid.NewGuid():B}' PackageCode='{Guid.NewGuid():B}' Version='0.9.0' File='old.msp' />
    <Patch Id='{Guid.NewGuid():B}' PackageCode='{NewPatch:B}' Version='1.0.1' File='new.msp' />
  </Product>
  <Bundle UpgradeCode='{UpgradeCode:B}'><Setup Id='{Guid.NewGuid():B}' Version='2.0.0' Type='Full' File='setup.exe' /></Bundle>
</Catalog>");
            // Each catalog file is created with its own name as content so the server has
            // something to serve.
            foreach (var file in new[] { "old.msp", "new.msp", "setup.exe" })
                File.WriteAllText(Path.Combine(folder, file), file);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SYRIVO_MSI_STORE", null);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Rewrites installer.txt, so calling it in the middle of a test changes the version the
        /// next search sees.
        /// </summary>
        void Install(string version) =>
            File.WriteAllText(Path.Combine(folder, "installer.txt"), $"product {ProductCode:B} {UpgradeCode:B} {version} Demo\n");

        UpdateServerHost StartServer()
        {
            // Reads the client endpoint from the test's application configuration, so the server
            // listens on the port the controller will call.
            var client = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            var endpoint = client.Endpoints.Cast<ChannelEndpointElement>().Single(e => e.Name == "WSHttpBinding_IBTUpdateCheckDienst");
            return new UpdateServerHost(Path.Combine(folder, "catalog.xml"), endpoint.Address.Port);
        }

        /// <summary>Saves a configuration (unless null) and starts a controller as ViewController does.</summary>
        Controller Start(Configuration configuration)
        {
            // Passing null leaves no configuration saved, which is how Init's loading error is
            // reached.
            configuration?.Save();
            var controller = new Controller();
            controller.NewPatchesAvailable += (s, e) => events.Add("NewPatchesAvailable " + e.AvailableUpdates.Count);
            controller.ErrorOccured += (s, e) => events.Add("ErrorOccured " + e.ErrorType);
            controller.ConfigurationLoadingError += (s, e) => events.Add("ConfigurationLoadingError");
            // Handlers are attached before Init so that events Init raises, such as
            // ConfigurationLoadingError, are recorded.
            controller.Init();
            return controller;
        }

        /// <summary>
        /// Automatic checks and downloads are off, so only the test's own calls start searches.
        /// maxRetries sets how many failed automatic searches pass silently.
        /// </summary>
        static Configuration Manual(int maxRetries = 15) =>
            new Configuration { AutomaticCheck = false, AutomaticDownload = false, MaxRetries = maxRetries };

        [Fact]
        public void Search_OffersOnlyNewerPatchesAndBundles_AndSavesStatus()
        {
            using (StartServer())
            using (var controller = Start(Manual()))
            {
                // true is the manual search; the stopped-server test shows it reports errors at
                // once.
                controller.SearchForPatches(true);

                Assert.Equal(UpdateStatusType.UpdatesAvailable, controller.UpdateStatus.UpdateStatus);
                // Count 2 means the 1.0.1 patch and the 2.0.0 bundle.
                Assert.Equal(new[] { "NewPatchesAvailable 2" }, events);
                Assert.Equal(new[] { NewPatch }, controller.Updates.ProductInstallations.SelectMany(p => p.PatchInstallations).Select(p => p.PatchToInstall.PackageCode));
                var status = new Status();
                Assert.True(status.Load());
                Assert.True(status.HasUpgrade);
                Assert.InRange(status.LastChecked, DateTime.Now.AddMinutes(-1), DateTime.Now);
                // The saved next check is exactly one day after LastChecked.
                Assert.Equal(status.LastChecked.AddDays(1), status.NextUpdateCheckTime);

                // With 2.0.0 installed nothing is newer. The status turns to NoUpdates, no further
                // event is raised, and the saved status loses its upgrade flag.
                Install("2.0.0");
                controller.SearchForPatches(true);

                Assert.Equal(UpdateStatusType.NoUpdates, controller.UpdateStatus.UpdateStatus);
                Assert.Single(events);
                Assert.True(status.Load());
                Assert.False(status.HasUpgrade);
            }
        }

        [Fact]
        public void Search_ServerStopped_ManualReportsAtOnce_AutomaticAfterMaxRetries_QuietWithNotifierOff()
        {
            using (var controller = Start(Manual(3)))
            {
                // Automatic searches with MaxRetries 3: the first two failures raise nothing and
                // the status stays Started. The third reports BeforeInstall and sets Error.
                controller.SearchForPatches(false);
                controller.SearchForPatches(false);
                Assert.Empty(events);
                Assert.Equal(UpdateStatusType.Started, controller.UpdateStatus.UpdateStatus);
                controller.SearchForPatches(false);
                Assert.Equal(new[] { "ErrorOccured BeforeInstall" }, events);
                Assert.Equal(UpdateStatusType.Error, controller.UpdateStatus.UpdateStatus);

                // A manual search reports its failure at once, adding a second event.
                controller.SearchForPatches(true);
                Assert.Equal(2, events.Count);

                // With NoConnectionErrorNotifier on, five automatic failures, more than
                // MaxRetries, raise nothing and leave the status Started.
                controller.Configuration.NoConnectionErrorNotifier = true;
                for (int i = 0; i < 5; i++)
                    controller.SearchForPatches(false);
                Assert.Equal(2, events.Count);
                Assert.Equal(UpdateStatusType.Started, controller.UpdateStatus.UpdateStatus);
            }
        }

        [Fact]
        public void Init_WithoutConfiguration_RaisesLoadingError_GeneratesConsumerId_DisposeSaves()
        {
            string consumerId;
            using (var controller = Start(null))
            {
                // With no saved configuration, Init reports the loading error and generates a
                // ConsumerId of 32 upper-case hex digits. Disposing saves the status and the
                // configuration, so the second Start raises nothing and keeps the same id.
                Assert.Equal(new[] { "ConfigurationLoadingError" }, events);
                consumerId = controller.Configuration.ConsumerId;
                Assert.Matches("^[0-9A-F]{32}$", consumerId);
            }
            Assert.True(new Status().Load());

            events.Clear();
            using (var controller = Start(null))
            {
                Assert.Empty(events);
                Assert.Equal(consumerId, controller.Configuration.ConsumerId);
            }
        }

        [Fact]
        public void Init_LoadsSavedInstallationTime_AlsoTheOneXmlLeavesOut()
        {
            var configuration = Manual();
            configuration.InstallationTime = TimeSpan.FromMinutes(10);
            using (var controller = Start(configuration))
                Assert.Equal(TimeSpan.FromMinutes(10), controller.Configuration.InstallationTime);
        }

        [Fact]
        public void SkipTurn_DefersSearch_SearchForPatchesIfNecessaryRunsOnceDue()
        {
            using (var controller = Start(Manual()))
            {
                // SkipTurn moves the next check about a day ahead, so SearchForPatchesIfNecessary
                // right after it does nothing.
                controller.SkipTurn();
                Assert.InRange(controller.UpdateStatus.NextUpdateCheckTime, DateTime.Now.AddHours(23), DateTime.Now.AddDays(1));
                controller.SearchForPatchesIfNecessary();
                Assert.Empty(events);

                // Once the check time lies in the past, the search runs. With no server it fails,
                // and here it raises the error on that single run.
                controller.UpdateStatus.NextUpdateCheckTime = DateTime.Now.AddMinutes(-1);
                controller.SearchForPatchesIfNecessary();
                Assert.Equal(new[] { "ErrorOccured BeforeInstall" }, events);
            }
        }

        [Theory]
        [InlineData(-14, UpdateCheckTimeType.OnceAweek, 7)]
        [InlineData(-14, UpdateCheckTimeType.OnceAday, 1)]
        [InlineData(0, UpdateCheckTimeType.OnceAday, 0)]
        public void Init_RenewsNextCheckTimeOnlyWhenLastCheckOverAYearOld(int lastCheckedMonths, UpdateCheckTimeType checkTime, int expectedDays)
        {
            // The stored next check is three days ahead. The last check lies lastCheckedMonths
            // months and one more day back.
            var stored = DateTime.Now.AddDays(3);
            var lastChecked = DateTime.Now.AddMonths(lastCheckedMonths).AddDays(-1);
            new Status { LastChecked = lastChecked, NextUpdateCheckTime = stored }.Save();
            var configuration = Manual();
            configuration.UpdateCheckTime = checkTime;
            using (var controller = Start(configuration))
                Assert.Equal(expectedDays == 0 ? stored : lastChecked.AddDays(expectedDays), controller.UpdateStatus.NextUpdateCheckTime);
        }

        [Fact]
        public void RetryCounter_CountsConsecutiveCallsOfOneSource_OtherSourceOrResetGivesOne()
        {
            // Sources compare case-insensitively, so "A", "a", "A" count 3. A different source
            // restarts the count at 1, and so does switching back to "A". After Reset the count
            // reads 1, and a blank source throws ArgumentNullException.
            var counter = new RetryCounter();
            counter.Increment("A");
            counter.Increment("a");
            counter.Increment("A");
            Assert.Equal(3, counter.Count);
            counter.Increment("B");
            Assert.Equal(1, counter.Count);
            counter.Increment("A");
            Assert.Equal(1, counter.Count);
            counter.Reset();
            Assert.Equal(1, counter.Count);
            Assert.Throws<ArgumentNullException>(() => counter.Increment(" "));
        }
    }
}
