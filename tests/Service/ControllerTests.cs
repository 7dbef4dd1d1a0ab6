/*
 * Runs the installation service's Controller on a background thread and talks to it only through
 * shared-memory mailboxes. Send writes a MailCommand into the service box and waits for the answer
 * in a fresh reply box that MailWatcher observes. The constructor prepares a product store, makes
 * a CA certificate with openssl and trusts it for the current user, clears the Download folder,
 * and then starts Controller.Start. Place writes packages into the shared installation folder and
 * records their SHA-1 hash, optionally with a detached .p7s signature. The tests check the
 * MsiError code the service answers with.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Microsoft.CSharp;
using SYRIVO.Setup.Helper.Msi;
using SYRIVO.Setup.Helper.SharedMemory;
using SYRIVO.Setup.InstallationsDienst.BusinessLogik;
using SYRIVO.Setup.Updater;
using SYRIVO.Setup.Updater.Data;
using SYRIVO.Tests.Msi;
using Xunit;

namespace SYRIVO.Tests.InstallationService
{
    /// <summary>
    /// The installation service's Controller as the service creates it, spoken to through its
    /// mailbox "UpdaterInstallationsDienst" like the tray app does. Patches go to the Windows
    /// Installer stand-in (own store folder), signed by a test root certificate made by openssl.
    /// </summary>
    [Collection(MsiStoreCollection.Name)]
    public class ControllerTests : IDisposable
    {
        /// <summary>
        /// A fixed folder under CommonApplicationData where packages are put for the service to
        /// read. It outlives a test, so placed files are tracked and deleted in Dispose.
        /// </summary>
        static readonly string InstFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SYRIVO.Setup.InstallationsDienst.BusinessLogik", "InstallationsDienst");
        readonly Guid productCode = Guid.NewGuid();
        readonly string folder = Path.Combine(Path.GetTempPath(), "svc-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Created per test. Start runs on the thread below, so the tests reach the controller only
        /// through mailboxes and Stop.
        /// </summary>
        readonly Controller controller = new Controller();
        readonly Thread thread;
        readonly X509Certificate2 root;
        /// <summary>
        /// Paths returned by Place. Dispose deletes each one together with its .p7s, whether or not
        /// the service already removed the file.
        /// </summary>
        readonly System.Collections.Generic.List<string> placed = new System.Collections.Generic.List<string>();

        public ControllerTests()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("SYRIVO_MSI_STORE", folder);
            File.WriteAllText(Path.Combine(folder, "installer.txt"), $"product {productCode:B} {Guid.NewGuid():B} 1.0.0 Demo\n");
            // basicConstraints CA:TRUE marks the self-signed certificate as a CA. Its k.pem and
            // c.pem in the test folder later sign every package in Place.
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 10 -subj \"/CN=Service Test Root\" -addext basicConstraints=critical,CA:TRUE");
            root = new X509Certificate2(Path.Combine(folder, "c.pem"));
            // Added to the current user's Root store so that signatures made with it chain to a
            // trusted root. Dispose removes it again.
            ChangeRoot(store => store.Add(root));
            // A Download folder left behind by an earlier run would let Start_CreatesFolders pass
            // without Start having created anything.
            if (Directory.Exists(Path.Combine(InstFolder, "Download")))
            {
                Directory.Delete(Path.Combine(InstFolder, "Download"), true);
            }
            // Start blocks until Stop is called, so it needs a thread of its own.
            thread = new Thread(controller.Start);
            thread.Start();
        }

        public void Dispose()
        {
            ChangeRoot(store => store.Remove(root));
            // Stop ends the wait in Start, the thread gets up to five seconds to finish, and only
            // then is the controller disposed. The test that already stopped it simply sees Stop
            // called again.
            controller.Stop();
            thread.Join(5000);
            controller.Dispose();
            placed.ForEach(path => { File.Delete(path); File.Delete(path + ".p7s"); });
            Environment.SetEnvironmentVariable("SYRIVO_MSI_STORE", null);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void Start_CreatesFolders_StopEndsTheWait()
        {
            var download = Path.Combine(InstFolder, "Download", "Data");
            // The folders are created on the controller's thread, so this waits up to five seconds
            // for Download\Data to appear.
            Assert.True(SpinWait.SpinUntil(() => Directory.Exists(download), 5000));
            controller.Stop();
            // Join returning true shows that Stop made Start return.
            Assert.True(thread.Join(5000));
        }

        [Fact]
        public void ServiceInstance_IsAnsweredKillService_GetIsBusy_NotBusy()
        {
            Assert.Equal(MailCommands.KillService, Send(MailCommands.ServiceInstance, null).Command);
            var answer = Send(MailCommands.GetIsBusyCommand, null);
            Assert.Equal(MailCommands.AnswerCommand, answer.Command);
            // Nothing is installing, so GetIsBusy answers with MESSAGE_NOTBUSY.
            Assert.Equal(Strings.MESSAGE_NOTBUSY, answer.Message);
        }

        [Fact]
        public void InstFile_TrustedMsp_IsAppliedAndDeleted()
        {
            var file = Patch(productCode, true);

            // The answer's Message carries the MsiError code. After a success the package is
            // deleted from the installation folder and the patch is recorded for the product.
            Assert.Equal(MsiError.ERROR_SUCCESS, Send(MailCommands.InstFile, file.Msp).Message);
            Assert.False(File.Exists(file.FileName));
            Assert.Contains(file.PatchCode, MsiInstallerPerDtf.GetInstalledPatchCodes(productCode));
        }

        [Fact]
        public void InstFile_UntrustedAlteredOrFailingMsp_AnswersItsError()
        {
            // An unsigned package is refused as invalid.
            Assert.Equal(MsiError.ERROR_INSTALL_PACKAGE_INVALID, Send(MailCommands.InstFile, Patch(productCode, false).Msp).Message);
            var altered = Patch(productCode, true);
            // Flipping one bit of the SHA-1 sent in the mail leaves the file and its signature
            // intact but no longer matching. That is refused as invalid too.
            altered.Msp.Hash[0] ^= 1;
            Assert.Equal(MsiError.ERROR_INSTALL_PACKAGE_INVALID, Send(MailCommands.InstFile, altered.Msp).Message);
            var unknownTarget = Patch(Guid.NewGuid(), true);
            // A signed, valid patch for an unknown product gets the installer's own error, and the
            // file stays in place when the install fails.
            Assert.Equal(MsiError.ERROR_PATCH_TARGET_NOT_FOUND, Send(MailCommands.InstFile, unknownTarget.Msp).Message);
            Assert.True(File.Exists(unknownTarget.FileName));
            // A file named with a path outside the installation folder is looked for inside it.
            var outside = Patch(productCode, true);
            // Moves the package and its signature into the test folder and names the package there
            // by its full path. The service finds nothing under that name in its own folder, and
            // the moved file is left untouched.
            var elsewhere = Path.Combine(folder, outside.Msp.FileName);
            File.Move(outside.FileName, elsewhere);
            File.Move(outside.FileName + ".p7s", elsewhere + ".p7s");
            outside.Msp.FileName = elsewhere;
            Assert.Equal(MsiError.ERROR_INSTALL_PACKAGE_INVALID, Send(MailCommands.InstFile, outside.Msp).Message);
            Assert.True(File.Exists(elsewhere));
        }

        [Fact]
        public void InstFile_Exe_RunsSilently_ExitCodeIsTheAnswer()
        {
            // With three arguments the program sleeps a[2] milliseconds. It returns a[1] as its
            // exit code when a[0] is /quiet, otherwise 1. For example, CommandLine "5" gives
            // arguments "/quiet 5" and exit code 5, so an answer equal to the requested code shows
            // that the service passed /quiet before the command line.
            var source = "class P { static int Main(string[] a) { System.Threading.Thread.Sleep(a.Length == 3 ? int.Parse(a[2]) : 0); return a.Length >= 2 && a[0] == \"/quiet\" ? int.Parse(a[1]) : 1; } }";
            var exe = Path.Combine(folder, "setup.exe");
            // Compiles the source into setup.exe in the test folder. A compile error fails the
            // test here.
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = exe }, source);
            Assert.False(result.Errors.HasErrors);

            foreach (var exitCode in new[] { MsiError.ERROR_SUCCESS, MsiError.ERROR_INVALID_PARAMETER })
            {
                // CommandLine is the number the program should return as its exit code.
                var file = Place(File.ReadAllBytes(exe), ".exe", new ExeFile { CommandLine = ((int)exitCode).ToString() }, true);
                Assert.Equal(exitCode, Send(MailCommands.InstFile, file).Message);
                // The exe is deleted only after a zero exit code. A failing run leaves it in the
                // installation folder.
                Assert.Equal(exitCode != MsiError.ERROR_SUCCESS, File.Exists(Path.Combine(InstFolder, file.FileName)));
            }

            // While the file runs, the service is busy.
            using (var install = new ReplyBox())
            {
                // The arguments become "/quiet 0 3000": the program returns success after about
                // three seconds, long enough to catch the busy state.
                var slow = Place(File.ReadAllBytes(exe), ".exe", new ExeFile { CommandLine = "0 3000" }, true);
                // Written directly rather than through Send, so the test can ask GetIsBusy while
                // this install is still running. Its answer arrives later in install.Mails.
                Assert.True(Service().TryWriteContent(new MailObject(new MailCommand(MailCommands.InstFile, slow), install.Box.Name, install.Box.FileName)));
                // Each poll is a full Send round trip with its own reply box, while the install's
                // reply box stays open.
                Assert.True(SpinWait.SpinUntil(() => Strings.MESSAGE_BUSY.Equals(Send(MailCommands.GetIsBusyCommand, null).Message), 2500));
                // Waits for the install's answer before the reply box is disposed, so the service
                // has finished before Dispose stops it.
                Assert.True(install.Mails.TryTake(out var done, 20000));
            }
        }

        #region helpers

        /// <summary>
        /// A new handle on the mailbox named as the service's, with a capacity of 65535, each time
        /// it is called.
        /// </summary>
        static ProcessMailBox Service() => new ProcessMailBox("UpdaterInstallationsDienst", 65535);

        /// <summary>A reply mailbox of the test with its watcher.</summary>
        sealed class ReplyBox : IDisposable
        {
            /// <summary>
            /// A random name keeps concurrent sends from sharing a reply box. Its Name and FileName
            /// travel in each MailObject, telling the service where to answer.
            /// </summary>
            public readonly ProcessMailBox Box = new ProcessMailBox("Client" + Guid.NewGuid().ToString("N"), 65535);
            public readonly System.Collections.Concurrent.BlockingCollection<MailObject> Mails = new System.Collections.Concurrent.BlockingCollection<MailObject>();
            readonly MailWatcher watcher;
            /// <summary>
            /// Every arriving mail is queued, so callers can block on TryTake with a timeout.
            /// </summary>
            public ReplyBox() { watcher = new MailWatcher(Box); watcher.NewMailArrived += (s, e) => Mails.Add(e.NewContent); }
            /// <summary>
            /// Stops the watcher before deleting the box file.
            /// </summary>
            public void Dispose() { watcher.Dispose(); File.Delete(Box.FileName); }
        }

        /// <summary>Sends the command like the tray app and returns the service's answer.</summary>
        static MailCommand Send(MailCommands command, object message)
        {
            using (var reply = new ReplyBox())
            {
                // Retried for up to five seconds, because a write returns false while an earlier
                // mail is still unread in the service box.
                Assert.True(SpinWait.SpinUntil(() => Service().TryWriteContent(new MailObject(new MailCommand(command, message), reply.Box.Name, reply.Box.FileName)), 5000));
                Assert.True(reply.Mails.TryTake(out var answer, 20000));
                // The answer must name the service's own mailbox.
                Assert.Equal("UpdaterInstallationsDienst", answer.ReplyMailBoxName);
                // The reply's Obj is a MailCommand whose Message holds the result.
                return (MailCommand)answer.Obj;
            }
        }

        (MspFile Msp, string FileName, Guid PatchCode) Patch(Guid target, bool sign)
        {
            var patchCode = Guid.NewGuid();
            // The package content is two key=value lines, the same format as the patch files in
            // MsiTests.
            var msp = (MspFile)Place(System.Text.Encoding.ASCII.GetBytes($"PatchCode={patchCode:B}\nTargetProductCodes={target:B}\n"), ".msp", new MspFile(), sign);
            // Returns the mail object, the package's full path in the installation folder, and the
            // patch code to look for after installing.
            return (msp, Path.Combine(InstFolder, msp.FileName), patchCode);
        }

        /// <summary>Puts the file where the installers read it and signs it with the trusted root.</summary>
        InstFile Place(byte[] content, string extension, InstFile file, bool sign)
        {
            Directory.CreateDirectory(InstFolder);
            // A fresh GUID name per file keeps tests from colliding in the shared folder.
            file.FileName = Guid.NewGuid() + extension;
            var path = Path.Combine(InstFolder, file.FileName);
            File.WriteAllBytes(path, content);
            placed.Add(path);
            // The SHA-1 of exactly the bytes written. The service receives it in the mail, and one
            // test alters it to force a mismatch.
            file.Hash = SHA1.Create().ComputeHash(content);
            if (sign)
            {
                // Writes a detached DER signature next to the package as the same path plus
                // ".p7s". It is made with the key and certificate in the test folder, which is
                // Run's working directory.
                Run("openssl", $"cms -sign -binary -outform DER -in \"{path}\" -out \"{path}.p7s\" -signer c.pem -inkey k.pem");
            }
            return file;
        }

        static void ChangeRoot(Action<X509Store> change)
        {
            // Opens the current user's Root store for writing and always closes it, even when the
            // change throws.
            var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            try { change(store); } finally { store.Close(); }
        }

        void Run(string program, string arguments)
        {
            // Standard error is drained before waiting so the child cannot block on a full pipe. A
            // non-zero exit code fails the test.
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true }))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        #endregion
    }
}
