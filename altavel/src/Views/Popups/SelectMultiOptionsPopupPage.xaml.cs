/*
 * Code-behind for a popup page whose content is declared in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

namespace altavel.Views.Popups
{
    public partial class SelectMultiOptionsPopupPage : PopupPage
    {
        public SelectMultiOptionsPopupPage()
        {
            // Builds the controls declared in the XAML for this page.
            InitializeComponent();
        }
    }
}
