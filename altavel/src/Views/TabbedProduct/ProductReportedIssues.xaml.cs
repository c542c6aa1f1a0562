/*
 * Code-behind for a Xamarin.Forms view whose layout is defined in compiled XAML and has no logic
 * here.
 */
using altavel.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.TabbedProduct
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductReportedIssues : ContentView
    {
        public ProductReportedIssues()
        {
            // Builds the controls declared in the XAML, so named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
