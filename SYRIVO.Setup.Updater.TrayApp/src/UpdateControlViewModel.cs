/*
 * Groups the update area's three child view models. The available-updates and ready-to-install
 * views get the ViewController; the download view gets only its Controller. All three are created
 * once in the constructor and exposed through read-only properties, so bindings always see the
 * same instances.
 */
using SYRIVO.Helper.WPF;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// Update area of the navigation: the trees of available and of downloaded updates and the
    /// running download.
    /// </summary>
    public class UpdateControlViewModel : ViewModelBase
    {
        private UpdatesAvailableViewModel _updatesAvailableViewModel;
        private ReadyToInstallViewModel _readyToInstallViewModel;
        private DownloadInProgressViewModel _downloadInProgressViewModel;

        public UpdateControlViewModel(ViewController viewController)
        {
            _updatesAvailableViewModel = new UpdatesAvailableViewModel(viewController);
            _readyToInstallViewModel = new ReadyToInstallViewModel(viewController);
            _downloadInProgressViewModel = new DownloadInProgressViewModel(viewController.Controller);
        }

        public UpdatesAvailableViewModel UpdatesAvailableViewModel
        {
            get { return _updatesAvailableViewModel; }
        }

        public ReadyToInstallViewModel ReadyToInstallViewModel
        {
            get { return _readyToInstallViewModel; }
        }

        public DownloadInProgressViewModel DownloadInProgressViewModel
        {
            get { return _downloadInProgressViewModel; }
        }
    }
}
