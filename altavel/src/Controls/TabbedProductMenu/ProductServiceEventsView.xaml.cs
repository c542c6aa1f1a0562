/*
 * Code-behind for a Xamarin.Forms view whose layout comes entirely from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Controls.TabbedProductMenu
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProductServiceEventsView : ContentView
	{
		public ProductServiceEventsView()
		{
			// Builds the XAML-declared children; without this call the view stays empty.
			InitializeComponent();
		}
	}
}
