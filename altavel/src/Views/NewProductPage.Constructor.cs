/*
 * Constructs the page, loading its XAML layout, which is compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewProductPage : BasePage
	{
		public NewProductPage()
		{
			InitializeComponent();
		}
	}
}
