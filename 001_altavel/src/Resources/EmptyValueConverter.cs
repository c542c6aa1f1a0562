using System;
using System.Globalization;
using Xamarin.Forms;

namespace altavel.Resources
{
    public class EmptyValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, non-numeric or out-of-range input parses to 0, so it shows blank just like a
            // real zero.
            int number = int.TryParse(value?.ToString(), out number) ? number : 0;
            return number == 0 ? "" : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
