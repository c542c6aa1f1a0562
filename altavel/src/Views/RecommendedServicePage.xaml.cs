/*
 * Code-behind for a XAML page, compiled at build time, built on BasePage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecommendedServicePage : BasePage {
        public RecommendedServicePage() {
            // Builds the controls declared in XAML.
            InitializeComponent();
        }
    }
}
