/*
 * Holds the settable state of one download: its source URL, id, mapped status, byte counts,
 * display and status text, and local target path. Text for logs or display comes from ToString.
 */
namespace SYRIVO.Setup.Updater.TrayApp
{
    using System;
    using SYRIVO.Helper.Common;
    using SYRIVO.Setup.Updater.Data;
    using SYRIVO.Setup.Updater.Interfaces;
    using SharpBits.Base;

    public class DownloadFile : IDownloadFile
    {
        #region Public Properties
        public Uri Url { get; set; }

        public Guid Id { get; set; }

        public DownloadFileStatusType Status { get; set; }

        public long BytesTotal { get; set; }

        public long BytesTransferred { get; set; }

        public string DisplayName { get; set; }
        public string StatusText { get; set; }
        public string LocalFilePath { get; set; }
        #endregion

        #region Public Methods
        public override string ToString()
        {
            // Picks the most detailed text the set fields allow: both URL and local path go into
            // the first format, the URL alone into the second.
            if (Url != null && LocalFilePath != null)
                return "SYRIVO.Setup.Updater.TrayApp.TaskStatusInfo.ToString.Download.LocalFile".FormatString(Url.ToString(), LocalFilePath);
            if (Url != null)
                return "SYRIVO.Setup.Updater.TrayApp.TaskStatusInfo.ToString.Download".FormatString(Url.ToString());

            // With no URL, the empty-case text is returned as is, without formatting, even if a
            // local path is set.
            return "SYRIVO.Setup.Updater.TrayApp.TaskStatusInfo.ToString.Empty";
        }
        #endregion
    }
}
