/*
 * Provides the navigation area's bindable state: a Status check command and an update control view
 * model, both built from the shared ViewController. It keeps the check command's selection in step
 * with the controller's update status by subscribing to UpdateStatus.PropertyChanged in the
 * constructor. Dispose(true) must run to remove that handler, or the status object keeps this view
 * model reachable. Mouse-over state lives on the ViewController rather than in this class.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using SYRIVO.Helper.WPF;
using SYRIVO.Setup.Updater.Data;
using SYRIVO.Setup.Updater.Model;
using SYRIVO.Setup.Updater.TrayApp.Images;
using CommandType = SYRIVO.Setup.Updater.TrayApp.Images.CommandType;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// Navigation area state: the check command, the update control view model and the shown
    /// version.
    /// </summary>
    public class NavigationControlViewModel : ViewModelBase
    {
        private UpdateControlViewModel _updateControlViewModel;
        private ImagedCommandViewModel _checkCommand;
        private ViewController _viewController;

        public NavigationControlViewModel(ViewController viewController)
        {
            _viewController = viewController;
            _updateControlViewModel = new UpdateControlViewModel(viewController);
            // Created for UpdateStatusType.Status, the same state the handler below treats as not
            // selected.
            _checkCommand = CommandFactory.Create(UpdateStatusType.Status, viewController);
            OnPropertyChanged("CheckCommand");
            _viewController.Controller.UpdateStatus.PropertyChanged += UpdateStatus_PropertyChanged;
        }

        /// <summary>
        /// Stored on the ViewController, so every view reading MouseOverStatus sees the same value.
        /// </summary>
        public CommandType IsMouseOverCommandType
        {
            get { return _viewController.MouseOverStatus; }
            set
            {
                _viewController.MouseOverStatus = value; 
                OnPropertyChanged("IsMouseOverCommandType");
            }
        }

        public UpdateControlViewModel UpdateControlViewModel
        {
            get { return _updateControlViewModel; }
            // This setter raises no change notification, so bindings keep showing the old instance
            // after a replacement.
            set { _updateControlViewModel = value; }
        }

        public ImagedCommandViewModel CheckCommand
        {
            get { return _checkCommand; }
            set
            {
                _checkCommand = value;
                OnPropertyChanged("CheckCommand");
            }
        }

        public Visibility VisibilityOfUpdateControl
        {
            // Always Visible, so this property never hides the update control.
            get { return Visibility.Visible; }
        }

        public string Version
        {
            get
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                return string.Format(@"{0}.{1} ({2})", version.Major, version.Minor, version.Build);
            }
        }

        void UpdateStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // CheckCommand is selected whenever the state is anything other than Status. The
            // notification goes through the dispatcher because status changes can arrive on a
            // worker thread.
            if (e.PropertyName == "UpdateStatus")
            {
                // IsSelected is set on whichever thread raised the event; only the CheckCommand
                // notification below is sent through the dispatcher.
                CheckCommand.IsSelected = _viewController.Controller.UpdateStatus.UpdateStatus != UpdateStatusType.Status;
                Application.Current.Dispatcher.Invoke(new Action(() => OnPropertyChanged("CheckCommand")));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _viewController.Controller.UpdateStatus.PropertyChanged -= UpdateStatus_PropertyChanged;
            }

            // The base class is disposed only after the status handler has been removed.
            base.Dispose(disposing);
        }
    }
}
