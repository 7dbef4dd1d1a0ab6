/*
 * Converts a bool binding value to Visibility for XAML: true gives Visible, and false gives
 * Hidden, which keeps the element's layout space, unlike Collapsed.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace SYRIVO.Setup.Updater.TrayApp
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value fails the unboxing cast and throws.
            return (bool) value ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
