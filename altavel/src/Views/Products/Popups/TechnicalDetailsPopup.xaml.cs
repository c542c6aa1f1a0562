/*
 * Code-behind of a Rg.Plugins.Popup page whose layout InitializeComponent loads from its compiled
 * XAML.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace altavel.Views.Products.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TechnicalDetailsPopupPage : PopupPage
    {
        public TechnicalDetailsPopupPage()
        {
            InitializeComponent();
        }
    }
}
