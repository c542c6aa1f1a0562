/*
 * Page code-behind whose constructor only loads the layout declared in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.Drafts {
	public partial class DraftsPage : BasePage {
		public DraftsPage () {
			// Creates the XAML-declared elements; named elements stay null until this runs.
			InitializeComponent ();

		}
	}
}
