/*
 * Code-behind for a XAML content view whose only logic is building its layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.TabbedSite
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SiteStatisticsView : ContentView
	{
		public SiteStatisticsView()
		{
			// Builds the compiled XAML layout; named elements stay null until this runs.
			InitializeComponent();
		}
	}
}
