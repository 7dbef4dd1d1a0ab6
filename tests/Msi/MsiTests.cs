/*
 * Exercises the MSI helper wrappers against a product store kept as plain text files. Each test
 * instance creates its own temporary folder, points SYRIVO_MSI_STORE at it, and writes an
 * installer.txt that lists one product and one patch already applied to it. Queries by upgrade
 * code or product code are checked against those two lines. Patch files (.msp) are key=value text
 * written into the same folder, and one test appends a CMS signature made with the openssl command
 * line. Dispose clears the variable and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dtf = Microsoft.Deployment.WindowsInstaller;
using SYRIVO.Setup.Helper.Msi;
using Xunit;

namespace SYRIVO.Tests.Msi
{
    /// <summary>
    /// SYRIVO.Setup.Helper.Msi on the Windows Installer stand-in. Each test gets its own store folder (SYRIVO_MSI_STORE);
    /// the variable is process-wide, so every test class that sets it belongs to this collection.
    /// </summary>
    [Collection(MsiStoreCollection.Name)]
    public class MsiTests : IDisposable
    {
        /// <summary>
        /// Static, so every test sees the same codes. The folder below is new for each test,
        /// because xUnit constructs the class once per test, so patches recorded by one test never
        /// reach another.
        /// </summary>
        static readonly Guid UpgradeCode = Guid.NewGuid(), ProductCode = Guid.NewGuid(), PatchCode = Guid.NewGuid();
        readonly string folder = Path.Combine(Path.GetTempPath(), "msi-" + Guid.NewGuid().ToString("N"));

        public MsiTests()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("SYRIVO_MSI_STORE", folder);
            // The product line holds, in order: the braced product code, the upgrade code, the
            // version, then a name that may contain spaces, as "Demo Produkt" does. GetVersion and
            // GetProductName read these values back.
            File.WriteAllLines(Path.Combine(folder, "installer.txt"), new[]
            {
                $"product {ProductCode:B} {UpgradeCode:B} 2.4.1 Demo Produkt",
                $"patch {PatchCode:B} {ProductCode:B}",
            });
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SYRIVO_MSI_STORE", null);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Guid.ToString() has no braces, so this wraps the code in "{" and "}", the form
        /// MsiWrapper is given here.
        /// </summary>
        static string Msi(Guid code) => "{" + code + "}";

        /// <summary>
        /// Writes the given lines as a new .msp with a random name in the store folder and returns
        /// its full path. The lines are key=value pairs such as PatchCode and TargetProductCodes.
        /// </summary>
        string PatchFile(params string[] lines)
        {
            var path = Path.Combine(folder, Guid.NewGuid() + ".msp");
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// Runs openssl in the store folder, so relative names like k.pem, c.pem and sig.der land
        /// there and are deleted with it. Standard error is drained before WaitForExit so a full
        /// pipe cannot stall the child. A non-zero exit code fails the test.
        /// </summary>
        void Openssl(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("openssl", arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true }))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void IsInstalled_TellsInstalledFromUnknownUpgradeCode()
        {
            Assert.True(MsiWrapper.IsInstalled(Msi(UpgradeCode)));
            Assert.False(MsiWrapper.IsInstalled(Msi(Guid.NewGuid())));
        }

        [Fact]
        public void GetVersion_GivesVersion_AndThrowsWhenNotInstalled()
        {
            Assert.Equal("2.4.1", MsiWrapper.GetVersion(Msi(UpgradeCode)));
            Assert.Throws<MSIWrapperException>(() => MsiWrapper.GetVersion(Msi(Guid.NewGuid())));
        }

        [Fact]
        public void GetProductName_GivesName() => Assert.Equal("Demo Produkt", MsiWrapper.GetProductName(Msi(UpgradeCode)));

        [Fact]
        public void GetProductCodes_GivesProductsOfUpgradeCode() => Assert.Equal(new[] { ProductCode }, MsiInstallerPerDtf.GetProductCodes(UpgradeCode));

        [Fact]
        public void GetInstalledPatchCodes_GivesPatchesOfProduct() => Assert.Equal(new[] { PatchCode }, MsiInstallerPerDtf.GetInstalledPatchCodes(ProductCode));

        [Fact]
        public void InstallMsp_RecordsPatchOnInstalledProduct()
        {
            var patch = Guid.NewGuid();
            // TargetProductCodes lists two codes separated by ';', and the first is unknown. The
            // patch is still recorded because the second target is installed.
            var file = PatchFile($"PatchCode={patch:B}", $"TargetProductCodes={Guid.NewGuid():B};{ProductCode:B}");

            Assert.Equal(MsiError.ERROR_SUCCESS, new MsiInstallerPerDtf().InstallMsp(file, MsiInstallerPerApi.DEFAULT_COMMANDLINE));
            // The new patch follows the preinstalled one, in that order.
            Assert.Equal(new[] { PatchCode, patch }, MsiInstallerPerDtf.GetInstalledPatchCodes(ProductCode));
            // LastError is static on MsiInstallerPerApi, yet it is checked after a call through
            // MsiInstallerPerDtf. A success leaves it empty.
            Assert.Equal(string.Empty, MsiInstallerPerApi.LastError);
        }

        [Fact]
        public void InstallMsp_UnknownProduct_ReturnsTargetNotFound()
        {
            var file = PatchFile($"PatchCode={Guid.NewGuid():B}", $"TargetProductCodes={Guid.NewGuid():B}");

            // This uses the overload without a command line. The failure leaves a message in
            // LastError and adds nothing to the product's patches.
            Assert.Equal(MsiError.ERROR_PATCH_TARGET_NOT_FOUND, new MsiInstallerPerApi().InstallMsp(file));
            Assert.False(string.IsNullOrWhiteSpace(MsiInstallerPerApi.LastError));
            Assert.Single(MsiInstallerPerDtf.GetInstalledPatchCodes(ProductCode));
        }

        [Fact]
        public void EmbeddedSignature_VerifiesAndIsSkippedByApply_AlteredContentFails()
        {
            var file = PatchFile($"PatchCode={Guid.NewGuid():B}", $"TargetProductCodes={ProductCode:B}");
            // Creates a self-signed certificate and its key in the store folder. The signature
            // made next covers the file's original bytes, and it is appended base64-encoded after
            // a marker line.
            Openssl("req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 10 -subj \"/CN=Patch Test\"");
            Openssl($"cms -sign -binary -outform DER -in \"{file}\" -out sig.der -signer c.pem -inkey k.pem");
            File.AppendAllText(file, "-----SIGNATURE-----\n" + Convert.ToBase64String(File.ReadAllBytes(Path.Combine(folder, "sig.der"))) + "\n");

            Assert.Equal("CN=Patch Test", Dtf.Installer.GetFileSignatureInformation(file).Subject);
            // The signature information reports the signer's subject, and InstallMsp still reads
            // the patch with the signature block appended.
            Assert.Equal(MsiError.ERROR_SUCCESS, new MsiInstallerPerDtf().InstallMsp(file, MsiInstallerPerApi.DEFAULT_COMMANDLINE));

            var bytes = File.ReadAllBytes(file);
            // Flipping the lowest bit of the first byte changes the signed content. Reading the
            // signature then throws an InstallerException, whose error code is checked.
            bytes[0] ^= 1;
            File.WriteAllBytes(file, bytes);
            Assert.Equal(unchecked((int)0x80096010), Assert.Throws<Dtf.InstallerException>(() => Dtf.Installer.GetFileSignatureInformation(file)).ErrorCode);
        }

        [Fact]
        public void InstallMsp_BadFile_ReturnsPackageErrors()
        {
            var installer = new MsiInstallerPerDtf();

            // Content that is not key=value patch text gives the invalid-package code, and a path
            // that does not exist gives the open-failed code. Both come back as return values, not
            // exceptions.
            Assert.Equal(MsiError.ERROR_PATCH_PACKAGE_INVALID, installer.InstallMsp(PatchFile("MZ\u0090 kein Patch")));
            Assert.Equal(MsiError.ERROR_PATCH_PACKAGE_OPEN_FAILED, installer.InstallMsp(Path.Combine(folder, "fehlt.msp")));
        }
    }

    /// <summary>
    /// Tests in one xUnit collection run one after another, so only one test at a time owns
    /// SYRIVO_MSI_STORE.
    /// </summary>
    [CollectionDefinition(Name)]
    public class MsiStoreCollection
    {
        /// <summary>
        /// This name ties the definition to the [Collection] attributes of MsiTests,
        /// ControllerTests and SearchTests. Changing it here changes it for all of them.
        /// </summary>
        public const string Name = "Windows Installer store";
    }
}
