/*
 * Page whose layout comes from XAML compiled at build time, built on BasePage.
 */
using altavel.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewServiceEventPage : BasePage
	{
		public NewServiceEventPage ()
		{
			// Builds the XAML layout; named elements are null until this runs.
			InitializeComponent ();
		}
	}
}
