/*
 * FileHandler reads an object from a file through the caller's read function. It waits while
 * another writer holds the file and can delete the file after reading. An unreadable file is
 * deleted and the error passed on, and an exception thrown by the read function is not mistaken
 * for a lock and retried.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using SYRIVO.Helper.IO;
using Xunit;

namespace SYRIVO.Tests.Helper
{
    public class FileHandlerTests : IDisposable
    {
        public class Auftrag { public string Datei { get; set; } }

        /// <summary>
        /// Each test instance gets its own path; Dispose deletes it, and File.Delete does nothing
        /// when the file is already gone.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        private readonly XmlSerializer _serializer = new XmlSerializer(typeof(Auftrag));

        private Auftrag Lies(Stream stream) => (Auftrag)_serializer.Deserialize(stream);

        public void Dispose() => File.Delete(_path);

        [Fact]
        public void FileHandler_WaitsForTheFile_LoadsTheObject_AndDeletesTheFile()
        {
            var handler = new FileHandler<Auftrag> { FilePath = _path };
            // FileShare.None keeps the handler from opening the file until the delayed Dispose
            // releases it about 300 ms later.
            var writer = new FileStream(_path, FileMode.Create, FileAccess.Write, FileShare.None);
            _serializer.Serialize(writer, new Auftrag { Datei = "patch.msp" });
            // The writer still holds the file; the handler polls until it is released.
            Task.Delay(300).ContinueWith(_ => writer.Dispose());

            // With false the file is kept, which the next assert checks, and DeserializeAndDelete
            // then removes it.
            Assert.Equal("patch.msp", handler.Deserialize(Lies, false).Datei);
            Assert.True(File.Exists(_path));
            Assert.Equal("patch.msp", handler.DeserializeAndDelete(Lies).Datei);
            Assert.False(File.Exists(_path));

            File.WriteAllText(_path, "x");
            new FileHandler<object> { FilePath = _path }.Delete();
            Assert.False(File.Exists(_path));
            // Deleting a file that is already gone is expected not to throw.
            handler.Delete();
        }

        [Fact]
        public void FileHandler_UnreadableFile_IsDeletedAndTheErrorRethrown()
        {
            File.WriteAllText(_path, "kein xml");
            var handler = new FileHandler<Auftrag> { FilePath = _path };
            // "kein xml" makes the XmlSerializer throw InvalidOperationException; the handler must
            // pass it on, delete the file and not stay busy.
            Assert.Throws<InvalidOperationException>(() => handler.Deserialize(Lies, false));
            Assert.False(File.Exists(_path));
            Assert.False(handler.IsBusy);
        }

        [Fact]
        public void FileHandler_ReadErrorOfTheFunction_IsNotWaitedOnAsALock()
        {
            File.WriteAllText(_path, "");
            var handler = new FileHandler<Auftrag> { FilePath = _path };
            // Reading four bytes from an empty file throws EndOfStreamException. Finishing within
            // 5 seconds shows that this error is passed on at once and not retried as a lock, both
            // here and in the static ActionByLockingFile.
            Func<Stream, Auftrag> lies = stream => { new BinaryReader(stream).ReadInt32(); return null; };
            Assert.True(Task.Run(() => Assert.Throws<EndOfStreamException>(() => handler.Deserialize(lies, false))).Wait(5000));
            File.WriteAllText(_path, "");
            Assert.True(Task.Run(() => Assert.Throws<EndOfStreamException>(() => FileHandler.ActionByLockingFile(_path, stream => new BinaryReader(stream).ReadInt32()))).Wait(5000));
        }
    }
}
