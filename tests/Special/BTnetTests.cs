/*
 * Builds BTnet files on the fly and runs them through BTnetFileReader and BTnetFileExtractor from
 * the aliased Special assembly. Each file is a string dictionary serialized with
 * DataContractSerializer and compressed with SharpZipLib's gzip stream. The tests check the XML
 * taken from the dataObject entry and the exceptions thrown for a missing key or an empty value.
 */
extern alias Special;

using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using ICSharpCode.SharpZipLib.GZip;
using Special::SYRIVO.Helper.IO.BTnet;
using Xunit;

namespace SYRIVO.Tests.Special
{
    public class BTnetTests
    {
        /// <summary>Writes a BTnet file: a gzip'd DataContract dictionary.</summary>
        private static string WriteBTnetFile(Dictionary<string, string> dict)
        {
            // GetTempFileName creates an empty file, which File.Create then overwrites.
            string path = Path.GetTempFileName();
            using (var file = File.Create(path))
            using (var gzip = new GZipOutputStream(file))
            {
                new DataContractSerializer(typeof(Dictionary<string, string>)).WriteObject(gzip, dict);
            }
            return path;
        }

        private static string ReadAndExtract(Dictionary<string, string> dict)
        {
            string path = WriteBTnetFile(dict);
            // The temp file is deleted even when extraction throws, so the exception tests leave
            // nothing behind.
            try { return BTnetFileExtractor.ExtractXml(BTnetFileReader.ReadFromFile(path)); }
            finally { File.Delete(path); }
        }

        [Fact]
        public void ReadAndExtract_ReturnsTheXmlOfDataObject_WithOrWithoutThreeLeadingCharacters()
        {
            const string xml = "<Konfiguration><Kunde Id=\"4711\" /></Konfiguration>";
            Assert.Equal(xml, ReadAndExtract(new Dictionary<string, string> { { "version", "1" }, { "dataObject", xml } }));
            // The three leading characters are dropped, giving the same string as the value
            // without them.
            Assert.Equal(xml, ReadAndExtract(new Dictionary<string, string> { { "dataObject", "\u00ef\u00bb\u00bf" + xml } }));
        }

        [Fact]
        public void Extract_FailsForMissingKeyAndEmptyValue()
        {
            Assert.Throws<KeyNotFoundException>(() => ReadAndExtract(new Dictionary<string, string> { { "data", "<a/>" } }));
            // An empty dataObject value throws IndexOutOfRangeException inside the extractor, and
            // a missing dataObject key throws KeyNotFoundException.
            Assert.Throws<System.IndexOutOfRangeException>(() => ReadAndExtract(new Dictionary<string, string> { { "dataObject", "" } }));
        }
    }
}
