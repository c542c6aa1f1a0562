using Acr.UserDialogs;
using altavel.HttpClients.ClientInterfaces;
using altavel.HttpClients.ClientServices;
using altavel.Models;
using altavel.Shared;
using altavel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Extended;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class SitesListPage : BasePage
    {
    }
}
