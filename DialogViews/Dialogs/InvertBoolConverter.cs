/*
 * WPF binding converter that negates a boolean one way; the bound value must be a bool, and
 * converting back yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DialogViews.Dialogs
{
    public class InvertBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
