/*
 * A popup page for the Rg.Plugins.Popup library whose content and layout come only from its paired
 * XAML markup.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;

using Xamarin.Forms;

using FFImageLoading;

using FFImageLoading.Forms;

using FFImageLoading.Svg.Forms;


using altavel.Resources;

namespace altavel.Views.Products.Popups
{
    public partial class ProductsInFCPopupPage : PopupPage
    {
        public ProductsInFCPopupPage()
        {
            // Builds the controls declared in that XAML.
            InitializeComponent();
            
        }
    }
}
