/*
 * Code-behind for a page whose XAML is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewSitePage : BasePage
	{
		public NewSitePage ()
		{
			InitializeComponent ();
		}
	}
}
