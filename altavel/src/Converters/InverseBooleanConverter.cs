using System;
using System.Globalization;
using Xamarin.Forms;

namespace altavel.Converters
{
    /// <summary>
    /// true becomes false and false becomes true (e.g. show a view while a flag is off). A value
    /// that is not a bool counts as false.
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
