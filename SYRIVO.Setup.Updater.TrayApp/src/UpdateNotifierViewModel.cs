/*
 * Backs the tray notifier popup by exposing the controller's status, a message chosen from that
 * status, a progress text and two command view models built for that status. The constructor
 * subscribes to the status object's PropertyChanged and to the controller's DownloadProgress.
 * Those events are turned into PropertyChanged notifications for this object's own properties, so
 * bindings read them again. Every getter works out its value at read time from the shared
 * controller. Dispose detaches both handlers again.
 */
using System;
using System.ComponentModel;
using SYRIVO.Helper.WPF;
using SYRIVO.Setup.Updater.Data;
using SYRIVO.Setup.Updater.Interfaces;
using SYRIVO.Setup.Updater.TrayApp.Images;

namespace SYRIVO.Setup.Updater.TrayApp
{
    public class UpdateNotifierViewModel : ViewModelBase
    {
        private ViewController _viewController;

        public UpdateNotifierViewModel(ViewController viewController)
        {
            _viewController = viewController;
            // The command parameter is ignored; executing the command opens the main window and
            // then hides the notifier, in that order.
            _openCommand = new RelayCommand(param =>
                {
                    this.openMainWindow();
                });
            // The controller keeps a reference to this view model through these two handlers until
            // Dispose detaches them.
            _viewController.Controller.UpdateStatus.PropertyChanged+=new PropertyChangedEventHandler(UpdateStatus_PropertyChanged);
            _viewController.Controller.DownloadProgress+=new EventHandler(Controller_DownloadProgress);
            // Field initializers run before the constructor body, so the builder already exists
            // here; ProgressMessage calls Build on each read, using the status handed over here.
            _progressMessageBuilder.UpdateStatus = _viewController.Controller.UpdateStatus;
            
        }

        /// <summary>
        /// Only ProgressMessage is announced on download progress; its text is rebuilt on the next
        /// read.
        /// </summary>
        void Controller_DownloadProgress(object sender, EventArgs e)
        {
            OnPropertyChanged("ProgressMessage");
        }

        public Status UpdateStatus
        {
            get
            {
                return _viewController.Controller.UpdateStatus;
            }
        }

        private ProgressMessageBuilder _progressMessageBuilder = new ProgressMessageBuilder();
        public string ProgressMessage
        {
            get
            {
                return _progressMessageBuilder.Build();
            }
        }

        private RelayCommand _openCommand;
        public RelayCommand OpenCommand
        {
            get { return _openCommand; }
            set { _openCommand = value; }
        }


        public string NotifyMessage
        {
            get
            {
                // The statuses are checked in this order. ConnectionDialupPause shares the
                // UpdatesAvailable text, and any other status, such as Start, falls through to
                // UPDATENOTIFIER_DEFAULT.
                if (_viewController.Controller.UpdateStatus.UpdateStatus == UpdateStatusType.RebootRequired)
                {
                    return Strings.UPDATENOTIFIER_REBOOT_REQUIRED;
                }
                if (_viewController.Controller.UpdateStatus.UpdateStatus == UpdateStatusType.UpdatesError)
                {
                    return Strings.UPDATENOTIFIER_ERROR_OCCURED;
                }
                if (_viewController.Controller.UpdateStatus.UpdateStatus == UpdateStatusType.NoUpdates)
                {
                    return Strings.NOUPDATES_TEXT;
                }
                
                if (_viewController.Controller.UpdateStatus.UpdateStatus == UpdateStatusType.UpdatesAvailable ||
                    _viewController.Controller.UpdateStatus.UpdateStatus == UpdateStatusType.ConnectionDialupPause)
                {
                    return Strings.UPDATENOTIFIER_UPDATES_AVAILABLE;
                }
                if (_viewController.Controller.UpdateStatus.UpdateStatus == UpdateStatusType.InstallationSucceeded)
                {
                    return Strings.UPDATENOTIFIER_SUCCESS;
                }

                return Strings.UPDATENOTIFIER_DEFAULT;

            }
        }

        private ImagedCommandViewModel _nextCommand = null;
        public CommandViewModel NextCommand
        {
            get
            {
                // Each read disposes the command built by the previous read and creates a new one
                // for the current status. An instance that a binding got earlier is therefore
                // disposed as soon as the property is read again.
                if (_nextCommand != null)
                {
                    _nextCommand.Dispose();
                    _nextCommand = null;
                }
                _nextCommand = CommandFactory.Create(UpdateStatus.UpdateStatus, _viewController);
                return _nextCommand;
            }
           
        }

        private ImagedCommandViewModel _rightCommand = null;
        public CommandViewModel RightCommand
        {
            get
            {
                // The same rebuild-on-read rule as NextCommand, but using the factory's right-hand
                // command.
                if (_rightCommand != null)
                {
                    _rightCommand.Dispose();
                    _rightCommand = null;
                }
                _rightCommand = SYRIVO.Setup.Updater.TrayApp.Images.CommandFactory.CreateRightCommand(UpdateStatus.UpdateStatus, _viewController);
                return _rightCommand;
            }
        }

        /// <summary>
        /// A change to any property of the status object, whatever its name, announces all five
        /// dependent properties, so the message, the progress text and both commands are rebuilt.
        /// </summary>
        private void UpdateStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("NotifyMessage");
            OnPropertyChanged("NextCommand");
            OnPropertyChanged("UpdateStatus");
            OnPropertyChanged("ProgressMessage");
            OnPropertyChanged("RightCommand");
        }


        private void openMainWindow()
        {
            _viewController.OpenMainWindow();
            _viewController.HideNotifier();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Delegate removal matches by target and method, so these new delegate instances
                // detach the handlers added in the constructor; a call with disposing false leaves
                // them attached.
                _viewController.Controller.UpdateStatus.PropertyChanged -= new PropertyChangedEventHandler(UpdateStatus_PropertyChanged);
                _viewController.Controller.DownloadProgress -= new EventHandler(Controller_DownloadProgress);
            }

            base.Dispose(disposing);
        }
    }
}
