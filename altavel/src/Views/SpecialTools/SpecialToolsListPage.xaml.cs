/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.SpecialTools
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SpecialToolsListPage : BasePage
	{
        public SpecialToolsListPage()
		{
			// Builds the controls declared in XAML; named elements stay null until it runs.
			InitializeComponent ();
		}
	}
}
