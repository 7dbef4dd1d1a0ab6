using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace SYRIVO.Setup.Helper.SharedMemory
{
    /// <summary>
    /// A mailbox two processes on this machine share: a file holding at most one mail
    /// (4 bytes length, then the serialized <see cref="MailObject"/>, at most size bytes).
    /// Every access locks the file's first bytes, so writer and reader in different processes
    /// do not overlap. A written mail stays until the reader takes it out.
    /// </summary>
    public class ProcessMailBox
    {
        #region Fields

        private const int HEADER_SIZE = 4;
        private const int WRITE_TIMEOUT = 3000;
        private const int RETRY_INTERVAL = 50;

        // fcntl locks do not keep two streams of one process apart, so this process's accesses
        // are serialized here first.
        private static readonly object SyncRoot = new object();

        private readonly int _size;
        private string _lastError;

        #endregion

        #region Constructors

        /// <summary>
        /// Mailbox of the given name; its file is "name.mailbox" in the temp folder.
        /// </summary>
        public ProcessMailBox(string name, int size)
            : this(name, Path.Combine(Path.GetTempPath(), name + ".mailbox"), size)
        {
        }

        /// <summary>
        /// Mailbox of the given name kept in the given file (the file named in a reply address).
        /// </summary>
        public ProcessMailBox(string name, string fileName, int size)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }
            if (size <= 0)
            {
                throw new ArgumentOutOfRangeException("size");
            }
            this.Name = name;
            this.FileName = fileName;
            _size = size;
        }

        #endregion

        #region Properties

        public string Name { get; private set; }

        public string FileName { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Puts the mail into the mailbox, waiting up to 3 seconds for an earlier mail to be taken
        /// out. False when the mail is larger than the mailbox, the mailbox stays full or locked,
        /// or its file cannot be written.
        /// </summary>
        public bool TryWriteContent(MailObject content)
        {
            try
            {
                byte[] data;
                using (var buffer = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(buffer, content);
                    data = buffer.ToArray();
                }
                if (data.Length > _size)
                {
                    Trace.TraceError("ProcessMailBox {0}: mail of {1} bytes exceeds {2} bytes", Name, data.Length, _size);
                    return false;
                }

                _lastError = null;
                var written = TryAccess(stream =>
                {
                    if (ReadLength(stream) != 0)
                    {
                        return false;
                    }
                    stream.Position = HEADER_SIZE;
                    stream.Write(data, 0, data.Length);
                    stream.SetLength(HEADER_SIZE + data.Length);
                    WriteLength(stream, data.Length);
                    return true;
                }, WRITE_TIMEOUT);

                if (!written)
                {
                    Trace.TraceWarning("ProcessMailBox {0}: mailbox {1} stays full or cannot be locked: {2}", Name, FileName, _lastError);
                }
                return written;
            }
            catch (Exception exc)
            {
                Trace.TraceError("ProcessMailBox {0}: writing {1} failed: {2}", Name, FileName, exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Takes the mail out of the mailbox. False when it is empty or locked; a mail that cannot
        /// be read is traced and thrown away.
        /// </summary>
        public bool TryReadContent(out MailObject content)
        {
            byte[] data = null;
            content = null;
            TryAccess(stream =>
            {
                var length = ReadLength(stream);
                if (length == 0)
                {
                    return true;
                }
                // A length the file does not hold leaves the data empty, so the mail is thrown away.
                data = new byte[length > 0 && length <= stream.Length - HEADER_SIZE ? length : 0];
                stream.Position = HEADER_SIZE;
                var read = 0;
                while (read < data.Length)
                {
                    read += stream.Read(data, read, data.Length - read);
                }
                WriteLength(stream, 0);
                stream.SetLength(HEADER_SIZE);
                return true;
            }, 0);

            if (data == null)
            {
                return false;
            }
            try
            {
                using (var buffer = new MemoryStream(data))
                {
                    content = (MailObject)new BinaryFormatter().Deserialize(buffer);
                }
                return true;
            }
            catch (Exception exc)
            {
                Trace.TraceError("ProcessMailBox {0}: unreadable mail thrown away: {1}", Name, exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs the action on the locked file until it returns true or the timeout has passed.
        /// </summary>
        private bool TryAccess(Func<FileStream, bool> action, int timeout)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                lock (SyncRoot)
                {
                    try
                    {
                        using (var stream = new FileStream(FileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                        {
                            stream.Lock(0, HEADER_SIZE);
                            try
                            {
                                if (action(stream))
                                {
                                    return true;
                                }
                            }
                            finally
                            {
                                stream.Unlock(0, HEADER_SIZE);
                            }
                        }
                    }
                    catch (IOException exc)
                    {
                        // Locked by the other process, or the file cannot be opened: tried again
                        // until the timeout.
                        _lastError = exc.Message;
                    }
                }
                if (watch.ElapsedMilliseconds >= timeout)
                {
                    return false;
                }
                Thread.Sleep(RETRY_INTERVAL);
            }
        }

        private static int ReadLength(FileStream stream)
        {
            var header = new byte[HEADER_SIZE];
            stream.Position = 0;
            return stream.Read(header, 0, HEADER_SIZE) == HEADER_SIZE ? BitConverter.ToInt32(header, 0) : 0;
        }

        private static void WriteLength(FileStream stream, int length)
        {
            stream.Position = 0;
            stream.Write(BitConverter.GetBytes(length), 0, HEADER_SIZE);
            stream.Flush();
        }

        #endregion
    }
}
