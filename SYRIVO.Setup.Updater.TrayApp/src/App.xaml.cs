using System.Windows;

namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// Start of the tray app. The main window stays hidden, so the application lives until an
    /// explicit Shutdown (tray icon "Exit" closes the main window, which shuts down).
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ViewController.Instance.Start();
        }

        /// <summary>
        /// Disposing the view controller saves the status and removes the tray icon.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            ViewController.Instance.Dispose();
        }
    }
}
