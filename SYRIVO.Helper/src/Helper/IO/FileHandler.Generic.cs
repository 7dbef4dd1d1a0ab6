/*
 * Reads a file with a caller-supplied deserializer once no other handle locks it, and can then
 * delete the file. Deserialize guards the work with the inherited IsBusy flag and calls
 * ActionByLockingFileBack. That method keeps retrying the open every 500 ms while the file is held
 * elsewhere and returns the deserializer's result.
 */
using System;
using System.IO;
using System.Threading;
using SYRIVO.Helper.Common;
using SYRIVO.Helper.Diagnostics;

namespace SYRIVO.Helper.IO
{
    public class FileHandler<ComTyp> : FileHandler
        where ComTyp : class
    {
        public ComTyp DeserializeAndDelete(Func<Stream, ComTyp> function)
        {
            // Deletion is requested, so the file is removed after a successful read.
            return Deserialize(function, true);
        }

        public ComTyp Deserialize(
            Func<Stream, ComTyp> deserializingFunction,
            bool delete)
        {
            LoggingManager.TraceInformation(
                $"New File Handling {FilePath} detected");

            ComTyp com = null;
            // A call made while this instance is already busy logs the path and returns null
            // without touching the file.
            if (!IsBusy)
            {
                IsBusy = true;
                try
                {
                    // Wait and try and catch the serialized file
                    com = ActionByLockingFileBack(
                        FilePath, stream => deserializingFunction(stream));

                    // Delete serialized File
                    if (File.Exists(FilePath) & delete)
                    {
                        LoggingManager.TraceInformation(
                            $"Deleting request in file {FilePath}");
                        File.Delete(FilePath);
                    }
                    else
                    {
                        LoggingManager.TraceWarning(
                            $"Deleting request in file {FilePath} failed");
                    }
                }
                catch (Exception e)
                {
                    LoggingManager.TraceError(
                        $"Catched Exception {e.ToString()}");
                    try
                    {
                        // The file is removed on any failure, including a failed deserialization,
                        // and errors from the removal are ignored so that the rethrow keeps the
                        // original exception.
                        File.Delete(FilePath);
                    }
                    catch { }
                    throw;
                }
                finally
                {
                    // The flag is cleared on success and on failure alike, so a failed read does
                    // not block later calls.
                    IsBusy = false;
                }
            }
            else
            {
                LoggingManager.TraceInformation(
                    "Busy {0}".FormatString(FilePath));
            }
            return com;
        }

        public ComTyp ActionByLockingFileBack(string path, Func<Stream, ComTyp> function)
        {
            // The loop ends only through the break after the function returns, so the default
            // value is never what the method returns.
            ComTyp result = default(ComTyp);
            // Same unbounded 500 ms polling while the file is locked as the non-generic version,
            // but it returns the function's result.
            while (true)
            {
                try
                {
                    using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        LoggingManager.TraceInformation(
                            "Locked unlocked File {0}".FormatString(path));
                        result = function(stream);
                        break;
                    }
                }

                // 32 ERROR_SHARING_VIOLATION, 33 ERROR_LOCK_VIOLATION: the file is still held elsewhere.
                catch (IOException e) when ((e.HResult & 0xFFFF) == 32 || (e.HResult & 0xFFFF) == 33)
                {
                    try
                    {
                        LoggingManager.TraceInformation(
                            "Locked File {0}".FormatString(path));
                        Thread.Sleep(500);
                        LoggingManager.TraceInformation(
                            "Poll");
                    }
                    catch (Exception exception)
                    {
                        // An error while logging or sleeping is only traced, and the loop then
                        // tries the open again.
                        LoggingManager.TraceError(
                            exception.ToString());
                    }
                }
            }
            return result;
        }
    }
}
