/*
 * Code-behind for a XAML content view whose constructor just loads its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.TabbedSite.Internal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteProductsInternalView : ContentView
    {
        public SiteProductsInternalView()
        {
            // Elements defined in the markup exist only after this call.
            InitializeComponent();

		}
	}
}
