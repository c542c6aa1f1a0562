/*
 * Code-behind for a page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace altavel.Views.Sites.Internal
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SitesMapInternalPage : BasePage
	{
		public SitesMapInternalPage()
		{
			InitializeComponent();
		}
	}
}
