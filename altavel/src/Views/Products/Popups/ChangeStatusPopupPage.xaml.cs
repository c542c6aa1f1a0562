/*
 * Popup page from Rg.Plugins.Popup whose constructor loads its XAML-declared layout.
 */
using Rg.Plugins.Popup.Pages;
using altavel.Models;
using altavel.Resources;
using Xamarin.Forms;

namespace altavel.Views.Products.Popups
{
    public partial class ChangeStatusPopupPage : PopupPage
    {
        public ChangeStatusPopupPage()
        {
            // Creates the XAML-declared controls, which stay null until this call.
            InitializeComponent();
        }
    }
}
