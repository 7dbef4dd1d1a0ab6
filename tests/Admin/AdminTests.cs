/*
 * Runs the admin tool's entry point in-process with a command word. Each test then checks the
 * effect on the BITS service entry in the registry or on the trace output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace SYRIVO.Tests.Admin
{
    /// <summary>
    /// Runs the admin tool as a user does: its entry point with the command word.
    /// </summary>
    public class AdminTests
    {
        private const string BitsKey = @"SYSTEM\CurrentControlSet\Services\BITS";

        private static void Run(params string[] args)
        {
            // The args array is wrapped in an object[] so that Invoke passes it as the single
            // string[] parameter of the entry point instead of spreading it.
            Assembly.Load("SYRIVO.Setup.Updater.Admin").EntryPoint.Invoke(null, new object[] { args });
        }

        private static object BitsStartType()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(BitsKey))
            {
                // Null when the key does not exist.
                return key?.GetValue("Start");
            }
        }

        [Fact]
        public void RepairBits_SetsStartTypeManual()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(BitsKey))
            {
                key.SetValue("Start", 4, RegistryValueKind.DWord);
            }

            Run("REPAIR_BITS");

            // The DWord comes back as a boxed int, so it compares equal to 3.
            Assert.Equal(3, BitsStartType());
        }

        [Fact]
        public void StartServices_WithoutServiceManager_EndInTracedError()
        {
            // Mono has no service manager: each start is traced as an error and not thrown.
            var traced = new StringWriter();
            var listener = new TextWriterTraceListener(traced);
            Trace.Listeners.Add(listener);
            try
            {
                Run("START_BITS");
                Run("START_INSTALLATIONSDIENST");
                listener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            // Counts occurrences of the marker: text containing it twice splits into three parts,
            // giving 2, one per command.
            Assert.Equal(2, traced.ToString().Split(new[] { "Error detecting Serive State" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void NoOrUnknownCommand_DoesNothing()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(BitsKey))
            {
                key.SetValue("Start", 4, RegistryValueKind.DWord);
            }

            Run();
            Run("UNKNOWN");

            // The value written before is unchanged, so neither an empty argument list nor an
            // unknown word touched the registry.
            Assert.Equal(4, BitsStartType());
        }
    }
}
