/*
 * Code-behind for a popup page; its constructor only builds the layout declared in XAML.
 */
using altavel.Controls;
using altavel.Resources;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;

namespace altavel.Views.Products.Popups
{
    public partial class FoundProductsBySerialPopupPage
    {
        public FoundProductsBySerialPopupPage()
        {
            // Creates the XAML-declared elements, so named elements are usable only after this
            // call.
            InitializeComponent();
        }
    }


}
