/*
 * Code-behind for a popup page whose content comes entirely from its compiled XAML, adding no
 * behavior of its own.
 */
using altavel.Resources;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.Products.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FoundProductBySerialExternalPopupPage : PopupPage
    {
        public FoundProductBySerialExternalPopupPage()
        {
            // Builds the elements declared in XAML, so named elements stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}
