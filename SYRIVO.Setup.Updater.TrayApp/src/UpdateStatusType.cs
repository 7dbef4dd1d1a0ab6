namespace SYRIVO.Setup.Updater.TrayApp
{
    /// <summary>
    /// Started is the initial value of Status.UpdateStatus.
    /// </summary>
    public enum UpdateStatusType
    {
      NoUpdates,
      UpdatesAvailable,
      UpdateSearchInProgress,
      InstallationInProgress,
      DownloadInProgress,
      Error,
      ReadyToInstall,
      Started,
      RebootRequired,
      InstallationSuccess,
      ProductAncestorsAvailable,
      /// <summary>
      /// Read by the notifier (updates-available text); nothing sets it.
      /// </summary>
      ConnectionDialupPause,

      // The views read the values above under these names. Aliases stay last, so the
      // members above keep their numbers.
      Start = Started,
      Status = Started,
      None = NoUpdates,
      Check = UpdateSearchInProgress,
      Download = DownloadInProgress,
      Install = InstallationInProgress,
      UpdatesError = Error,
      NewIncrementals = UpdatesAvailable,
      RestartNeeded = RebootRequired,
      InstallationSucceeded = InstallationSuccess,
      NewPackagesInstalled = InstallationSuccess
    }
}
