/*
 * Code-behind for a compiled-XAML content view that only loads its markup.
 */
using altavel.Controls;
using altavel.Resources;
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.TabbedProduct.Internal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ProductRecommendedServicesInternalView : ContentView
    {
        public ProductRecommendedServicesInternalView()
        {
            // Without this call the controls declared in XAML are never created.
            InitializeComponent();
        }
    }
}
