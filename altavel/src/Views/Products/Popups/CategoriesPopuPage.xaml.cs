/*
 * Code-behind for a popup page whose layout comes from compiled XAML markup.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.Products.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoriesPopupPage : PopupPage
    {
        public CategoriesPopupPage()
        {
            // Builds the controls declared in the paired XAML file; without it, the popup stays
            // empty.
            InitializeComponent ();
        }
    }
}
