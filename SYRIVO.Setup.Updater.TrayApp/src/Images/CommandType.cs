/*
 * Names update steps and results; ImageFactory picks an icon for each value.
 */
namespace SYRIVO.Setup.Updater.TrayApp.Images
{
  public enum CommandType
  {
    Check,
    Download,
    Install,
    Start,
    Error,
    Success,
    Reboot,
    None
  }
}
