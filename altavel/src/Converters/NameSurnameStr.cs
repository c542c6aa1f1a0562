using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace altavel.Resources.CustomConverter
{
    /// <summary>
    /// A person's full name for display: the name and surname joined with a space, skipping
    /// empty parts. Works on a MultiBinding of (name, surname) and on a single string.
    /// </summary>
    public class NameSurnameStr : IValueConverter, IMultiValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString()?.Trim() ?? string.Empty;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
                return string.Empty;

            return string.Join(" ", values.Select(x => x?.ToString()?.Trim()).Where(x => !string.IsNullOrEmpty(x)));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
