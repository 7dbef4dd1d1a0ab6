/*
 * Wraps one updater download model as a bindable row: properties read and write the model, and
 * commands forward stop, suspend and continue to the shared patch download manager. The owning
 * collection calls RaisePropertiesChanged when the manager reports progress, so bindings re-read
 * the model's current values.
 */
using System;
using SYRIVO.Helper.WPF;
using SYRIVO.Setup.Updater.TrayApp;
using System.Windows.Input;
using SYRIVO.Setup.Updater.Data;

namespace DownloadManager.ViewModel
{
    public class DownloadFile : ViewModelBase
    {
        SYRIVO.Setup.Updater.TrayApp.DownloadFile _modelDownloadFile;
        public ICommand StopDownloadCommand { get; private set; }
        public ICommand SuspendDownloadCommand { get; private set; }
        public ICommand ContinueDownloadCommand { get; private set; }

        public DownloadFile(SYRIVO.Setup.Updater.TrayApp.DownloadFile downloadFile)
        {
            _modelDownloadFile = downloadFile;
            StopDownloadCommand = new RelayCommand(stopDownload);
            SuspendDownloadCommand = new RelayCommand(suspendDownload);
            ContinueDownloadCommand = new RelayCommand(continueDownload);
        }

        public double Progress
        {
            // Ratio from 0 to 1, e.g. 250 of 1000 bytes gives 0.25; a zero total yields 0 instead
            // of dividing by zero.
            get { return _modelDownloadFile.BytesTotal == 0 ? 0 : (double)_modelDownloadFile.BytesTransferred / (double)_modelDownloadFile.BytesTotal; }
        }

        public string Url
        {
            get { return _modelDownloadFile.Url == null ? String.Empty : _modelDownloadFile.Url.ToString(); }
            set
            {
                // new Uri throws on null or on text it cannot parse as a URI, so invalid input
                // leaves the model unchanged and raises no notification.
                _modelDownloadFile.Url = new Uri(value);
                OnPropertyChanged("Url");
            }
        }

        public string DisplayName
        {
            get { return _modelDownloadFile.DisplayName == null ? String.Empty : _modelDownloadFile.DisplayName.ToString(); }
            set
            {
                _modelDownloadFile.DisplayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        public string StatusText
        {
            get { return _modelDownloadFile.StatusText == null ? String.Empty : _modelDownloadFile.StatusText.ToString(); }
            set
            {
                _modelDownloadFile.StatusText = value;
                OnPropertyChanged("StatusText");
            }
        }

        public string Status
        {
            get { return _modelDownloadFile.Status.ToString(); }
            set
            {
                // Enum.Parse accepts a member name or numeric string and throws on text matching
                // neither.
                _modelDownloadFile.Status = (DownloadFileStatusType)Enum.Parse(typeof(DownloadFileStatusType), value);
                OnPropertyChanged("Status");
            }
        }

        /// <summary>
        /// Omits DisplayName, so display name changes made to the model elsewhere are not pushed to
        /// bindings.
        /// </summary>
        public void RaisePropertiesChanged()
        {
            OnPropertyChanged("Url");
            OnPropertyChanged("Progress");
            OnPropertyChanged("Status");
            OnPropertyChanged("StatusText");
        }

        /// <summary>
        /// Lets the collection find the row whose model the manager reported removed.
        /// </summary>
        public bool IsItModel(SYRIVO.Setup.Updater.TrayApp.DownloadFile downloadFile)
        {
            return _modelDownloadFile.Equals(downloadFile);
        }

        /// <summary>
        /// The command parameter is ignored; each command acts on this row's model.
        /// </summary>
        void stopDownload(object parameter)
        {
            PatchDownloadManager.Instance.CancelDownload(_modelDownloadFile);
        }

        void suspendDownload(object parameter)
        {
            PatchDownloadManager.Instance.SuspendDownload(_modelDownloadFile);
        }

        void continueDownload(object parameter)
        {
            PatchDownloadManager.Instance.ResumeDownload(_modelDownloadFile);
        }

    }
}
