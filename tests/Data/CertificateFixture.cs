/*
 * Test fixture that creates two self-signed CA certificates with openssl in a fresh temporary
 * folder. Each is exposed as an X509Certificate2 with its private key. The fixture signs files by
 * running openssl or osslsigncode in that folder. Every tool runs with the folder as working
 * directory, so key files are named by bare name. Dispose deletes the folder and everything in it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace SYRIVO.Tests.Data
{
    /// <summary>
    /// Two self-signed root certificates made by openssl (the vendor's and another one), with keys,
    /// in a temporary folder; signs files with them as the Windows Installer stand-in and Authenticode expect.
    /// </summary>
    public sealed class CertificateFixture : IDisposable
    {
        public CertificateFixture()
        {
            this.Folder = Path.Combine(Path.GetTempPath(), "certs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Folder);
            // The folder must exist before Make runs, since Run uses it as the working directory.
            this.Vendor = this.Make("vendor", "Example Vendor Root CA");
            this.Other = this.Make("other", "Example Partner Root CA");
        }

        public string Folder { get; private set; }

        public X509Certificate2 Vendor { get; private set; }

        public X509Certificate2 Other { get; private set; }

        public string PathOf(string fileName)
        {
            return Path.Combine(this.Folder, fileName);
        }

        /// <summary>Writes the detached PKCS#7 signature "file.p7s" of the file with the named key.</summary>
        public void Sign(string file, string name)
        {
            // Writes a detached DER CMS signature next to the file as file.p7s, replacing any
            // earlier one.
            Run("openssl", string.Format("cms -sign -binary -outform DER -in \"{0}\" -out \"{0}.p7s\" -signer {1}.pem -inkey {1}.key", file, name));
        }

        /// <summary>Authenticode-signs a PE file with the named key.</summary>
        public void SignPe(string inFile, string outFile, string name)
        {
            // Uses the named PFX with an empty password and a SHA-1 digest.
            Run("osslsigncode", string.Format("sign -pkcs12 {0}.pfx -pass \"\" -h sha1 -in \"{1}\" -out \"{2}\"", name, inFile, outFile));
        }

        private X509Certificate2 Make(string name, string commonName)
        {
            // The key is written unencrypted (-nodes). The certificate is valid for 10 days and is
            // marked as a CA.
            Run("openssl", string.Format("req -x509 -newkey rsa:2048 -nodes -keyout {0}.key -out {0}.pem -days 10 -subj \"/CN={1}\" -addext basicConstraints=critical,CA:TRUE", name, commonName));
            // Bundles certificate and key into a PFX with an empty password and the SHA1/3DES
            // algorithms. Make reads this PFX back below, and SignPe signs with it.
            Run("openssl", string.Format("pkcs12 -export -in {0}.pem -inkey {0}.key -out {0}.pfx -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1", name));
            Run("openssl", string.Format("x509 -in {0}.pem -outform DER -out {0}.cer", name));
            return new X509Certificate2(this.PathOf(name + ".pfx"), string.Empty, X509KeyStorageFlags.Exportable);
        }

        private void Run(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments) { WorkingDirectory = this.Folder, UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    // A nonzero exit throws, with the command line and the tool's error output in
                    // the message.
                    throw new InvalidOperationException(program + " " + arguments + ": " + error);
                }
            }
        }

        public void Dispose()
        {
            Directory.Delete(this.Folder, true);
        }
    }
}
