/*
 * Maps an UpdateStatusType binding value to a brush: one fixed colour for UpdatesError and another
 * for every other status.
 */
using System;
using SYRIVO.Setup.Updater.Data;
using SYRIVO.Setup.Updater.Interfaces;
using System.Windows.Data;
using System.Windows.Media;

namespace SYRIVO.Setup.Updater.TrayApp
{
    [ValueConversion(typeof(UpdateStatusType), typeof(System.Windows.Media.Brush))]
    public class UpdateStatusToBrushConverter
             : System.Windows.Data.IValueConverter
    {
        public object Convert(
                  object value, Type targetType,
                  object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is UpdateStatusType)
            {
                // A new brush is created on every call; none is cached.
                if ((UpdateStatusType)value == UpdateStatusType.UpdatesError)
                {
                    return new SolidColorBrush(Color.FromRgb(204, 0, 51));
                }
                else
                {
                    return new SolidColorBrush(Color.FromRgb(0, 51, 153));
                }
            }
            else
            {
                // Any value that is not an UpdateStatusType, including null, throws
                // ArgumentException naming the value parameter.
                throw new ArgumentException("Nur UpdateStatusType erlaubt", "value");
            }
        }

        public object ConvertBack(
              object value, Type targetType,
              object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
