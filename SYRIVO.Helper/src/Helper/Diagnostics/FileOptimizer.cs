/*
 * Expands folder placeholders such as %TEMP% in file paths and rebuilds file-backed trace
 * listeners whose file path still contains a literal %TEMP%. ReplacePercent does the general token
 * replacement with a callback that supplies the real folder. OptimizeTextWriterTraceListener
 * collects the replacement listeners first and swaps them into Trace.Listeners only after the
 * enumeration has finished.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace SYRIVO.Helper.Diagnostics
{
    public static class FileOptimizer
    { 
        public static string ReplaceTemp(string fileName)
        {
            return ReplacePercent(fileName, "%TEMP%", Path.GetTempPath);
        }

        public static string ReplaceCommonAppData(string fileName)
        {
            return ReplacePercent(fileName, "%COMMONAPPDATA%",
                () => System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.CommonApplicationData));
        }

        /// <summary>
        /// The name is upper-cased before searching, so the token matches in any case but must
        /// itself be passed in upper case. Any text before the token is dropped, and names of 8
        /// characters or fewer are returned unchanged.
        /// </summary>
        public static string ReplacePercent(string fileName, string percent, Func<string> action)
        {
            string newFileName = fileName;
            int idx = fileName.ToUpper().IndexOf(percent);
            if (idx >= 0 && fileName.Length > 8)
            {
                // Skipping the separator matters because Path.Combine returns a rooted second
                // argument as is. For "%TEMP%\log.txt", idx is 0 and the character at 6 is '\', so
                // the tail becomes "log.txt" rather than "\log.txt".
                if (idx + percent.Length < fileName.Length && fileName[idx + percent.Length] == '\\')
                    idx++;
                newFileName = Path.Combine(action(), fileName.Substring(Math.Min(idx + percent.Length, fileName.Length)));
            }
            return newFileName;
        }

        public static void OptimizeTextWriterTraceListener()
        {
            try
            {
                var listenersToBeAdded = new List<TraceListener>();
                foreach (TraceListener item in Trace.Listeners)
                {
                    if (item is TextWriterTraceListener)
                    {
                        var traceListener = item as TextWriterTraceListener;
                        var fileName = string.Empty;
                        // A listener not writing to a file (e.g. the console) keeps an empty name and is left as it is.
                        if (traceListener.Writer != null)
                            fileName = ((traceListener.Writer as StreamWriter)?.BaseStream as FileStream)?.Name ?? string.Empty;
                        // Only a token after the start is handled, since a listener's stream name
                        // is a full path; the offset 6 is the length of "%TEMP%".
                        int tempbegin = fileName.ToUpper().IndexOf("%TEMP%");
                        if (tempbegin > 0)
                        {
                            var subfileName = Path.GetTempPath() + fileName.Substring(tempbegin + 6);
                            // The new listener gets the old listener's name, which is the key the
                            // second loop uses to find and remove the old one.
                            var newListener = new TextWriterTraceListener(subfileName, traceListener.Name);
                            newListener.Filter = traceListener.Filter;
                            listenersToBeAdded.Add(newListener);
                        }
                    }
                }
                foreach (var item in listenersToBeAdded)
                {
                    // Removing by name swaps out the old listener, which is closed to release its
                    // file; the new one keeps the same name and filter.
                    var oldListener = Trace.Listeners[item.Name];
                    Trace.Listeners.Remove(item.Name);
                    Trace.Listeners.Add(item);
                    oldListener.Close();
                }
            }
            catch
            { }

        }
    }
}
