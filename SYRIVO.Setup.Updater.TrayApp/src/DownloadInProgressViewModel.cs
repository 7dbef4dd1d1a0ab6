/*
 * Presents a running download to the view: it rebroadcasts the controller's progress and status
 * changes under the names its bindings use, and exposes a cancel command that forwards to
 * Controller.CancelDownload.
 */
using System.ComponentModel;
using SYRIVO.Helper.WPF;
using SYRIVO.Setup.Updater.Data;

namespace SYRIVO.Setup.Updater.TrayApp
{
    public class DownloadInProgressViewModel : ViewModelBase
    {
        private Controller _controller;
        private RelayCommand _cancelCommand;

        public DownloadInProgressViewModel(Controller controller)
        {
            _controller = controller;
            _controller.PropertyChanged += _controller_PropertyChanged;
            _cancelCommand = new RelayCommand(obj => cancelDownload());
        }

        /// <summary>
        /// The controller reports "ProgressInPercent", which is re-raised as "DownloadProgress";
        /// "UpdateStatus" passes through under the same name.
        /// </summary>
        private void _controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ProgressInPercent")
                OnPropertyChanged("DownloadProgress");

            if (e.PropertyName == "UpdateStatus")
                OnPropertyChanged("UpdateStatus");
        }

        public RelayCommand CancelCommand
        {
            get { return _cancelCommand; }
            set { _cancelCommand = value; }
        }

        private void cancelDownload()
        {
            _controller.CancelDownload();
        }

        public Status UpdateStatus
        {
            get { return _controller.UpdateStatus; }
        }

        public string CancelCommandText
        {
            get { return Strings.INSTALLATIONINPROGRESS_CANCEL; }
        }
    }
}
