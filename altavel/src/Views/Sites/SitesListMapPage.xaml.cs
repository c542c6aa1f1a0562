/*
 * Page whose layout comes from XAML compiled at build time; construction only loads that markup.
 */
using altavel.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.Sites
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SitesListMapPage : BasePage
    {
        /// <summary>
        /// Default ctor.
        /// </summary>
        public SitesListMapPage()
        {
            // Builds the XAML-defined elements; it must run before any of them are used.
            InitializeComponent();
        }
    }
}
