/*
 * Code-behind for a content view whose layout lives in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Controls.TabbedMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteProductsView : ContentView
    {
        public SiteProductsView()
        {
            // Builds the XAML-defined content, so it must run before named elements are used.
            InitializeComponent();
        }
    }
}
