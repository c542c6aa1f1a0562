/*
 * A WebView meant to display license content, with a bindable ContentFile string.
 */
using Xamarin.Forms;

namespace altavel.Controls
{
    public class LicenseViewerControl : WebView
    {
        public LicenseViewerControl() : base()
        {
        }

        public static readonly BindableProperty ContentFileProperty = BindableProperty.Create("ContentFile", typeof(string), typeof(LicenseViewerControl), string.Empty, BindingMode.OneWay);
        /// <summary>
        /// The value is read from and written to Source, not to this control, so Source must be set
        /// before this property is used.
        /// </summary>
        public string ContentFile { get { return (string)Source.GetValue(ContentFileProperty); } set { Source.SetValue(ContentFileProperty, value); } }
    }
}
