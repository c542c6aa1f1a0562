using altavel.ViewModels;
using altavel.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RecommendedServicePage : BasePage
	{
	}
}
