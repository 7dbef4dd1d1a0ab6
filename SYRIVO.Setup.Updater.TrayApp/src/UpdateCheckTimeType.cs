/*
 * Update check intervals with German display labels; GenerateNextUpdateCheckTime adds one hour,
 * day or week to match.
 */
namespace SYRIVO.Setup.Updater.TrayApp
{
  public enum UpdateCheckTimeType
  {
    [EnumDisplayAttrribute(DisplayName="Einmal pro Stunde")]
    OnceAnHour,

    [EnumDisplayAttrribute(DisplayName = "Einmal pro Tag")]
    OnceAday,

    [EnumDisplayAttrribute(DisplayName = "Einmal pro Woche")]
    OnceAweek
  }
}
