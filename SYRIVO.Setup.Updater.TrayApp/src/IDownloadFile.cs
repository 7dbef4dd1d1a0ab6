/*
 * Describes one downloadable file by identity, source URL, local path, byte progress and status;
 * every member is settable except LocalFilePath, which is read-only.
 */
using System;
using SYRIVO.Setup.Updater.Data;
using System.Windows;

namespace SYRIVO.Setup.Updater.TrayApp
{
    public interface IDownloadFile
    {
        Guid Id { get; set; }
        string DisplayName { get; set; }
        Uri Url { get; set; }
        string LocalFilePath { get; }
        long BytesTransferred { get; set; }
        long BytesTotal { get; set; }
        DownloadFileStatusType Status { get; set; }
        string StatusText { get; set; }
    }
}
