/*
 * Backs the main tray window: it builds child view models for navigation and the update notifier,
 * a menu of check, download and install commands, and a tooltip text derived from the controller's
 * current UpdateStatus. Each command queues the matching controller call on the thread pool, so
 * long-running update work does not block the UI thread. A subscription to UpdateStatus property
 * changes re-raises "ToolTip" whenever the status or download percentage changes, because the
 * tooltip is computed on each read. Dispose removes that subscription and disposes both child view
 * models before the base class cleans up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using SYRIVO.Helper.WPF;
using SYRIVO.Setup.Updater.Data;
using SYRIVO.Setup.Updater.Model;

namespace SYRIVO.Setup.Updater.TrayApp
{
    public sealed class MainWindowViewModel : ViewModelBase, IDisposable
    {
        private string _headerCastleText;
        private ReadOnlyCollection<CommandViewModel> _commands;
        private NavigationControlViewModel _navigationControlViewModel;
        private UpdateNotifierViewModel _updateNotifierViewModel;
        private ViewController _viewController;
        private RelayCommand _updateCheckCommand;

        public MainWindowViewModel(ViewController viewController)
        {
            if (viewController == null)
                throw new ArgumentNullException("viewController");

            _viewController = viewController;
            _navigationControlViewModel = new NavigationControlViewModel(viewController);
            _updateNotifierViewModel = new UpdateNotifierViewModel(_viewController);
            // This subscription keeps the view model reachable from the status object until
            // Dispose removes it.
            _viewController.Controller.UpdateStatus.PropertyChanged += UpdateStatus_PropertyChanged;

            HeaderCastleText = Strings.MAINWINDOW_HEADER_CASTLE_TEXT;
            _updateCheckCommand = new RelayCommand(param => checkUpdates());
        }

        public NavigationControlViewModel NavigationControlViewModel
        {
            get { return _navigationControlViewModel; }
        }

        public UpdateNotifierViewModel UpdateNotifierViewModel
        {
            get { return _updateNotifierViewModel; }
            set { _updateNotifierViewModel = value; }
        }

        /// <summary>
        /// Starts from the window title and replaces it for a recognised status; the statuses
        /// tested are distinct values, so at most one replacement applies.
        /// </summary>
        public string ToolTip
        {
            get
            {
                string message = Strings.MAINWINDOW_TITLE;
                if (_viewController.Controller.UpdateStatus.UpdateStatus == UpdateStatusType.Download)
                    message = string.Format(@"Download von Aktualisierungen ({0:0%})", _viewController.Controller.
                        UpdateStatus.PercentDownloaded);

                if (_viewController.Controller.UpdateStatus.UpdateStatus == UpdateStatusType.Install)
                    message = "Aktualisierungen werden installiert";

                if (_viewController.Controller.UpdateStatus.UpdateStatus == UpdateStatusType.Check)
                    message = "Aktualisierungen werden gesucht";

                if (_viewController.Controller.UpdateStatus.UpdateStatus == UpdateStatusType.ReadyToInstall)
                    message = "Aktualisierungen sind bereit zur Installation";

                if (_viewController.Controller.UpdateStatus.UpdateStatus == UpdateStatusType.Error)
                    message = string.Format(Strings.ERROR_TEXT);

                // Caps the text at 63 characters: an 80-character error text becomes its first 63,
                // a shorter one is returned whole.
                return message.Substring(0, Math.Min(message.Length, 63));
            }
        }

        public string HeaderCastleText
        {
            get { return _headerCastleText; }
            set
            {
                _headerCastleText = value;
                OnPropertyChanged("HeaderCastleText");
            }
        }

        public ReadOnlyCollection<CommandViewModel> Commands
        {
            get
            {
                // Built lazily on first read and cached, so every later read returns the same
                // read-only list and command instances.
                if (_commands == null)
                {
                    List<CommandViewModel> cmds = CreateCommands();
                    _commands = new ReadOnlyCollection<CommandViewModel>(cmds);
                }
                return _commands;
            }
        }

        public RelayCommand UpdateCheckCommand
        {
            get { return _updateCheckCommand; }
        }

        /// <summary>
        /// Menu order is check, download, install; each entry wraps a new RelayCommand whose action
        /// queues work on the thread pool.
        /// </summary>
        private List<CommandViewModel> CreateCommands()
        {
            return new List<CommandViewModel>
            {
                new CommandViewModel(Strings.MAINWINDOW_MENU_CHECK,
                    new RelayCommand(param => checkUpdates())),
                new CommandViewModel(Strings.MAINWINDOW_MENU_DOWNLOAD,
                    new RelayCommand(param => download())),
                new CommandViewModel(Strings.MAINWINDOW_MENU_INSTALL,
                    new RelayCommand(param => install())),
            };
        }

        private void checkUpdates()
        {
            // Runs on a pool thread; the controller raises its status changes from that thread.
            ThreadPool.QueueUserWorkItem(obj => _viewController.Controller.SearchForPatches(false));
        }

        private void install()
        {
            ThreadPool.QueueUserWorkItem(obj => _viewController.Controller.Install());
        }

        private void download()
        {
            ThreadPool.QueueUserWorkItem(obj => _viewController.Controller.DownloadUpdates(true));
        }

        /// <summary>
        /// Only these two names affect ToolTip; other status properties are ignored.
        /// </summary>
        void UpdateStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UpdateStatus" || e.PropertyName == "PercentDownloaded")
                OnPropertyChanged("ToolTip");
        }

        /// <summary>
        /// Children are nulled after disposal so a second Dispose call skips them; the empty catch
        /// swallows any failure so base.Dispose always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    _viewController.Controller.UpdateStatus.PropertyChanged -= UpdateStatus_PropertyChanged;
                    if (_updateNotifierViewModel != null)
                    {
                        _updateNotifierViewModel.Dispose();
                        _updateNotifierViewModel = null;
                    }
                    if (_navigationControlViewModel != null)
                    {
                        _navigationControlViewModel.Dispose();
                        _navigationControlViewModel = null;
                    }
                }
                catch
                {
                }
            }

            base.Dispose(disposing);
        }
    }
}
