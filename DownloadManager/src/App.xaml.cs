/*
 * Startup wiring: registers the dialog services, starts the controller's downloads, then shows the
 * main window bound to the controller's download rows.
 */
using System.Windows;
using SYRIVO.Helper.WPF.DialogService;
using DownloadManager;

namespace DownloadManager
{
    public partial class App : Application
    {
        protected override void OnStartup(
            StartupEventArgs e)
        {
            base.OnStartup(e);
            // Must be registered before any command resolves IDialogService through the locator.
            ServiceLocator.RegisterSingleton<IDialogService, DialogServiceImplementation>();
            ServiceLocator.RegisterSingleton<IWindowViewModelMappings, DownloadManager.WindowViewModelMappings>();
            Controller controller = new Controller();
            controller.Go();
            MainWindow window = new MainWindow();
            window.DataContext = controller.DownloadFiles;
            window.Show();

        }
    }
}
