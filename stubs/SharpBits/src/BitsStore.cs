// Stand-in for the BITS service's queue (SharpBits.Base stand-in): the jobs of this machine,
// kept across restarts in the text file "jobs.txt" in the folder that the environment variable
// SYRIVO_BITS_STORE names (default: <local application data>/SYRIVO/Bits). One line a job, then
// one line a file of it, fields separated by tabs:
//   job   {JobId}  State  Priority  Description  DisplayName  ErrorDescription
//   file  RemoteName  LocalName  BytesTotal (-1: not known yet)
// The bytes transferred of a file are the length of its temporary file beside the local name.
// The store is read once a process, when the first BitsManager connects; jobs that were queued or
// transferring then are resumed by this process, as the service does after a restart. Only one
// process transfers a job at a time (its temporary file is opened exclusively).
namespace SharpBits.Base
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

    internal static class BitsStore
    {
        /// <summary>The environment variable that names the folder of the store file.</summary>
        internal const string FOLDER_VARIABLE = "SYRIVO_BITS_STORE";

        internal const string FILE_NAME = "jobs.txt";

        private static readonly object SyncRoot = new object();

        private static readonly List<BitsManager> Managers = new List<BitsManager>();

        /// <summary>The jobs in the order they were created; null until the store is read.</summary>
        private static List<BitsJob> jobs;

        private static string filePath;

        /// <summary>Connects a manager, reading the store first if this process has not yet.</summary>
        internal static void Register(BitsManager manager)
        {
            List<BitsJob> toResume = null;
            lock (SyncRoot)
            {
                if (jobs == null)
                {
                    toResume = Load();
                }
                Managers.Add(manager);
            }
            if (toResume != null)
            {
                foreach (var job in toResume)
                {
                    job.Resume();
                }
            }
        }

        internal static void Unregister(BitsManager manager)
        {
            lock (SyncRoot)
            {
                Managers.Remove(manager);
            }
        }

        internal static List<BitsJob> Jobs()
        {
            lock (SyncRoot)
            {
                return jobs.ToList();
            }
        }

        internal static void Add(BitsJob job)
        {
            lock (SyncRoot)
            {
                jobs.Add(job);
            }
            Save();
        }

        internal static void Remove(BitsJob job)
        {
            lock (SyncRoot)
            {
                jobs.Remove(job);
            }
            Save();
        }

        /// <summary>Writes all jobs to the store file (through a temporary file).</summary>
        internal static void Save()
        {
            lock (SyncRoot)
            {
                var text = new StringBuilder();
                foreach (var job in jobs)
                {
                    job.Write(text);
                }
                var temp = filePath + ".new";
                File.WriteAllText(temp, text.ToString(), Encoding.UTF8);
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                File.Move(temp, filePath);
            }
        }

        internal static void RaiseJobModified(BitsJob job)
        {
            foreach (var manager in Connected())
            {
                manager.RaiseJobModified(job);
            }
        }

        internal static void RaiseJobTransferred(BitsJob job)
        {
            foreach (var manager in Connected())
            {
                manager.RaiseJobTransferred(job);
            }
        }

        internal static void RaiseJobError(BitsJob job, BitsError error)
        {
            foreach (var manager in Connected())
            {
                manager.RaiseJobError(job, error);
            }
        }

        /// <summary>Joins fields to one line of the store file (tabs and line breaks in a field become blanks).</summary>
        internal static void WriteLine(StringBuilder text, params object[] fields)
        {
            text.AppendLine(string.Join("\t", fields.Select(f => Convert.ToString(f, CultureInfo.InvariantCulture)
                .Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' '))));
        }

        private static BitsManager[] Connected()
        {
            lock (SyncRoot)
            {
                return Managers.ToArray();
            }
        }

        /// <summary>Reads the store file; returns the jobs that were queued or transferring.</summary>
        private static List<BitsJob> Load()
        {
            var folder = Environment.GetEnvironmentVariable(FOLDER_VARIABLE);
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SYRIVO", "Bits");
            }
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, FILE_NAME);
            var loaded = new List<BitsJob>();
            if (File.Exists(path))
            {
                BitsJob job = null;
                foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
                {
                    var fields = line.Split('\t');
                    if (fields[0] == "job" && fields.Length >= 7)
                    {
                        job = BitsJob.Read(fields);
                        loaded.Add(job);
                    }
                    else if (fields[0] == "file" && fields.Length >= 4 && job != null)
                    {
                        job.ReadFile(fields);
                    }
                }
            }
            filePath = path;
            jobs = loaded;
            return loaded.Where(j => j.State == JobState.Queued).ToList();
        }
    }
}
