/*
 * Translates a SharpBits JobState into the updater's DownloadFileStatusType, so a BITS job's
 * progress can be shown as a download status.
 */
namespace SYRIVO.Setup.Updater.TrayApp
{
    using SYRIVO.Setup.Updater.Data;
    using SharpBits.Base;

    public static class DownloadFileStatusMapper
    {
        public static DownloadFileStatusType MapToDownloadFileStatusType(JobState state)
        {
            switch (state)
            {
                // Connecting and Transferring both report Loading, so the two cannot be told apart
                // after mapping.
                case JobState.Connecting:
                    return DownloadFileStatusType.Loading;
                case JobState.Queued:
                    return DownloadFileStatusType.WaitingForConnection;
                case JobState.Suspended:
                    return DownloadFileStatusType.Paused;
                case JobState.Transferring:
                    return DownloadFileStatusType.Loading;
                case JobState.Transferred:
                    return DownloadFileStatusType.Completed;
                case JobState.Error:
                    return DownloadFileStatusType.Error;
                // Every state not listed above also reports Loading.
                default:
                    return DownloadFileStatusType.Loading;
            }
        }
    }
}
