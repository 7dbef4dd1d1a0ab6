/*
 * Distinguishes whether an error arose before or after an installation.
 */
namespace SYRIVO.Setup.Updater.TrayApp
{
  public enum ErrorOccuredType
  {
    BeforeInstall = 0,
    AfterInstall = 1
  }
}
