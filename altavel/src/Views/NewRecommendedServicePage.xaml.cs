/*
 * Code-behind for a XAML page derived from BasePage, with its layout compiled at build time.
 */
using altavel.ViewModels;
using altavel.Resources;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewRecommendedServicePage : BasePage
    {
        public NewRecommendedServicePage()
        {
            // Builds the controls declared in the page's XAML; without this call the page shows
            // nothing.
            InitializeComponent();
        }
    }
}
