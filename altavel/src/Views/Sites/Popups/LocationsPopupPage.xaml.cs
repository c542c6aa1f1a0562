/*
 * Code-behind for a page whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.Sites.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationsPopupPage
    {
		public LocationsPopupPage()
		{
			// Builds the XAML-declared elements; named elements stay null until this runs.
			InitializeComponent();
		}
    }
}
