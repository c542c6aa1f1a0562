/*
 * Supplies a Xamarin.Forms content view whose layout comes entirely from its compiled XAML markup.
 */
using altavel.Models;
using altavel.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Controls.TabbedProductMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductRecommendedServicesView : ContentView
    {
        public ProductRecommendedServicesView()
        {
            // Builds the elements declared in the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
