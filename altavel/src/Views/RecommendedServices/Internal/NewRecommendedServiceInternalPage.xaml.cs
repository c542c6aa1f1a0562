/*
 * Xamarin.Forms page, derived from BasePage, whose layout is declared in its paired XAML and
 * compiled at build time.
 */
using altavel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.RecommendedServices.Internal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewRecommendedServiceInternalPage : BasePage
    {
        public NewRecommendedServiceInternalPage()
        {
            // Builds the XAML-declared controls; named elements remain null until this call
            // completes.
            InitializeComponent();
        }
        
    }
}
