/*
 * Code-behind for a popup page from Rg.Plugins.Popup whose layout is declared in compiled XAML.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.Sites.Internal.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductsFiltersInternalPopupPage : PopupPage
    {
        public ProductsFiltersInternalPopupPage()
        {
            // Builds the XAML-declared controls, so named elements stay unset until this call
            // returns.
            InitializeComponent();
        }
    }
}
