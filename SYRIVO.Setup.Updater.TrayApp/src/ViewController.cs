/*
 * A process-wide singleton that links the updater Controller to the WPF windows, the tray notifier
 * and the external communicator. The constructor only creates the Controller. Start must run next
 * on the UI thread: it records that thread, subscribes to the controller events, creates and
 * initializes the main window and wires up the view models. DownloadUpdates and
 * SearchForPatchesIfNecessary run controller work on thread-pool threads. For that reason the
 * event handlers and the window methods pass UI work to the recorded thread through
 * Dispatcher.Invoke. Dispose detaches every subscription and disposes the owned objects.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using SYRIVO.Setup.Updater.TrayApp.AskForInternetConnectionWindow;
using SYRIVO.Setup.Updater.Data;
using SYRIVO.Setup.Updater.Helper;
using System.Threading;
using System.Windows.Controls;
using SYRIVO.Helper.Diagnostics;

namespace SYRIVO.Setup.Updater.TrayApp
{
    [Serializable()]
    public class ViewController : SYRIVO.Setup.Updater.Data.ModelBase, IDisposable
    {
        /// <summary>
        /// ExecutionAndPublication runs the factory at most once, even when several threads read
        /// Instance at the same moment.
        /// </summary>
        [NonSerialized]
        private static readonly Lazy<ViewController> _instance = new Lazy<ViewController>(() => new ViewController(), LazyThreadSafetyMode.ExecutionAndPublication);

        [NonSerialized]
        private MainWindow _mainWindow;
        [NonSerialized]
        private MainWindowViewModel _mainWindowViewModel;
        [NonSerialized]
        ExternalSmCommunicator _externalSmCommunicator = new ExternalSmCommunicator();
        [NonSerialized]
        private Controller _controller; 

        [NonSerialized]
        private Thread _mainThread;

        /// <summary>
        /// Changed only through MouseOverStatus, which raises PropertyChanged on every assignment,
        /// even when the value is unchanged.
        /// </summary>
        private SYRIVO.Setup.Updater.TrayApp.Images.CommandType _mouseOverStatus = SYRIVO.Setup.Updater.TrayApp.Images.CommandType.None;

        private ViewController()
        {
            try
            {
                // If this throws, _controller stays null; Start checks for that and shuts the
                // application down instead of wiring anything.
                _controller = new Controller();   
            }
            catch(Exception e)
            {
                MessageBox.Show(e.Message, "EVRIDEX AutoUpdater - System Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                // At this point _controller and _mainWindowViewModel are null, so Dispose only
                // detaches and disposes the external communicator.
                Dispose();
                Application.Current.Shutdown();
            }
        }

        public void Start()
        {
            // Every later Dispatcher.FromThread(_mainThread) call depends on this being the UI
            // thread, so Start must run before any of those methods.
            _mainThread = System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread;
            if (_controller == null)
            {
                System.Windows.Application.Current.Shutdown();
                return;
            }

            // These are subscribed before _controller.Init, so events raised during Init already
            // reach these handlers.
            _controller.NewPatchesAvailable += new EventHandler<UpdatesAvailableEventArgs>(_controller_NewPatchesAvailable);
            _controller.ReadyToInstall += new EventHandler(_controller_ReadyToInstall);
            _controller.RebootRequired += new EventHandler(_controller_RebootRequired);
            _controller.ErrorOccured += new EventHandler<ErrorOccuredEventArgs>(_controller_ErrorOccured);
            _controller.InstallationSucceeded += new EventHandler(_controller_InstallationSucceeded);
            _controller.ConfigurationLoadingError += new EventHandler(_controller_ConfigurationLoadingError);

            _mainWindow = new MainWindow();

            _controller.Init();
            _mainWindow.Init();

            // The status is set after both Init calls and before the view models are created, so
            // their first reads see Start.
            _controller.UpdateStatus.UpdateStatus = UpdateStatusType.Start;
            _mainWindowViewModel = new MainWindowViewModel(this);
            _mainWindow.DataContext = _mainWindowViewModel;
            // The notifier binds to the view model nested in the main window's view model, not to
            // the main view model itself.
            _mainWindow.TaskbarNotifier.DataContext = _mainWindowViewModel.UpdateNotifierViewModel;
            // Closing the main window ends the whole application.
            _mainWindow.Closed += new EventHandler(_mainWindow_Closed);

            //ExternalSmCommunicator
            _externalSmCommunicator.OpenMainWindowOrdered += new EventHandler(_externalSmCommunicator_OpenMainWindowOrdered);
            _externalSmCommunicator.SearchForPatchesOrdered += new EventHandler(_externalSmCommunicator_SearchForPatchesOrdered);

            LoggingManager.TraceStart<ViewController>("ViewController gestartet");
        }

        void _externalSmCommunicator_OpenMainWindowOrdered(object sender, EventArgs e)
        {
            this.OpenMainWindow();
        }

        void _externalSmCommunicator_SearchForPatchesOrdered(object sender, EventArgs e)
        {
            this.Controller.SearchForPatches(false);
        }

        public SYRIVO.Setup.Updater.TrayApp.Images.CommandType MouseOverStatus
        {
            get { return _mouseOverStatus; }
            set 
            { 
                _mouseOverStatus = value;
                this.OnPropertyChanged("MouseOverStatus");
            }
        }

        /// <summary>
        /// The download runs on a thread-pool thread so the calling UI thread is not blocked;
        /// events raised from it reach the handlers below on that thread.
        /// </summary>
        public void DownloadUpdates()
        {
             System.Threading.ThreadPool.QueueUserWorkItem(
                (obj) =>  _controller.DownloadUpdates(true)
            );
        }

        public void GoToStart()
        {
            _controller.UpdateStatus.UpdateStatus = UpdateStatusType.Start;
        }

       

        public Controller Controller
        {
            get { return _controller; }
            // Replacing the controller here does not move the event subscriptions that Start made
            // on the previous one.
            set { _controller = value; }
        }

        public static ViewController Instance
        {
            get
            {
                return _instance.Value;
            }
        }


        public void SearchForPatchesIfNecessary()
        {
             System.Threading.ThreadPool.QueueUserWorkItem(
                (obj) => _controller.SearchForPatchesIfNecessary()
            );
        }

        
        public void HideNotifier()
        {
            // Invoke is synchronous: a background caller waits until the UI thread has run the
            // action, and a call from the UI thread itself runs the action at once.
            System.Windows.Threading.Dispatcher.FromThread(_mainThread).Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                _mainWindow.TaskbarNotifier.Hide();
            }));
        }

        public void OpenMainWindow()
        {
            System.Windows.Threading.Dispatcher.FromThread(_mainThread).Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                _mainWindow.Show();
                // Setting Topmost to true and then back to false brings the window to the front
                // without leaving it pinned above other windows.
                _mainWindow.Topmost =true;
                _mainWindow.Topmost = false;
           
            }));
        }

        public void HideMainWindow()
        {
            System.Windows.Threading.Dispatcher.FromThread(_mainThread).Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                _mainWindow.Hide();
            }));
        }

        public void OpenErrorDetailWindow()
        {
            // There is no dispatcher hop here; the window is created and shown modally on the
            // calling thread, and ShowDialog blocks until it closes.
            ErrorDetails window = new ErrorDetails();
            window.Owner = _mainWindow;
            window.DataContext = new ErrorDetailsViewModel(this);
            window.ShowDialog();
        }

        public void OpenErrorContactsWindow()
        {
            ErrorContacts window = new ErrorContacts();
            window.Owner = _mainWindow;
            window.DataContext = new ErrorContactsViewModel(this);
            window.ShowDialog();
        }


        private void _controller_ConfigurationLoadingError(object sender, EventArgs e)
        {
            // Unlike the other handlers, this one builds and shows the dialog directly on whatever
            // thread raises the event.
            AskForInternetConnectionWindow.AskForInternetConnectionWindow window = new AskForInternetConnectionWindow.AskForInternetConnectionWindow();
            AskForInternetConnectionWindowViewModel viewModel = new AskForInternetConnectionWindowViewModel(_controller.Configuration);
            window.DataContext = viewModel;
            window.ShowDialog();
        }

        private void _mainWindow_Closed(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        private void _controller_InstallationSucceeded(object sender, EventArgs e)
        {
            System.Windows.Threading.Dispatcher.FromThread(_mainThread).Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
               _mainWindow.TaskbarNotifier.Notify();
            }));
          


        }

        private void _controller_ErrorOccured(object sender, ErrorOccuredEventArgs e)
        {
            // An existing non-blank message is kept; e.Message only fills a null, empty or
            // whitespace message.
            if (string.IsNullOrWhiteSpace(_controller.UpdateStatus.Message))
            {
                _controller.UpdateStatus.Message = e.Message;
            }
          
            System.Windows.Threading.Dispatcher.FromThread(_mainThread).Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
               _mainWindow.TaskbarNotifier.Notify();
            }));
            


        }


        private void _controller_RebootRequired(object sender, EventArgs e)
        {
            System.Windows.Threading.Dispatcher.FromThread(_mainThread).Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
               _mainWindow.TaskbarNotifier.Notify();
            }));
            

        }

        private void _controller_ReadyToInstall(object sender, EventArgs e)
        {

            // With automatic installation turned on, nothing is shown. Otherwise the notifier pops
            // up first and the ready-to-install tree is built afterwards, in two separate
            // UI-thread calls.
            if (!_controller.Configuration.AutomaticInstallation)
            {
                System.Windows.Threading.Dispatcher.FromThread(_mainThread).Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                   _mainWindow.TaskbarNotifier.Notify();
                }));
               
                System.Windows.Threading.Dispatcher.FromThread(_mainThread).Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    _mainWindowViewModel.NavigationControlViewModel.UpdateControlViewModel.ReadyToInstallViewModel.CreateTreeViewModel();
                }));

            }

        }

        private void _controller_NewPatchesAvailable(object sender, UpdatesAvailableEventArgs e)
        {

            // The notifier pops up only when downloads are manual and none is running, but the
            // available-updates tree is rebuilt in every case.
            if (!_controller.Configuration.AutomaticDownload && !_controller.IsDownloading)
            {
                System.Windows.Threading.Dispatcher.FromThread(_mainThread).Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                   _mainWindow.TaskbarNotifier.Notify();
                }));
                
            }
            System.Windows.Threading.Dispatcher.FromThread(_mainThread).Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
               _mainWindowViewModel.NavigationControlViewModel.UpdateControlViewModel.UpdatesAvailableViewModel.CreateTreeViewModel();
            }));
            
        }

        ~ViewController()
        {
            // Dispose(false) does nothing in this class, because all of its work sits inside the
            // disposing branch.
            Dispose(false);
        }

        public void Dispose()
        {
            System.Diagnostics.Trace.TraceInformation("Disposing ViewController");
            Dispose(true);
            System.GC.SuppressFinalize(this);
            System.Diagnostics.Trace.TraceInformation("Disposed ViewController");
        }

        /// <summary>
        /// Handlers are detached first, so no event reaches a half-disposed object. Each step
        /// checks for null, so a second call or a call from the failed constructor passes safely
        /// through.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_externalSmCommunicator != null)
                {
                    _externalSmCommunicator.OpenMainWindowOrdered-=new EventHandler(_externalSmCommunicator_OpenMainWindowOrdered);
                    _externalSmCommunicator.SearchForPatchesOrdered-=new EventHandler(_externalSmCommunicator_SearchForPatchesOrdered);
                }
                if (_controller != null)
                {
                    _controller.NewPatchesAvailable -= new EventHandler<UpdatesAvailableEventArgs>(_controller_NewPatchesAvailable);
                    _controller.ReadyToInstall -= new EventHandler(_controller_ReadyToInstall);
                    _controller.RebootRequired -= new EventHandler(_controller_RebootRequired);
                    _controller.ErrorOccured -= new EventHandler<ErrorOccuredEventArgs>(_controller_ErrorOccured);
                    _controller.InstallationSucceeded -= new EventHandler(_controller_InstallationSucceeded);
                    _controller.ConfigurationLoadingError -= new EventHandler(_controller_ConfigurationLoadingError);
                    LoggingManager.TraceInformation("ViewController Listeners Detached");
                }
                if (_mainWindowViewModel != null)
                {
                    // The controller is disposed only in this branch, that is, once Start has
                    // created the main window view model.
                    _controller.Dispose();
                    _mainWindowViewModel.Dispose();
                    _mainWindowViewModel = null;

                    try
                    {
                        // Exceptions here are swallowed; if one occurs, _mainWindow is still set
                        // and the check further down disposes it again.
                        _mainWindow.Dispose();
                        _mainWindow = null;
                    }
                    catch (Exception e)
                    {
                    }
                }
                if (_externalSmCommunicator != null)
                {
                    _externalSmCommunicator.Dispose();
                    _externalSmCommunicator = null;
                }
                if (_mainWindow != null)
                {
                    _mainWindow.Dispose();
                    _mainWindow = null;
                }
                // After this, the dispatcher-based methods no longer have a UI thread to target.
                _mainThread = null;
                LoggingManager.TraceStop<ViewController>("ViewController Disposed");
            }
        }
    }
}
