/*
 * Code-behind for a content view whose layout comes from its paired, build-time-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Controls.TabbedProductMenu.Internal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductCommentsInternalView : ContentView
    {
        public ProductCommentsInternalView()
        {
            // Creates the XAML-declared child elements; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
