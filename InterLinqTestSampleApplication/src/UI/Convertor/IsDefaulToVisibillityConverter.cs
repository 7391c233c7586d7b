/*
 * Shows a bound element when its value is non-null and hides it when the value is null, for
 * one-way WPF bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace InterLinq.Test.UI.Convertor
{
    public class IsDefaulToVisibillityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // Hidden rather than Collapsed, so the element still takes up its layout space
                // while invisible.
                return Visibility.Hidden;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
