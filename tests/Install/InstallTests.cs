/*
 * Tests the tray app's Controller installing downloaded patches through the installation service's
 * Controller, which runs on a background thread. Each instance points the installer layer at its
 * own store folder through SYRIVO_MSI_STORE, records one installed product there and puts the
 * vendor certificate into the current user's Root store. Downloaded writes a patch signed by a
 * chosen signer and queues it for installation. The tests cover success, refusal, a reboot answer,
 * cancelling in the middle of a list, timed automatic installation and commands sent by mailbox.
 * Dispose stops the service and undoes the store, the variable and the files.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using SYRIVO.Setup.Helper.Msi;
using SYRIVO.Setup.Helper.SharedMemory;
using SYRIVO.Setup.Updater.Data;
using SYRIVO.Setup.Updater.TrayApp;
using SYRIVO.Tests.Data;
using SYRIVO.Tests.Msi;
using Xunit;
using Dienst = SYRIVO.Setup.InstallationsDienst.BusinessLogik;

namespace SYRIVO.Tests.Install
{
    /// <summary>
    /// The tray app's Controller installing downloaded patches through the installation service,
    /// whose Controller runs in-process as the service creates it, on the Windows Installer
    /// stand-in (own store folder). Patches carry an embedded signature of a test root made by openssl.
    /// </summary>
    [Collection(MsiStoreCollection.Name)]
    public class InstallTests : IClassFixture<CertificateFixture>, IDisposable
    {
        /// <summary>
        /// Static, so every test instance in a run uses the same product and upgrade codes.
        /// </summary>
        static readonly Guid ProductCode = Guid.NewGuid(), UpgradeCode = Guid.NewGuid();
        readonly string folder = Path.Combine(Path.GetTempPath(), "inst-" + Guid.NewGuid().ToString("N"));
        readonly CertificateFixture certs;
        readonly Dienst.Controller service = new Dienst.Controller();
        readonly Controller controller = new Controller();

        public InstallTests(CertificateFixture certs)
        {
            this.certs = certs;
            Directory.CreateDirectory(folder);
            // The variable redirects the installer layer to this folder; installer.txt lists the
            // product with both codes in braces, which the installed-products query later reads
            // back.
            Environment.SetEnvironmentVariable("SYRIVO_MSI_STORE", folder);
            File.WriteAllText(Path.Combine(folder, "installer.txt"), $"product {ProductCode:B} {UpgradeCode:B} 1.0.0 Demo\n");
            // Adding the certificate by its encoded bytes puts only the certificate into the Root
            // store, with no private key; Dispose removes it the same way.
            ChangeRoot(store => store.Add(new X509Certificate2(certs.Vendor.RawData)));
            // Start runs on a background thread; the test waits up to 5 seconds for the service's
            // installation directory, which shows that it is ready.
            new Thread(service.Start) { IsBackground = true }.Start();
            Assert.True(SpinWait.SpinUntil(() => Directory.Exists(InstallerClient.InstallationDirectory), 5000));
        }

        public void Dispose()
        {
            service.Stop();
            service.Dispose();
            // Removes patch copies left in the service's installation directory; names never used
            // are skipped because File.Delete ignores missing files.
            foreach (var name in new[] { "a.msp", "b.msp", "untrusted.msp" }) File.Delete(Path.Combine(InstallerClient.InstallationDirectory, name));
            ChangeRoot(store => store.Remove(new X509Certificate2(certs.Vendor.RawData)));
            Environment.SetEnvironmentVariable("SYRIVO_MSI_STORE", null);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void Install_ServiceAppliesPatches_SuccessAndListedAsInstalled()
        {
            var patch = Downloaded("a.msp", "vendor");
            var succeeded = new ManualResetEventSlim();
            controller.InstallationSucceeded += (s, e) => succeeded.Set();

            controller.Install();

            // The status is checked as soon as Install returns, while the success event is awaited
            // for up to 5 seconds.
            Assert.Equal(UpdateStatusType.InstallationSuccess, controller.UpdateStatus.UpdateStatus);
            Assert.True(succeeded.Wait(5000));
            Assert.True(controller.UpdateStatus.LastInstalled > DateTime.Now.AddMinutes(-1));
            // What the next search sends to the update server: the patch is installed.
            var product = LocalInstallation.GetInstalledProductsFromUpgradeCodes(new[] { UpgradeCode }).Single();
            // The installed product must list the new package code among its patches, which is
            // what a later search reports.
            Assert.Contains(product.Packages.OfType<Patch>(), p => p.PackageCode == patch.PackageCode);
        }

        [Fact]
        public void Install_RefusedPatch_ErrorWithMessage()
        {
            // No ErrorOccured listener: raising it resolves a hidden string, which has no resource here.
            var patch = Downloaded("untrusted.msp", "other");

            controller.Install();

            Assert.Equal(UpdateStatusType.Error, controller.UpdateStatus.UpdateStatus);
            Assert.Equal(ErrorOccuredType.AfterInstall, controller.UpdateStatus.LastErrorType);
            Assert.Contains("untrusted.msp", controller.UpdateStatus.Message);
            // The message must name both the file and the installer error.
            Assert.Contains(MsiError.ERROR_INSTALL_PACKAGE_INVALID.ToString(), controller.UpdateStatus.Message);
            Assert.DoesNotContain(patch.PackageCode, MsiInstallerPerDtf.GetInstalledPatchCodes(ProductCode));
        }

        [Fact]
        public void Install_RebootRequiredResult_RebootRequiredWithTwoMinuteReminder()
        {
            Downloaded("a.msp", "vendor");
            int raised = 0;
            controller.RebootRequired += (s, e) => raised++;
            // The stand-in's patches never ask for a reboot: the service's mailbox answers it here.
            service.Dispose();
            using (var fakeService = new MailWatcher(new ProcessMailBox("UpdaterInstallationsDienst", 65535)))
            {
                fakeService.NewMailArrived += (s, e) => new ProcessMailBox(e.NewContent.ReplyMailBoxName, e.NewContent.ReplyFileName, 65535)
                    .TryWriteContent(new MailObject(new MailCommand(MailCommands.InstallResult, MsiError.ERROR_SUCCESS_REBOOT_REQUIRED), "fake", "fake"));
                controller.Install();
            }

            Assert.Equal(1, raised);
            Assert.Equal(UpdateStatusType.RebootRequired, controller.UpdateStatus.UpdateStatus);
            var reminder = Timer("_resetTimer");
            Assert.True(reminder.Enabled);
            // 120000 ms is two minutes, the reminder interval expected after a reboot answer.
            Assert.Equal(120000, reminder.Interval);
        }

        [Fact]
        public void CancelInstallation_WhileInstalling_BackToReadyToInstallAndReoffered()
        {
            var first = Downloaded("a.msp", "vendor");
            var second = Downloaded("b.msp", "vendor");
            // a.msp is queued first, so once the progress message names b.msp the first patch is
            // done, and cancelling then stops only the second.
            controller.UpdateStatus.PropertyChanged += (s, e) =>
            {
                if (controller.UpdateStatus.InstallationProgressMessage?.Contains("b.msp") == true) controller.CancelInstallation();
            };

            controller.Install();

            Assert.Equal(UpdateStatusType.ReadyToInstall, controller.UpdateStatus.UpdateStatus);
            var installed = MsiInstallerPerDtf.GetInstalledPatchCodes(ProductCode);
            Assert.Contains(first.PackageCode, installed);
            Assert.DoesNotContain(second.PackageCode, installed);
            // The shift timer being enabled shows that the remaining patch will be offered again.
            Assert.True(Timer("_shiftInstallationTimer").Enabled);
        }

        [Fact]
        public void AutomaticInstallation_AlertInstallsAtConfiguredTime()
        {
            var patch = Downloaded("a.msp", "vendor");
            var succeeded = new ManualResetEventSlim();
            controller.InstallationSucceeded += (s, e) => succeeded.Set();
            controller.Init();
            // Only installation is automated here; checking is switched off, and the installation
            // time is set one second ahead.
            controller.Configuration.AutomaticCheck = false;
            controller.UpdateStatus.UpdateStatus = UpdateStatusType.ReadyToInstall;
            controller.Configuration.InstallationTime = DateTime.Now.TimeOfDay.Add(TimeSpan.FromSeconds(1));
            controller.Configuration.AutomaticInstallation = true;

            // The alert is a Windows Forms timer: its ticks come through this thread's message loop.
            for (int i = 0; i < 600 && !succeeded.IsSet; i++)
            {
                // At most 600 rounds of 50 ms, about 30 seconds, pumping messages so the timer can
                // tick.
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(50);
            }

            Assert.True(succeeded.IsSet);
            Assert.Contains(patch.PackageCode, MsiInstallerPerDtf.GetInstalledPatchCodes(ProductCode));
        }

        [Fact]
        public void ExternalCommands_MailsRaiseOpenMainWindowAndSearchOrders()
        {
            using (var communicator = new ExternalSmCommunicator())
            {
                var opened = new ManualResetEventSlim();
                var search = new ManualResetEventSlim();
                communicator.OpenMainWindowOrdered += (s, e) => opened.Set();
                communicator.SearchForPatchesOrdered += (s, e) => search.Set();
                // Writes into the communicator's mailbox under its public name, as another process
                // would.
                var mailBox = new ProcessMailBox(ExternalSmCommunicator.MAILBOX_NAME, 65535);

                Assert.True(mailBox.TryWriteContent(new MailObject(new MailCommand(MailCommands.OpenMainWindow, null), "test", "test")));
                Assert.True(opened.Wait(5000));
                // Each command must raise only its own event.
                Assert.False(search.IsSet);
                Assert.True(mailBox.TryWriteContent(new MailObject(new MailCommand(MailCommands.SearchForPatches, null), "test", "test")));
                Assert.True(search.Wait(5000));
            }
        }

        #region helpers

        /// <summary>
        /// A signed patch file of the installed product as the download leaves it, with its
        /// installation in the controller's updates, ready to install.
        /// </summary>
        Patch Downloaded(string name, string signer)
        {
            var file = Path.Combine(folder, name);
            var patch = new Patch { Id = Guid.NewGuid(), PackageCode = Guid.NewGuid(), ProductCode = ProductCode };
            File.WriteAllText(file, $"PatchCode={patch.PackageCode:B}\nTargetProductCodes={ProductCode:B}\n");
            certs.Sign(file, signer);
            // The signature is appended as base64 after a marker line; the separate .p7s file
            // written by Sign is then deleted.
            File.AppendAllText(file, "-----SIGNATURE-----\n" + Convert.ToBase64String(File.ReadAllBytes(file + ".p7s")) + "\n");
            File.Delete(file + ".p7s");
            // The SHA1 is taken over the final file, including the signature, so it matches the
            // bytes on disk.
            patch.RequestDownload = new SYRIVO.Setup.Updater.Data.DownloadFile(new Uri("http://127.0.0.1/" + name), 0, 0, SHA1.Create().ComputeHash(File.ReadAllBytes(file)));
            controller.Updates.ProductInstallations.Add(new ProductInstallation { PatchInstallations = { new PatchInstallation(patch) { LocalFilePath = file } } });
            controller.UpdateStatus.UpdateStatus = UpdateStatusType.ReadyToInstall;
            return patch;
        }

        System.Timers.Timer Timer(string field) =>
            (System.Timers.Timer)typeof(Controller).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller);

        static void ChangeRoot(Action<X509Store> change)
        {
            var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            // The store is closed even if the change throws.
            try { change(store); } finally { store.Close(); }
        }

        #endregion
    }
}
