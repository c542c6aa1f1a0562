/*
 * Code-behind for a BasePage-derived page whose constructor only loads its XAML layout.
 */
namespace altavel.Views
{
	public partial class SiteDetailsPage : BasePage
	{
        public SiteDetailsPage ()
		{
			InitializeComponent ();
		}
    }
}
