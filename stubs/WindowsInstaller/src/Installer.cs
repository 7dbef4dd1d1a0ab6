// Stand-in for the WiX DTF API Microsoft.Deployment.WindowsInstaller (Windows Installer, msi.dll):
// the static Installer calls that SYRIVO.Setup.Helper.Msi and the updater's signature check make.
//
// Patch files ("*.msp") are in the stand-in's own plain format: "Key=Value" lines, '#' starts a
// comment line:
//   PatchCode={GUID}                       the patch's code, recorded when it is applied
//   TargetProductCodes={GUID};{GUID}       product codes the patch applies to (';' separated)
//   ProductVersion=1.2.4                   optional: the targets' version once the patch is applied
// ApplyPatch records the patch in the store file of InstallerStore (folder: environment variable
// SYRIVO_MSI_STORE) for each installed target, or throws InstallerException with the Windows
// Installer error code: 1639 command line not "PROPERTY=value ...", 1635 file cannot be opened,
// 1636 not a patch file of this format, 1642 none of its target products is installed.
//
// The signature of a file is a detached PKCS#7 (CMS) signature of its bytes, DER encoded, in the
// file "<file>.p7s" beside it (e.g. openssl cms -sign -binary -outform DER -in f.msp -out f.msp.p7s
// -signer c.pem -inkey k.pem). Without that file, the signature may travel in the file itself, after
// its content: a line "-----SIGNATURE-----", then the base64 of the DER detached signature of all
// bytes before that line (content including its last newline; sign-patch.sh beside the csproj
// appends it). ApplyPatch reads no lines from that marker line on.
namespace Microsoft.Deployment.WindowsInstaller
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Pkcs;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Text.RegularExpressions;

    public static class Installer
    {
        private const int ERROR_PATCH_PACKAGE_OPEN_FAILED = 1635;
        private const int ERROR_PATCH_PACKAGE_INVALID = 1636;
        private const int ERROR_INVALID_COMMAND_LINE = 1639;
        private const int ERROR_PATCH_TARGET_NOT_FOUND = 1642;
        private const int TRUST_E_NOSIGNATURE = unchecked((int)0x800B0100);
        private const int TRUST_E_BAD_DIGEST = unchecked((int)0x80096010);

        /// <summary>The file name suffix of the detached signature beside a signed file.</summary>
        private const string SignatureSuffix = ".p7s";

        /// <summary>The line that ends a file's content and starts its embedded base64 signature.</summary>
        private const string SignatureMarker = "-----SIGNATURE-----";

        private static readonly Regex SignatureMarkerPattern = new Regex("^" + SignatureMarker + "\r?$", RegexOptions.Multiline);

        private static readonly Regex CommandLinePattern = new Regex(@"^\s*([A-Za-z_][A-Za-z0-9_.]*=(""([^""]|"""")*""|[^\s""]*)\s*)*$");

        /// <summary>
        /// Applies the patch file to every installed product it targets (MsiApplyPatch).
        /// </summary>
        /// <param name="patchPackage">Path of the patch file.</param>
        /// <param name="commandLine">Property settings "NAME=value ..." (may be empty).</param>
        /// <exception cref="InstallerException">The patch was not applied; ErrorCode tells why.</exception>
        public static void ApplyPatch(string patchPackage, string commandLine)
        {
            if (!CommandLinePattern.IsMatch(commandLine ?? string.Empty))
            {
                throw new InstallerException(ERROR_INVALID_COMMAND_LINE, "Invalid command line argument: " + commandLine);
            }

            string[] lines;
            try
            {
                lines = File.ReadAllLines(patchPackage);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                throw new InstallerException(ERROR_PATCH_PACKAGE_OPEN_FAILED, "This patch package could not be opened: " + patchPackage + " (" + ex.Message + ")");
            }

            Guid patchCode;
            List<Guid> targets;
            Version newVersion;
            try
            {
                var values = lines.TakeWhile(l => l != SignatureMarker).Select(l => l.Trim())
                    .Where(l => l.Length > 0 && !l.StartsWith("#"))
                    .Select(l => l.Split(new[] { '=' }, 2))
                    .ToDictionary(kv => kv[0].Trim(), kv => kv[1].Trim(), StringComparer.OrdinalIgnoreCase);
                patchCode = new Guid(values["PatchCode"]);
                targets = values["TargetProductCodes"].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(c => new Guid(c.Trim())).ToList();
                newVersion = values.ContainsKey("ProductVersion") ? new Version(values["ProductVersion"]) : null;
            }
            catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is KeyNotFoundException || ex is ArgumentException || ex is OverflowException)
            {
                throw new InstallerException(ERROR_PATCH_PACKAGE_INVALID, "This patch package could not be opened. Verify that the patch package exists and is a valid patch package: " + patchPackage);
            }

            var store = InstallerStore.Load();
            var installedTargets = store.Products.Where(p => targets.Contains(p.ProductCode)).ToList();
            if (installedTargets.Count == 0)
            {
                throw new InstallerException(ERROR_PATCH_TARGET_NOT_FOUND, "The upgrade cannot be installed by the Windows Installer service because the program to be upgraded may be missing: " + patchPackage);
            }

            foreach (var product in installedTargets)
            {
                if (!store.Patches.Any(p => p.PatchCode == patchCode && p.ProductCode == product.ProductCode))
                {
                    store.Patches.Add(new InstallerStore.PatchEntry { PatchCode = patchCode, ProductCode = product.ProductCode });
                }
                if (newVersion != null)
                {
                    product.Version = newVersion;
                }
            }
            store.Save();
        }

        /// <summary>
        /// Gets the certificate that signed the file (MsiGetFileSignatureInformation): the signer of the
        /// detached PKCS#7 signature in "<paramref name="path"/>.p7s", else of the one embedded after the
        /// line "-----SIGNATURE-----", after checking that the signature matches the file's bytes (those
        /// before that line). Whether the certificate is trusted is left to the caller.
        /// </summary>
        /// <exception cref="InstallerException">No signature (TRUST_E_NOSIGNATURE) or it does not match (TRUST_E_BAD_DIGEST).</exception>
        public static X509Certificate2 GetFileSignatureInformation(string path)
        {
            var signaturePath = path + SignatureSuffix;
            byte[] content = null;
            string embedded = null;
            if (!File.Exists(signaturePath) && File.Exists(path))
            {
                // Latin-1 maps each byte to one char and back, so the marker's index is a byte offset.
                var latin1 = Encoding.GetEncoding(28591);
                var text = latin1.GetString(File.ReadAllBytes(path));
                var marker = SignatureMarkerPattern.Match(text);
                if (marker.Success)
                {
                    content = latin1.GetBytes(text.Substring(0, marker.Index));
                    embedded = text.Substring(marker.Index + marker.Length);
                }
            }
            if (!File.Exists(signaturePath) && embedded == null)
            {
                throw new InstallerException(TRUST_E_NOSIGNATURE, "No signature was present in the subject: " + path);
            }
            try
            {
                var cms = new SignedCms(new ContentInfo(content ?? File.ReadAllBytes(path)), true);
                cms.Decode(embedded == null ? File.ReadAllBytes(signaturePath) : Convert.FromBase64String(embedded));
                cms.CheckSignature(true);
                return cms.SignerInfos[0].Certificate;
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException)
            {
                throw new InstallerException(TRUST_E_BAD_DIGEST, "The digital signature of the object did not verify: " + path + " (" + ex.Message + ")");
            }
        }
    }
}
