/*
 * Xamarin.Forms view whose constructor only loads the layout declared in its XAML.
 */
using Xamarin.Forms;

namespace altavel.Views.TabbedProduct.Internal
{
    public partial class ProductServiceEventsInternalView : ContentView
    {
        public ProductServiceEventsInternalView()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}
