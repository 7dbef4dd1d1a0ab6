/*
 * Checks the updater's data model: VersionType parsing and ordering, and how an
 * UpdateInstallationCollection is built from an UpdateCollection. It also checks that installation
 * files and update responses keep their runtime types through BinaryFormatter, XmlSerializer and
 * DataContractSerializer.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using SYRIVO.Setup.Updater.Data;
using Xunit;

namespace SYRIVO.Tests.Data
{
    public class DataModelTests
    {
        [Fact]
        public void VersionType_ParsesAndOrders()
        {
            Assert.Equal("1.2.3.4", new VersionType("1.2.3.4").ToString());
            // Missing parts are filled with zeros, so two parts give four. A single part is
            // rejected.
            Assert.Equal("1.2.0.0", VersionType.CreateVersion("1.2").ToString());
            Assert.Equal("1.2.0.0", new VersionType("1.2").ToString());
            Assert.Throws<ArgumentException>(() => new VersionType("1"));
            // Parts compare as numbers, not as text: 10 > 9 in the second part decides before the
            // later parts are looked at.
            Assert.True(new VersionType("1.10.0").CompareTo(new VersionType("1.9.9.9")) > 0);
            Assert.True(new VersionType("2.0.0.1").CompareTo(new VersionType("2.0.0.2")) < 0);
            Assert.Equal(0, VersionType.CreateVersion("3.1.4").CompareTo(new VersionType(3, 1, 4)));
        }

        /// <summary>
        /// Each bundle gets a fresh Id, and descendants are appended in the given order.
        /// </summary>
        private static Bundle NewBundle(string version, BundleType type, params Bundle[] descendants)
        {
            var bundle = new Bundle { Id = Guid.NewGuid(), Version = new VersionType(version), Type = type };
            bundle.Descendants.AddRange(descendants);
            return bundle;
        }

        /// <summary>
        /// Builds one product with two patches, added 1.0.2 first, one an .msp and one an .exe,
        /// plus an empty product. Also builds a Full bundle 1.0.0 whose descendants are Upgrade
        /// 1.1.0, Full 2.0.0 and Upgrade 2.1.0, plus a Full 5.0.0 bundle without descendants.
        /// </summary>
        private static UpdateInstallationCollection NewUpdates()
        {
            var product = new Product { DisplayName = "P", UpgradeCode = Guid.NewGuid() };
            product.Packages.Add(new Patch { Id = Guid.NewGuid(), Version = new VersionType("1.0.2"), RequestDownload = new DownloadFile(new Uri("http://127.0.0.1/p2.msp"), 0, 0, null) });
            product.Packages.Add(new Patch { Id = Guid.NewGuid(), Version = new VersionType("1.0.1"), RequestDownload = new DownloadFile(new Uri("http://127.0.0.1/p1.exe"), 0, 0, null) });
            return new UpdateInstallationCollection(new UpdateCollection
            {
                Products = new CheckedProductCollection { product, new Product() },
                Bundles = new BundleCollection
                {
                    NewBundle("1.0.0", BundleType.Full, NewBundle("1.1.0", BundleType.Upgrade), NewBundle("2.0.0", BundleType.Full), NewBundle("2.1.0", BundleType.Upgrade)),
                    NewBundle("5.0.0", BundleType.Full),
                },
            });
        }

        [Fact]
        public void UpdateInstallationCollection_CountsOnlyEntriesWithSomethingToInstall()
        {
            var updates = NewUpdates();
            // Of the four entries, only the product with patches and the bundle with descendants
            // count, giving 2. An empty UpdateCollection gives 0.
            Assert.Equal(2, updates.Count);
            Assert.Equal(0, new UpdateInstallationCollection(new UpdateCollection()).Count);
            Assert.Equal("Bundles: " + Environment.NewLine + "Products: ", new UpdateCollection().ToString());
            var patches = updates.ProductInstallations[0].PatchInstallations;
            // Patches come out sorted by version (1.0.1 before 1.0.2) and are named after the last
            // URL segment. Only the .msp one is flagged IsOnlyMsp.
            Assert.Equal(new[] { "p1.exe", "p2.msp" }, patches.Select(p => p.FileName));
            Assert.Equal(new[] { false, true }, patches.Select(p => p.IsOnlyMsp));
        }

        [Fact]
        public void BundleInstallations_FullUpgradeDetectedAndSupersededDescendantsRemoved()
        {
            var bundles = NewUpdates().BundleInstallations;
            // The first bundle has the Full descendant 2.0.0, so a full upgrade is present.
            Assert.True(bundles.IsThereAnyFullUpgrade());
            bundles.RemoveUnwantedDescendants();
            // The Upgrade 1.1.0 below that Full 2.0.0 is dropped. The remaining versions print
            // with four parts.
            Assert.Equal(new[] { "2.0.0.0", "2.1.0.0" }, bundles[0].Descendants.Select(d => d.BundleToInstall.Version.ToString()));
            bundles.RemoveAt(0);
            // The 5.0.0 bundle that is left has no descendants, so no full upgrade remains.
            Assert.False(bundles.IsThereAnyFullUpgrade());
        }

        [Fact]
        public void InstallationFiles_KeepTypeAndDataWhenSerialized()
        {
            var msp = new MspFile { FileName = "p.msp", Hash = new byte[] { 1, 2 }, CommandLine = "A=1", PackageCode = Guid.NewGuid() };
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, new MailCommand(MailCommands.InstFile, msp));
            stream.Position = 0;
            var mail = (MailCommand)new BinaryFormatter().Deserialize(stream);
            // The message comes back as the derived MspFile, not just as its base type.
            var file = Assert.IsType<MspFile>(mail.Message);
            Assert.Equal(MailCommands.InstFile, mail.Command);
            Assert.Equal(new object[] { msp.FileName, msp.CommandLine, msp.PackageCode }, new object[] { file.FileName, file.CommandLine, file.PackageCode });
            Assert.Equal(msp.Hash, file.Hash);

            var xml = new XmlSerializer(typeof(InstFile));
            var writer = new StringWriter();
            xml.Serialize(writer, new ExeFile { FileName = "s.exe", Hash = new byte[] { 3 } });
            // Serialized through the base type InstFile, the object is still read back as ExeFile.
            var exe = Assert.IsType<ExeFile>(xml.Deserialize(new StringReader(writer.ToString())));
            Assert.Equal("s.exe", exe.FileName);
        }

        [Fact]
        public void CheckVersionResponse_TravelsAsDataContract()
        {
            var patch = new Patch { Id = Guid.NewGuid(), Version = new VersionType("1.0.1"), RequestDownload = new DownloadFile(new Uri("http://127.0.0.1/p.msp"), 1, 2, new byte[] { 9 }) };
            var product = new Product { DisplayName = "P", CurrentVersion = new VersionType("1.0.0") };
            product.Packages.Add(patch);
            var response = new CheckVersionResponse { CheckedUpdates = new UpdateCollection { Products = new CheckedProductCollection { product }, Bundles = new BundleCollection { NewBundle("1.0.0", BundleType.Upgrade) } } };
            var serializer = new DataContractSerializer(typeof(CheckVersionResponse));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, response);
            stream.Position = 0;

            var copy = (CheckVersionResponse)serializer.ReadObject(stream);
            // The patch sits in the product's package list and must come back as Patch, with its
            // download data and a four-part version.
            var copiedPatch = Assert.IsType<Patch>(copy.CheckedUpdates.Products[0].Packages[0]);
            Assert.Equal(patch.Id, copiedPatch.Id);
            Assert.Equal("1.0.1.0", copiedPatch.Version.ToString());
            Assert.Equal(patch.RequestDownload.Url, copiedPatch.RequestDownload.Url);
            Assert.Equal(new byte[] { 9 }, copiedPatch.RequestDownload.Hash);
            Assert.Equal(BundleType.Upgrade, copy.CheckedUpdates.Bundles[0].Type);
        }
    }
}
