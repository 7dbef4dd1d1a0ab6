// Stand-in for SharpBits.Base, the .NET wrapper of the Background Intelligent Transfer Service
// (BITS, IBackgroundCopyManager): creates and lists the jobs of the BITS store (BitsStore) and
// passes on their notifications. Connecting fails (the constructor throws) when the store's folder
// cannot be made or its file cannot be read: then BITS counts as not reachable.
namespace SharpBits.Base
{
    using System;
    using System.Collections.Generic;

    /// <summary>The jobs of the queue by their id (a snapshot).</summary>
    public class BitsJobs : Dictionary<Guid, BitsJob>
    {
    }

    /// <summary>Notification of a job (modified or transferred).</summary>
    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(BitsJob job)
        {
            this.Job = job;
        }

        public BitsJob Job { get; private set; }
    }

    /// <summary>Notification of a job that went into the error state.</summary>
    public class ErrorNotificationEventArgs : NotificationEventArgs
    {
        public ErrorNotificationEventArgs(BitsJob job, BitsError error)
            : base(job)
        {
            this.Error = error;
        }

        public BitsError Error { get; private set; }
    }

    /// <summary>Connection to the BITS queue.</summary>
    public sealed class BitsManager : IDisposable
    {
        private bool disposed;

        /// <summary>Connects to the queue: loads the store and resumes the jobs that were active.</summary>
        /// <exception cref="System.IO.IOException">The store cannot be reached.</exception>
        /// <exception cref="UnauthorizedAccessException">The store cannot be reached.</exception>
        public BitsManager()
        {
            BitsStore.Register(this);
        }

        /// <summary>Raised when a job's state or progress changed (from the transferring thread).</summary>
        public event EventHandler<NotificationEventArgs> OnJobModified;

        /// <summary>Raised when all files of a job are transferred; <see cref="BitsJob.Complete"/> takes them over.</summary>
        public event EventHandler<NotificationEventArgs> OnJobTransferred;

        /// <summary>Raised when a job went into the error state.</summary>
        public event EventHandler<ErrorNotificationEventArgs> OnJobError;

        /// <summary>Creates a new, suspended job (files are added, then <see cref="BitsJob.Resume"/>).</summary>
        public BitsJob CreateJob(string displayName, JobType jobType)
        {
            var job = new BitsJob(Guid.NewGuid(), displayName);
            BitsStore.Add(job);
            return job;
        }

        /// <summary>Lists the jobs of the queue (cancelled and completed jobs are gone from it).</summary>
        public BitsJobs EnumJobs(JobOwner jobOwner)
        {
            var jobs = new BitsJobs();
            foreach (var job in BitsStore.Jobs())
            {
                jobs.Add(job.JobId, job);
            }
            return jobs;
        }

        public void Dispose()
        {
            if (!this.disposed)
            {
                this.disposed = true;
                BitsStore.Unregister(this);
            }
        }

        internal void RaiseJobModified(BitsJob job)
        {
            var handler = this.OnJobModified;
            if (handler != null)
            {
                handler(this, new NotificationEventArgs(job));
            }
        }

        internal void RaiseJobTransferred(BitsJob job)
        {
            var handler = this.OnJobTransferred;
            if (handler != null)
            {
                handler(this, new NotificationEventArgs(job));
            }
        }

        internal void RaiseJobError(BitsJob job, BitsError error)
        {
            var handler = this.OnJobError;
            if (handler != null)
            {
                handler(this, new ErrorNotificationEventArgs(job, error));
            }
        }
    }
}
