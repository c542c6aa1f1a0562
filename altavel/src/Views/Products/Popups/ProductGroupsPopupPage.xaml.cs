/*
 * Defines a popup page for the Rg.Plugins.Popup library, whose constructor loads its XAML-compiled
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using altavel.Models;
using altavel.Resources;
using altavel.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace altavel.Views.Products.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductGroupsPopupPage : PopupPage
    {
        public ProductGroupsPopupPage()
        {
            // Builds the controls declared in the XAML; named elements are null until this call
            // completes.
            InitializeComponent();
        }
    }
}
