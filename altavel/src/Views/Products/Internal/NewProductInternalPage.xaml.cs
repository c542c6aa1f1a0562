/*
 * Code-behind for a compiled-XAML page derived from BasePage that only loads its markup layout.
 */
using altavel.Resources;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.Products.Internal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewProductInternalPage : BasePage
    {
		public NewProductInternalPage()
		{
			// Builds the XAML-declared controls; named elements are unusable before this call.
			InitializeComponent();
		}
    }
}
