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
      ProductAncestorsAvailable
    }
}
