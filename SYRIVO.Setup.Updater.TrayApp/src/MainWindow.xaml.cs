using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace SYRIVO.Setup.Updater.TrayApp
{
  public partial class MainWindow : IDisposable
  {
    /// <summary>
    /// Only Exit_Click sets this. While it is false, OnClosing cancels the close and hides the
    /// window instead.
    /// </summary>
    private bool _reallyCloseWindow ;
    private UpdateNotifier _taskbarNotifier;
    /// <summary>
    /// A double click sets this. A single click resets it before its worker waits on it, so the
    /// notifier shows only when no double click follows.
    /// </summary>
    private AutoResetEvent _waitForDoubleClickEvent=new AutoResetEvent(false);


    public MainWindow()
    {

    }

    /// <summary>
    /// InitializeComponent runs here and not in the constructor, so named elements such as
    /// NotifyIcon stay null until Init is called.
    /// </summary>
    public void Init()
    {
      InitializeComponent();
      _taskbarNotifier = new UpdateNotifier {OpeningMilliseconds = 500, StayOpenMilliseconds =  5000};
      _taskbarNotifier.Show(); //initializes everything as expected
      // The notifier is created but stays hidden until Notify is called.
      _taskbarNotifier.Hide();
    }

    //----------------------------------------------------------------------------------------------------

    public UpdateNotifier TaskbarNotifier
    {
      get
      {
        return _taskbarNotifier;
      }
    }

    //----------------------------------------------------------------------------------------------------
    // Window

    protected override void OnClosing(System.ComponentModel.CancelEventArgs args)
    {
      Trace.TraceInformation("MainWindow OnClosing reallyCloseWindow={0}", _reallyCloseWindow);

      if (!_reallyCloseWindow)
      {
        // Prevent windows closing
        //   cancel closing, for now; later reactivate
        args.Cancel = true;

        // Delay it is necessary so no InvalidOperationException (Parent Window 
        // is already in the process of closing) is thrown.
        // Another possibility would be to override OnClosed and set the
        // necessary properties there, but I prefer the lazy solution.
        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
          new System.Windows.Threading.DispatcherOperationCallback(
            delegate(object o) { Hide(); return null; }), null);

        return;
      }

      NotifyIcon.Visibility = Visibility.Collapsed;

      // Close udater window
      if (_taskbarNotifier != null)
      {
        _taskbarNotifier.Close();
      }
    }

    //----------------------------------------------------------------------------------------------------
    // TravIcon

    private void NotifyIcon_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // This is signalled for any button, so a pending single-click wait ends without showing the
      // notifier.
      _waitForDoubleClickEvent.Set();

      // if Left-Click, open window; right-Click is context menu
      if (e.ChangedButton==System.Windows.Input.MouseButton.Left)
      {
        if (!IsVisible)
        {
          // Open window
          Show();
          Focus();
          Activate();
        }
        else
        {
          // Close window 
          Hide();
        }
      }
    }


    //----------------------------------------------------------------------------------------------------
    // Context Menu

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
      _reallyCloseWindow = true;

      // Close app
      Close();
    }

    private void Open_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      Show();
    }

    private void NotifyIcon_MouseClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      Trace.TraceInformation("NotifyIcon Clicked");
      // Only a left-button release while the window is hidden starts the delayed notification.
      if (e.ChangedButton==System.Windows.Input.MouseButton.Left && e.ButtonState==System.Windows.Input.MouseButtonState.Released 
        && !IsVisible)
      {
        // Show the taskbar notifier once the double-click timeout
        // has passed without a double-click on the tray icon
        Trace.TraceInformation("NotifyIcon Clicked {0}", e.ChangedButton);
        // The wait runs on a pool thread so the UI thread stays responsive during the double-click
        // interval. Reset first: a double click while no worker waited leaves the event set.
        _waitForDoubleClickEvent.Reset();
        System.Threading.ThreadPool.QueueUserWorkItem(obj =>
        {
          // WaitOne returns false on timeout, meaning no double click came within the system
          // double-click time.
          if (!_waitForDoubleClickEvent.WaitOne(SystemInformation.DoubleClickTime))
          {
            Trace.TraceInformation("Trying to invoke TaskbarNotifier");
            // The notifier is a UI object, so Notify is marshalled back to the dispatcher thread.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => TaskbarNotifier.Notify()));
          }
        });
      }
    }



    #region IDisposable

    ~MainWindow()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the disposing path releases the event. The finalizer path touches no managed objects.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (_waitForDoubleClickEvent != null)
        {
          _waitForDoubleClickEvent.Dispose();
          _waitForDoubleClickEvent = null;
        }
      }
    }

    #endregion
  }
}
