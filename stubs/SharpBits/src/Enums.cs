// Stand-in for SharpBits.Base, the .NET wrapper of the Background Intelligent Transfer Service
// (BITS, qmgr.dll): the enumerations the updater's download manager uses. Values as in the BITS
// API (BG_JOB_STATE, BG_JOB_PRIORITY, BG_JOB_TYPE).
namespace SharpBits.Base
{
    /// <summary>The states of a job (BG_JOB_STATE).</summary>
    public enum JobState
    {
        Queued = 0,
        Connecting = 1,
        Transferring = 2,
        Suspended = 3,
        Error = 4,
        TransientError = 5,
        Transferred = 6,
        Acknowledged = 7,
        Cancelled = 8,

        /// <summary>No job is in this state: callers pass it to ask for jobs in any state.</summary>
        All = 9,
    }

    /// <summary>The priorities of a job (BG_JOB_PRIORITY). The stand-in keeps the value only.</summary>
    public enum JobPriority
    {
        ForeGround = 0,
        High = 1,
        Normal = 2,
        Low = 3,
    }

    /// <summary>The kinds of a job (BG_JOB_TYPE). The stand-in downloads only.</summary>
    public enum JobType
    {
        Download = 0,
    }

    /// <summary>Whose jobs <see cref="BitsManager.EnumJobs"/> lists.</summary>
    public enum JobOwner
    {
        CurrentUser = 0,
    }
}
