/*
 * Builds the page by loading its compiled XAML markup when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecommendedServicePage : BasePage
    {
        public RecommendedServicePage()
        {
            // Creates the controls declared in the markup, so they exist only after this call.
            InitializeComponent();
        }
    }
}
