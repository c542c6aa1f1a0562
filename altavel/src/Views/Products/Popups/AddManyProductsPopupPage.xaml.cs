/*
 * Code-behind for a popup page whose layout comes from its compiled XAML markup.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.Products.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddManyProductsPopupPage : PopupPage
    {
        public AddManyProductsPopupPage()
        {
            // Builds the controls declared in the XAML before the page is shown.
            InitializeComponent();
        }
    }
}
