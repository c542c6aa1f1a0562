/*
 * Code-behind for a content view whose whole layout comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Controls.TabbedProductMenu
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProductDocumentsView : ContentView
	{
		public ProductDocumentsView()
		{
			// Builds the elements declared in the XAML markup.
			InitializeComponent();
		}
	}
}
