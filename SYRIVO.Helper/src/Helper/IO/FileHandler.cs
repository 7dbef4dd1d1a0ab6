using System;
using System.IO;
using System.Threading;
using SYRIVO.Helper.Common;
using SYRIVO.Helper.Diagnostics;

namespace SYRIVO.Helper.IO
{
    /// <summary>
    /// Waits for a file another process may still hold, then reads or deletes it. FilePath must be
    /// set before any instance member is used.
    /// </summary>
    public class FileHandler
    {
        public bool IsBusy { get; protected set; }
        public string FilePath { get; set; }

        public void Delete()
        {
            // A file that is already gone is skipped; otherwise the open below would throw
            // FileNotFoundException.
            if (File.Exists(FilePath))
                ActionByLockingFile(FilePath, stream =>
                {
                    var fileStream = stream as FileStream;
                    // The read handle is closed first so the delete is not refused by this
                    // process's own open stream.
                    stream.Close();
                    File.Delete(fileStream.Name);
                });
        }

        public void ActionByLockingFile(Action<Stream> action)
        {
            ActionByLockingFile(FilePath, action);
        }

        //http://stackoverflow.com/questions/50744/best-way-to-wait-for-file-to-be-usable-when-some-other-process-is-writing-it
        public static void ActionByLockingFile(string path, Action<Stream> action)
        {
            // There is no timeout: this loops while the file is locked (sharing or lock violation),
            // retrying every 500 ms; any other IOException, e.g. a missing file or a failed read or
            // delete in the action, reaches the caller.
            while (true)
            {
                try
                {
                    using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        LoggingManager.TraceInformation("Locked unlocked File {0}".FormatString(path));
                        action(stream);
                        // Breaking inside the using still disposes the stream; an exception from
                        // the action that is not a lock leaves the loop and reaches the caller.
                        break;
                    }
                }

                // 32 ERROR_SHARING_VIOLATION, 33 ERROR_LOCK_VIOLATION: the file is still held elsewhere.
                catch (IOException e) when ((e.HResult & 0xFFFF) == 32 || (e.HResult & 0xFFFF) == 33)
                {
                    try
                    {
                        LoggingManager.TraceInformation("Locked File {0}".FormatString(path));
                        Thread.Sleep(500);
                        LoggingManager.TraceInformation("Poll");
                    }
                    catch (Exception exception)
                    {
                        LoggingManager.TraceError(exception.ToString());
                    }
                }
            }
        }
    }
}
