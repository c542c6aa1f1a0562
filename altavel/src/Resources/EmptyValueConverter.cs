using System;
using System.Globalization;
using Xamarin.Forms;

namespace altavel.Resources
{
    public class EmptyValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, empty text and zero show blank; any other value is shown as it is.
            int number = int.TryParse(value?.ToString(), out number) ? number : (string.IsNullOrEmpty(value?.ToString()) ? 0 : 1);
            return number == 0 ? "" : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
