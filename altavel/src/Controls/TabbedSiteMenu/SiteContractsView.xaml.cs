/*
 * Code-behind for a Xamarin.Forms view whose layout comes from compiled XAML.
 */
using altavel.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Controls.TabbedSiteMenu
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SiteContractsView : ContentView
	{
        public SiteContractsView()
		{
			// Builds the XAML-defined controls; omitting it leaves the view empty.
			InitializeComponent ();
		}
	}
}
