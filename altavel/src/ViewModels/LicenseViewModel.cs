/*
 * Chooses the local HTML page that holds the app's licence text for the current platform and
 * exposes its location through the bindable EulaContentPage property.
 */
using System.IO;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using Xamarin.Forms;

namespace altavel.ViewModels
{
    public class LicenseViewModel : BasePageViewModel
    {
        private string eulaContentPage;
        public LicenseViewModel(INavigationService navigationService,
            ISettingsService settingsService) : base(navigationService, settingsService)
        {
            ScreenNameAnalytics = "Licenses";
            AppBarText = AppResources.LicensesText;
            switch (Device.RuntimePlatform)
            {
                case "iOS":
                    // On iOS, the base URL comes from the IBaseUrl service registered with
                    // DependencyService, and the file name is joined to it with Path.Combine.
                    var baseUrl = new HtmlWebViewSource()
                    {
                        BaseUrl = DependencyService.Get<IBaseUrl>().Get()
                    };
                    var filePathiOS = Path.Combine(baseUrl.BaseUrl, "myIB3_licenses.html");
                    EulaContentPage = filePathiOS;
                    break;
                case "Android":
                    // Android loads the page straight from the app's asset folder. Any other
                    // platform gets null.
                    EulaContentPage = "file:///android_asset/myIB3_licenses.html";
                    break;
                default:
                    EulaContentPage = null;
                    break;
            }
        }
        public string EulaContentPage
        {
            get
            {
                return eulaContentPage;
            }
            set
            {
                // Notifies only when the value actually changes.
                if (eulaContentPage != value)
                {
                    eulaContentPage = value;
                    RaisePropertyChanged("EulaContentPage");
                }
            }
        }
    }
}
