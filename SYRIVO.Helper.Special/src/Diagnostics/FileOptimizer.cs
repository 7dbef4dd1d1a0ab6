using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace SYRIVO.Helper.Diagnostics
{

  public static class FileOptimizer {
    /// <summary>
    /// Replaces %TEMP% with Path.GetTempPath in given 
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public static string ReplaceTemp(string fileName) {
      return ReplacePercent(fileName, "%TEMP%", Path.GetTempPath);
    }

    public static string ReplaceCommonAppData(string fileName) {
      return ReplacePercent(fileName, "%COMMONAPPDATA%",
           () =>
             Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
    }

    public static string ReplacePercent(string fileName, string percent, Func<string> action) {
      string newFileName = fileName;
      // Only fileName is upper-cased, so percent must be passed in upper case to match. Example:
      // "%TEMP%\log.txt" gives idx 0; the backslash at index 6 moves idx to 1, leaving "log.txt"
      // to join the folder path. Any text before the placeholder is dropped.
      int idx = fileName.ToUpper().IndexOf(percent);
      int length = percent.Length;
      if (idx >= 0 && fileName.Length > 8) {
        // Skipping the backslash keeps the remainder relative. Path.Combine would otherwise return
        // the remainder alone and lose the folder.
        if (idx + length < fileName.Length && fileName[idx + length] == '\\') {
          idx++;
        }
        newFileName = Path.Combine(action.Invoke(),
                                   fileName.Substring(idx + length));
      }
      return newFileName;
    }

    /// <summary>
    /// Update a trace file % TEMP % to path. Add if not set Trace.Listeners will execute.
    /// </summary>
    public static void OptimizeTextWriterTraceListener() {
      try {
        var expandedListeners = new List<TraceListener>();

        foreach (var listener in Trace.Listeners) {
          if (listener is TextWriterTraceListener) {
            var tempListener = listener as TextWriterTraceListener;
            string fileName = string.Empty;

            if (tempListener.Writer != null) {
              // Only a StreamWriter over a FileStream has a file name; any other writer (e.g. the
              // console) keeps the empty name and its listener is left as it is.
              fileName = ((tempListener.Writer as StreamWriter)?.BaseStream as FileStream)?.Name ?? string.Empty;
            }

            int idx = fileName.ToUpper().IndexOf("%TEMP%");
            if (idx > 0) {
              fileName = Path.GetTempPath() + fileName.Substring(idx + 6);
              var newTextListener = new TextWriterTraceListener(fileName, tempListener.Name);
              newTextListener.Filter = tempListener.Filter;
              expandedListeners.Add(newTextListener);
            }
          }
        }
        // Replacement waits until the loop ends because changing Trace.Listeners during the
        // foreach would break its enumeration.
        foreach (var listener in expandedListeners) {
          // The old listener is closed after the swap, so its file is released.
          var oldListener = Trace.Listeners[listener.Name];
          Trace.Listeners.Remove(listener.Name);
          Trace.Listeners.Add(listener);
          oldListener.Close();
        }
      } catch {
        // do not use Trace.Listeners in catch
      }
    }
  }
}
