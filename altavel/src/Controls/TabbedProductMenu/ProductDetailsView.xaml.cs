/*
 * Xamarin.Forms content view whose layout comes from compiled XAML, loaded in its constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Controls.TabbedProductMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductDetailsView : ContentView
    {
        public ProductDetailsView()
        {
            // Builds the XAML-defined elements; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
