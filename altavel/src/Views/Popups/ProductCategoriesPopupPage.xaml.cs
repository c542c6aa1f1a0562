/*
 * Popup page with no logic beyond loading its XAML-defined layout.
 */
using Rg.Plugins.Popup.Animations;

namespace altavel.Views.Popups
{
    public partial class ProductCategoriesPopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public ProductCategoriesPopupPage()
        {
            InitializeComponent();
        }
    }
}
