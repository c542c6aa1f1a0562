/*
 * Code-behind for a popup page on the Rg.Plugins.Popup PopupPage base, with its layout compiled
 * from XAML.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectListPopupPage : PopupPage
    {
        public SelectListPopupPage()
        {
            // Builds the controls declared in XAML, so they exist only after this call.
            InitializeComponent();
        }
    }
}
