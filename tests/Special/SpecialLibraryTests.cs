/*
 * Checks two helpers from the aliased Special assembly. The first is FileOptimizer, which replaces
 * placeholders in paths and rewrites registered TextWriterTraceListeners. The second is
 * ReflectionExtensions, which creates objects and reads, writes and invokes private and public
 * members by name on the nested Muster class.
 */
extern alias Special;

using System;
using System.Diagnostics;
using System.IO;
using Special::SYRIVO.Helper.Diagnostics;
using Special::SYRIVO.Helper.Reflection;
using Xunit;

namespace SYRIVO.Tests.Special
{
    /// <summary>FileOptimizer and ReflectionExtensions as SYRIVO.Helper.Special declares them.</summary>
    public class SpecialLibraryTests
    {
        [Fact]
        public void FileOptimizer_ReplacesPlaceholdersInNamesAndListeners()
        {
            // Lower-case %temp% is replaced as well, and a path without a placeholder comes back
            // unchanged.
            Assert.Equal(Path.Combine(Path.GetTempPath(), "log.txt"), FileOptimizer.ReplaceTemp(@"%temp%\log.txt"));
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "a.log"),
                FileOptimizer.ReplaceCommonAppData(@"%COMMONAPPDATA%\a.log"));
            Assert.Equal(@"C:\log.txt", FileOptimizer.ReplaceTemp(@"C:\log.txt"));

            // A listener opened on a name that still holds a literal %TEMP% folder is reopened in the temp folder.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "%TEMP%")).FullName;
            var name = Guid.NewGuid() + ".log";
            Trace.Listeners.Add(new TextWriterTraceListener(Path.Combine(folder, name), "special-optimizer-test"));
            // Afterwards the listener registered under the same name writes to the temp folder
            // itself, which the File.Exists check below confirms.
            FileOptimizer.OptimizeTextWriterTraceListener();
            var listener = (TextWriterTraceListener)Trace.Listeners["special-optimizer-test"];
            listener.WriteLine("x");
            // Removed and closed before the check, so the file is flushed and the listener does
            // not stay registered for other tests.
            Trace.Listeners.Remove(listener);
            listener.Close();
            Assert.True(File.Exists(Path.Combine(Path.GetTempPath(), name)));
            File.Delete(Path.Combine(Path.GetTempPath(), name));
            // Deletes the random parent folder, taking the %TEMP% folder with it.
            Directory.Delete(Path.GetDirectoryName(folder), true);
        }

        public class Muster
        {
            /// <summary>
            /// A private field that starts at 1. The test sets it to 5, so Addiere(2) returns 7.
            /// </summary>
            private int _zaehler = 1;
            public Muster(string name) { Name = name; }
            public string Name { get; set; }
            public int Addiere(int wert) => _zaehler + wert;
            /// <summary>
            /// A generic static method, reached through InvokeGenericStatic with int as its type
            /// argument.
            /// </summary>
            public static T Gib<T>(T wert) => wert;
        }

        [Fact]
        public void ReflectionExtensions_CreateReadWriteAndInvoke()
        {
            var muster = typeof(Muster).CreateInstance<Muster>(new object[] { "a" });
            muster.SetFieldValue("_zaehler", 5);
            muster.SetPropertyValue("Name", "b");
            Assert.Equal("b", muster.GetPropertyValue<string>("Name"));
            Assert.Equal(5, muster.GetFieldValue<int>("_zaehler"));
            Assert.Equal(7, muster.Invoke<int>("Addiere", new object[] { 2 }));
            Assert.Equal(4, typeof(Muster).InvokeGenericStatic<int>("Gib", typeof(int), new object[] { 4 }));
            Assert.Equal("Name", muster.GetPropertyName(m => m.Name));
            // An unknown method name makes TryInvoke return false instead of throwing.
            Assert.False(muster.TryInvoke("Fehlt"));
            Assert.True(typeof(Muster).TryCreateInstance(out object erzeugt, new object[] { "c" }));
        }
    }
}
