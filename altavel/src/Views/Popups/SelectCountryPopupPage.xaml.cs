/*
 * Code-behind for an Rg.Plugins.Popup popup page whose layout comes from XAML compiled at build
 * time.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectCountryPopupPage : PopupPage
    {
        public SelectCountryPopupPage()
        {
            // Builds the controls declared in the XAML; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}
