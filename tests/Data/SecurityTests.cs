/*
 * Exercises the Security and AuthenticodeUtil helpers with one CertificateFixture, which xUnit
 * creates once and shares across the class. Covered areas are string and file encryption, XML
 * signatures, hashes, the root stores and signature checks. A test that adds a certificate to a
 * store removes it again in a finally block, so other tests see the store unchanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using SYRIVO.Setup.Helper.Signing;
using SYRIVO.Setup.Updater.Data;
using Xunit;

namespace SYRIVO.Tests.Data
{
    public class SecurityTests : IClassFixture<CertificateFixture>
    {
        private readonly CertificateFixture certs;

        public SecurityTests(CertificateFixture certs)
        {
            this.certs = certs;
        }

        [Fact]
        public void EncryptString_RoundTripsWithTheDerivedKey()
        {
            string encrypted = Security.EncryptString("4711 Kunde");
            Assert.NotEqual("4711 Kunde", encrypted);
            Assert.Equal("4711 Kunde", Security.DecryptString(encrypted));
            // Input that is not Base64 yields an empty string instead of an exception.
            Assert.Equal(string.Empty, Security.DecryptString("no base64!"));
            using (var first = Security.createEncryptor())
            using (var second = Security.createEncryptor())
            {
                // Two separately created encryptors hold the same key, so the key is not random
                // per instance.
                Assert.Equal(first.Key, second.Key);
            }
        }

        [Fact]
        public void EncryptFile_DecryptFile_RoundTripWithCertificateKeys()
        {
            // 1000 bytes counting from 0 to 255 and wrapping, since the cast keeps only the low
            // byte (256 becomes 0).
            var data = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
            Directory.CreateDirectory(this.certs.PathOf("in"));
            File.WriteAllBytes(this.certs.PathOf("in/setup.dat"), data);

            // Windows paths (MONO_IOMAP=all): the code splits the file name off at the last backslash.
            string folder = this.certs.PathOf("in") + "\\";
            // The test expects EncryptFile to write setup.enc beside the input, and DecryptFile to
            // write setup.msi in the same folder.
            Security.EncryptFile(folder + "setup.dat", (RSACryptoServiceProvider)this.certs.Vendor.PublicKey.Key);
            Assert.NotEqual(data, File.ReadAllBytes(folder + "setup.enc"));
            Security.DecryptFile(folder + "setup.enc", (RSACryptoServiceProvider)this.certs.Vendor.PrivateKey);
            Assert.Equal(data, File.ReadAllBytes(folder + "setup.msi"));
        }

        [Fact]
        public void SignXml_VerifiesOnlyUnchangedDocumentWithSignersKey()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Command><File>p.msp</File></Command>");
            // An unsigned document makes VerifyXml throw rather than return false.
            Assert.Throws<CryptographicException>(() => Security.VerifyXml(doc, (RSA)this.certs.Vendor.PublicKey.Key));

            Security.SignXml(doc, (RSA)this.certs.Vendor.PrivateKey);
            Assert.True(Security.VerifyXml(doc, (RSA)this.certs.Vendor.PublicKey.Key));
            Assert.False(Security.VerifyXml(doc, (RSA)this.certs.Other.PublicKey.Key));
            doc.DocumentElement.FirstChild.InnerText = "other.msp";
            Assert.False(Security.VerifyXml(doc, (RSA)this.certs.Vendor.PublicKey.Key));
        }

        [Fact]
        public void HashFile_IsSameHash_HashNumericString()
        {
            File.WriteAllText(this.certs.PathOf("abc.txt"), "abc");
            byte[] hash = Security.HashFile(this.certs.PathOf("abc.txt"));
            // Lower-case hex of the 20-byte digest of the three bytes "abc".
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant());
            Assert.True(Security.IsSameHash(hash, (byte[])hash.Clone()));
            // A shorter array or null is reported as different, without an exception.
            Assert.False(Security.IsSameHash(hash, hash.Take(19).ToArray()));
            Assert.False(Security.IsSameHash(hash, null));

            // Each digit maps to a letter: 0→A, 1→B, 2→C, 9→J. A non-digit is rejected.
            Assert.Equal("ABCJ", Security.HashNumericString("0129"));
            Assert.Throws<ArgumentException>(() => Security.HashNumericString("12a"));
        }

        [Fact]
        public void Certificates_SavedToMachineRootStoreAndFound()
        {
            // The PEM file is rejected; the DER .cer made from the same certificate is accepted.
            Assert.Throws<ArgumentException>(() => Security.SaveCertificateToStore(this.certs.PathOf("vendor.pem")));
            try
            {
                Security.SaveCertificateToStore(this.certs.PathOf("vendor.cer"));
                Assert.Equal(this.certs.Vendor.Thumbprint, Security.GetCertificateOfBtFromStore().Thumbprint);
                // The fixture's certificate is valid for 10 days, so a date one year ahead finds
                // none.
                Assert.Null(Security.GetCertificateOfBtFromStore(DateTime.Now.AddYears(1)));
                Assert.Null(Security.GetCertificateOfRenvarexFromStore());
                Assert.Equal(this.certs.Vendor.Thumbprint, Security.GetCertificateFromStore(StoreLocation.LocalMachine, this.certs.Vendor.Thumbprint, X509FindType.FindByThumbprint).Thumbprint);
            }
            finally
            {
                // Runs even when an assertion failed, so the machine store is left as before.
                ChangeStore(StoreLocation.LocalMachine, store => store.Remove(new X509Certificate2(this.certs.Vendor.RawData)));
            }
        }

        [Fact]
        public void GetCertificateFromFile_ReadsAuthenticodeSigner()
        {
            string signed = this.certs.PathOf("signed.dll");
            // The library's own assembly is signed into signed.dll with the vendor key, and its
            // signer certificate is read back.
            this.certs.SignPe(typeof(Security).Assembly.Location, signed, "vendor");
            Assert.Equal(this.certs.Vendor.Thumbprint, Security.GetCertificateFromFile(signed).Thumbprint);
        }

        [Fact]
        public void IsTrusted_OnlyForUnchangedFileSignedByTrustedRoot()
        {
            string file = this.certs.PathOf("patch.msp");
            File.WriteAllText(file, "PatchCode={00000000-0000-0000-0000-000000000001}");
            Assert.False(AuthenticodeUtil.IsTrusted(file));
            this.certs.Sign(file, "other");
            // Signed by the other root, which this test adds to no store, the file is still
            // rejected.
            Assert.False(AuthenticodeUtil.IsTrusted(file));

            this.certs.Sign(file, "vendor");
            // Re-signing overwrites patch.msp.p7s. The vendor root is added to the current user's
            // root store for the checks below.
            ChangeStore(StoreLocation.CurrentUser, store => store.Add(new X509Certificate2(this.certs.Vendor.RawData)));
            try
            {
                Assert.True(AuthenticodeUtil.IsTrusted(file));
                File.AppendAllText(file, "\n");
                // One appended byte breaks the signature, so the check fails again.
                Assert.False(Security.IsTrusted(file));
            }
            finally
            {
                ChangeStore(StoreLocation.CurrentUser, store => store.Remove(new X509Certificate2(this.certs.Vendor.RawData)));
            }
        }

        private static void ChangeStore(StoreLocation location, Action<X509Store> change)
        {
            var store = new X509Store(StoreName.Root, location);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                change(store);
            }
            finally
            {
                store.Close();
            }
        }
    }
}
