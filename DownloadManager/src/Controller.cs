/*
 * Points the shared patch download manager at a temporary folder, starts it and asks it to restore
 * its download collection, while exposing the rows the window binds to.
 */
using System.IO;
using SYRIVO.Setup.Updater.Data;
using SYRIVO.Setup.Updater.Model;
using SYRIVO.Setup.Updater.TrayApp;
using DownloadManager.ViewModel;
using SYRIVO.Helper.WPF;
using SYRIVO.Helper.WPF.DialogService;

namespace DownloadManager
{
    public class Controller
    {
        PatchDownloadManager _downloadManager = PatchDownloadManager.Instance;
        public DownloadFileCollection DownloadFiles { get; set; } = new DownloadFileCollection();

        public void Go()
        {
            _downloadManager.DownloadFolder = Path.Combine(Path.GetTempPath(), "downloadtest");
            _downloadManager.Start();
            // DownloadFiles is created with the controller, so it is already subscribed to the
            // manager's events here.
            _downloadManager.RestoreDownloadCollection();
        }
    }
}
