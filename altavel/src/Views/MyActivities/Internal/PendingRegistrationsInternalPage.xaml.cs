/*
 * Code-behind for a Xamarin.Forms page built on BasePage; its constructor loads the XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.MyActivities.Internal
{
	public partial class PendingRegistrationsInternalPage : BasePage
	{
		public PendingRegistrationsInternalPage()
		{
			InitializeComponent();
		}
	}
}
