/*
 * Maps a bound bool to visibility for one-way bindings: true gives Visible, and false gives
 * Hidden, which keeps the element's layout space.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ViewDesktop.Converters
{
    public class ConverterBoolToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool)value) return Visibility.Visible;
            else return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
