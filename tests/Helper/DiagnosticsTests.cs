/*
 * Tests of the logging helpers. LoggingManager output is captured by adding a StringWriter
 * listener to its private static TraceSource, read by reflection. Nested TraceStart/TraceStop
 * calls must push and pop the logical operation stack and tag events with one shared id.
 * GlobalStopwatch must leave out the time between Stop and Resume. FileOptimizer replaces folder
 * placeholders in paths and reopens trace listeners.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SYRIVO.Helper.Diagnostics;
using SYRIVO.Helper.Reflection;
using Xunit;

namespace SYRIVO.Tests.Helper
{
    public class DiagnosticsTests
    {
        [Fact]
        public void LoggingManager_WritesStartStopAndExceptionsIntoTheListeners()
        {
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log, "helper-test");
            // The source is static and shared, so the listener is removed in finally to keep later
            // output out of this writer.
            var source = typeof(LoggingManager).GetStaticFieldValue<TraceSource>("_logger");
            source.Listeners.Add(listener);
            try
            {
                LoggingManager.TraceStart<DiagnosticsTests>("Import");
                LoggingManager.TraceStart<string>("Teilschritt");
                // Two nested starts leave two entries on the stack; after both stops it must be
                // empty, and the activity id must be reset to Guid.Empty.
                Assert.Equal(2, Trace.CorrelationManager.LogicalOperationStack.Count);
                LoggingManager.TraceException(new InvalidOperationException("kaputt"));
                LoggingManager.TraceStop<string>("Teilschritt");
                LoggingManager.TraceStop<DiagnosticsTests>(new TimeoutException("abgebrochen"));
            }
            finally { source.Listeners.Remove(listener); }

            Assert.Empty(Trace.CorrelationManager.LogicalOperationStack);
            Assert.Equal(Guid.Empty, Trace.CorrelationManager.ActivityId);
            var text = log.ToString();
            // The backreference \1 requires the event id that the listener writes after "Start:"
            // to equal the Id inside the start message; the error and the inner stop are then
            // expected under that same id.
            var id = System.Text.RegularExpressions.Regex.Match(text, @"Start: (\d+) : ### Import; Id: \1 ###").Groups[1].Value;
            Assert.NotEmpty(id);
            Assert.Contains("Error: " + id + " : Message = kaputt", text);
            Assert.Contains("Stop: " + id + " : Teilschritt", text);
            Assert.Contains("Message = abgebrochen", text);
            // A null exception is rejected and not logged.
            Assert.Throws<ArgumentNullException>(() => LoggingManager.TraceException(null));
        }

        [Fact]
        public void GlobalStopwatch_CountsAcrossStopAndResume()
        {
            // This stopwatch measures real time, including the paused span, as a reference for the
            // check at the end.
            var wall = Stopwatch.StartNew();
            GlobalStopwatch.Start();
            Thread.Sleep(60);
            var stopped = GlobalStopwatch.Stop();
            Thread.Sleep(60);
            // While stopped, the elapsed value stays frozen at what Stop returned.
            Assert.Equal(stopped, GlobalStopwatch.ElapsedMilliseconds);
            GlobalStopwatch.Resume();
            Thread.Sleep(60);
            var total = GlobalStopwatch.Finish();
            // Margins of 55 ms instead of 60 allow for sleep and timer resolution. Worked: wall
            // time is about 180 ms and the total about 120 ms, so the total must be at most the
            // wall time minus 55.
            Assert.True(stopped >= 55 && total >= stopped + 55, stopped + " / " + total);
            Assert.True(total <= wall.ElapsedMilliseconds - 55, "the stopped time is not counted");
            // Finish also resets: the stopwatch is no longer started and reads 0.
            Assert.False(GlobalStopwatch.IsStarted);
            Assert.Equal(0, GlobalStopwatch.ElapsedMilliseconds);
        }

        [Fact]
        public void FileOptimizer_ReplacesTempInNamesAndListeners()
        {
            // The lower-case %temp% is replaced as well as the upper-case %COMMONAPPDATA%.
            Assert.Equal(Path.Combine(Path.GetTempPath(), "log.txt"), FileOptimizer.ReplaceTemp(@"%temp%\log.txt"));
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "a.log"),
                FileOptimizer.ReplaceCommonAppData(@"%COMMONAPPDATA%\a.log"));

            // A listener opened on a name that still holds a literal %TEMP% folder is reopened in the temp folder.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "%TEMP%")).FullName;
            var name = Guid.NewGuid() + ".log";
            // The listener's file sits in a real folder named %TEMP% inside a GUID folder, and the
            // optimizer is expected to replace it by name.
            Trace.Listeners.Add(new TextWriterTraceListener(Path.Combine(folder, name), "optimizer-test"));
            FileOptimizer.OptimizeTextWriterTraceListener();
            // The listener is looked up again by name because the optimizer may have swapped in a
            // new instance.
            var listener = (TextWriterTraceListener)Trace.Listeners["optimizer-test"];
            listener.WriteLine("x");
            Trace.Listeners.Remove(listener);
            listener.Close();
            // The write must land directly in the temp folder under the same file name.
            Assert.True(File.Exists(Path.Combine(Path.GetTempPath(), name)));
            File.Delete(Path.Combine(Path.GetTempPath(), name));
            // Deleting the GUID parent removes the %TEMP% folder along with it.
            Directory.Delete(Path.GetDirectoryName(folder), true);
        }
    }
}
