using System;
using System.Globalization;
using Xamarin.Forms;

namespace altavel.Converters
{
    /// <summary>
    /// true when the value has text, false when it is null or empty; used to show a view only
    /// when a field is filled (e.g. a location tree row shows its category only for products,
    /// which have a serial number).
    /// </summary>
    public class StringNullOrEmptyBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
