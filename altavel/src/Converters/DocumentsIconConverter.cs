using System;
using System.Globalization;
using Xamarin.Forms;

namespace altavel.Converters
{
    /// <summary>
    /// Icon of a document row, from the document's local Path: a document that was downloaded
    /// (Path set) shows the document icon and opens on tap; one not downloaded yet (no Path)
    /// shows the download icon.
    /// </summary>
    public class DocumentsIconConverter : IValueConverter
    {
        private const string DownloadedIcon = "resource://altavel.Resources.svg.dravevio_document_32.svg";
        private const string NotDownloadedIcon = "resource://altavel.Resources.svg.dravevio_download_32.svg";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var icon = string.IsNullOrEmpty(value as string) ? NotDownloadedIcon : DownloadedIcon;
            // The same converter the SVG image uses for a Source written in XAML.
            return new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(icon);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
