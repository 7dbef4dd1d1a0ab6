using System.Threading;
using SYRIVO.Helper.WPF;

namespace SYRIVO.Setup.Updater.TrayApp.Images
{
  /// <summary>
  /// Builds the notifier's and the navigation's commands for an update status: the next step
  /// (Create) and the choice beside it (CreateRightCommand). A status without such a command
  /// gets null. Controller work runs on a thread-pool thread like the main window's menu.
  /// </summary>
  public static class CommandFactory
  {
    public static ImagedCommandViewModel Create(UpdateStatusType updateStatus, ViewController viewController)
    {
      switch (updateStatus)
      {
        case UpdateStatusType.Started:
        case UpdateStatusType.NoUpdates:
          return create(Strings.MAINWINDOW_MENU_CHECK, CommandType.Check,
            () => ThreadPool.QueueUserWorkItem(obj => viewController.Controller.SearchForPatches(true)));
        case UpdateStatusType.UpdatesAvailable:
          return create(Strings.MAINWINDOW_MENU_DOWNLOAD, CommandType.Download, viewController.DownloadUpdates);
        case UpdateStatusType.DownloadInProgress:
          return create(Strings.INSTALLATIONINPROGRESS_CANCEL, CommandType.Download,
            () => ThreadPool.QueueUserWorkItem(obj => viewController.Controller.CancelDownload()));
        case UpdateStatusType.ReadyToInstall:
          return create(Strings.MAINWINDOW_MENU_INSTALL, CommandType.Install,
            () => ThreadPool.QueueUserWorkItem(obj => viewController.Controller.Install()));
        case UpdateStatusType.InstallationInProgress:
          return create(Strings.INSTALLATIONINPROGRESS_CANCEL, CommandType.Install,
            () => ThreadPool.QueueUserWorkItem(obj => viewController.Controller.CancelInstallation()));
        case UpdateStatusType.Error:
          // The dialogs are owned by the main window, which must have been shown once; they
          // open on the UI thread that executes the command.
          return create("Details", CommandType.Error, () =>
          {
            viewController.OpenMainWindow();
            viewController.OpenErrorDetailWindow();
          });
        case UpdateStatusType.RebootRequired:
          return create("Jetzt neu starten", CommandType.Reboot, Controller.Reboot);
        case UpdateStatusType.InstallationSuccess:
          return create("OK", CommandType.Success, viewController.GoToStart);
        default:
          return null;
      }
    }

    public static ImagedCommandViewModel CreateRightCommand(UpdateStatusType updateStatus, ViewController viewController)
    {
      switch (updateStatus)
      {
        case UpdateStatusType.UpdatesAvailable:
        case UpdateStatusType.ReadyToInstall:
          // Skipping this turn defers the next check by a day.
          return create("Später", CommandType.Start, () =>
          {
            viewController.Controller.SkipTurn();
            viewController.HideNotifier();
          });
        case UpdateStatusType.RebootRequired:
          return create("Später", CommandType.Reboot, viewController.HideNotifier);
        case UpdateStatusType.Error:
          return create("Kontakte", CommandType.Error, () =>
          {
            viewController.OpenMainWindow();
            viewController.OpenErrorContactsWindow();
          });
        default:
          return null;
      }
    }

    private static ImagedCommandViewModel create(string displayName, CommandType commandType, System.Action execute)
    {
      return new ImagedCommandViewModel(displayName, new RelayCommand(param => execute()), ImageFactory.Create(commandType));
    }
  }
}
