/*
 * Runs the home menu after login. It reads the stored user session, shows a logged-in toast, logs
 * a login analytics event and hides the back button. Init then refreshes the session id and loads
 * the country list on the main thread. Each menu tile binds to a command that navigates to a
 * section. Where a section has both, the command picks the internal or external page by user type,
 * and it blocks online-only sections while offline with an info toast. Each tile also binds to an
 * icon from StaticImageManager.
 */
using System;
using System.Threading.Tasks;
using altavel.Data;
using altavel.Resources;
using altavel.Services.Implementations;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using Xamarin.Forms;
using Acr.UserDialogs;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using altavel.Services.Interfaces.Api;
using Xamarin.Essentials;
using altavel.Controls;
using altavel.ViewModels.Favorites.Internal;
using altavel.ViewModels.Products.Internal;
using altavel.ViewModels.ReportProductIssue.Internal;
using altavel.ViewModels.ReportProductIssue;
using altavel.ViewModels.SpecialTools;

namespace altavel.ViewModels
{
    public class MenuViewModel : BasePageViewModel
    {

        private Models.UserSession _userSession;
        private ISettingsService _settingsService;
        private IRestService _restService;
        private IDictionaryService _dictionaryService;


        public MenuViewModel(
                INavigationService navigationService,
                ISettingsService settingsService,
                IPermissionService permissionService,
                IUserDialogs userDialogs,
                IUserService userService,
                IRestService restService,
                IDictionaryService dictionaryService)
            : base(navigationService, settingsService)
        {

            ScreenNameAnalytics = "Home";
            AppBarText = AppResources.HomeText;

            _settingsService = settingsService;
            // The session is read from settings once, under PrefNames.UserSessionInfo. IsInternal,
            // the login event and the country request all use this copy.
            _userSession = _settingsService.GetData<Models.UserSession>(PrefNames.UserSessionInfo);
            _restService = restService;
            _dictionaryService = dictionaryService;

            ShowToast(AppResources.LoggedInText, ToastDRAVEVIO.ToastType.Success);
            // The user type sent with the event is INTERNAL or EXTERNAL, taken from the IsInternal
            // flag of the stored session.
            SendDetailedEvent(null, null, "user_type", _userSession.IsInternal ? "INTERNAL" : "EXTERNAL", "login");
            ////Hide left menu option
            IsBackButtonVisible = false;

            //For DRAVEVIO theme
            RaisePropertyChanged(EnviromentValue);
        }

        public override void Init(object data)
        {
            base.Init(data);
            CheckTerms();
        }

        /// <summary>
        /// Checks if everthing is correct
        /// </summary>
        void CheckTerms()
        {
            // Both calls run in one async lambda, so the country request starts only after the
            // session id refresh completes. Init itself returns before either call finishes.
            Device.BeginInvokeOnMainThread(async () =>
            {
                //Refresh Session ID
                await _restService.RefreshJssesionID();
                // Countries are requested with the email from the session read in the constructor.
                await _dictionaryService.GetCountries(_userSession.Email);



            });
        }


        /// <summary>
        /// Only forwards to the base class, so nothing is reloaded when the user returns to the
        /// menu.
        /// </summary>
        public override void ReverseInit(object data)
        {
            base.ReverseInit(data);
        }


        /// <summary>
        /// Internal favorites need a connection, while external users can open their favorites
        /// offline.
        /// </summary>
        private async Task OpenFavorites()
        {
            if(UserIsInternal)
            {
                if(!IsOnline)
                {
                    ShowToast(AppResources.OnlineModeOnlyText, ToastDRAVEVIO.ToastType.Info);
                    return;
                }
                await NavigationService.NavigateTo<FavoritesInternalViewModel>();
            }
            else
            {
                await NavigationService.NavigateTo<FavoritesViewModel>();
            }
        }

        /// <summary>
        /// Adding a product has no online check for either user type.
        /// </summary>
        private async Task OpenAddNewProduct()
        {
            if(UserIsInternal)
            {
                await NavigationService.NavigateTo<NewProductInternalViewModel>();
            }
            else
            {
                await NavigationService.NavigateTo<NewProductViewModel>();
            }
        }
        private async Task OpenReportIssue()
        {
            // Reporting an issue needs a connection for both user types; the check happens before
            // the user type is looked at.
            if(!IsOnline)
            {
                ShowToast(AppResources.OnlineModeOnlyText,ToastDRAVEVIO.ToastType.Info);
                return;
            }
            if (UserIsInternal)
            {
                await NavigationService.NavigateTo<ReportProductIssueInternalViewModel>();
            }
            else
            {
                await NavigationService.NavigateTo<ReportProductIssueViewModel>();
            }
        }
        #region comands and images
        /// <summary>
        /// Special tools
        /// </summary>
        public Command SpecialToolsCommand
        {
            get
            {
                // Every read of this property builds a new Command instance, and the same holds
                // for each command property below.
                return new Command(async () =>
                {
                    if(!IsOnline)
                    {
                        ShowToast(AppResources.OnlineModeOnlyText,ToastDRAVEVIO.ToastType.Info);
                        return;
                    }
                    await NavigationService.NavigateTo<SpecialToolsListViewModel>();
                });
            }
        }

        public Command MyActivitiesCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (!IsOnline)
                    {
                        ShowToast(AppResources.OnlineModeOnlyText, ToastDRAVEVIO.ToastType.Info);
                        return;
                    }
                    await NavigationService.NavigateTo<MyActivitiesViewModel>();
                });
            }
        }

        public Command SitesListCommand
        {
            get
            {
                // No online check is made here before GotoSiteList is called.
                return new Command(async () =>
                    await GotoSiteList()
                );
            }
        }

        /// <summary>
        /// Products
        /// </summary>
        public Command HomeDocCommand
        {
            get
            {
                // The products list opens with no online check and no user-type branch.
                return new Command(async () =>
                    await NavigationService.NavigateTo<UserProductsListViewModel>()
                );
            }
        }

        /// <summary>
        /// New product
        /// </summary>
        public Command NewProductCommand
        {
            get
            {
                return new Command(async () =>
                   await OpenAddNewProduct());
            }
        }

        public Command FavoritesCommand
        {
            get
            {
                return new Command(async () =>
                   await OpenFavorites());
            }
        }

        public Command ReportIssuesCommand
        {
            get
            {
                return new Command(async () =>
                   await OpenReportIssue());
            }
        }
        /// <summary>
        /// Get the image for DOCReport
        /// </summary>
        public ImageSource HomeReportIcon
        {
            get
            {
                return StaticImageManager.Report;
            }
        }

        /// <summary>
        /// Get the image for the Sites
        /// </summary>
        public ImageSource SiteIcon
        {
            get
            {
                return StaticImageManager.Site;
            }
        }

        public ImageSource FavoritiesIcon
        {
            get
            {
                return StaticImageManager.Favorites;
            }
        }

        public ImageSource NewProductIcon
        {
            get
            {
                return StaticImageManager.AddProduct;
            }
        }

        public ImageSource HomeToolsIcon
        {
            get
            {
                return StaticImageManager.SpecialTools;
            }
        }

        public ImageSource MyActivitiesIcon
        {
           get
            {
                return StaticImageManager.MyActivities;
            }
        }

        /// <summary>
        /// Reads the session copied in the constructor rather than the base class's UserIsInternal.
        /// </summary>
        public bool IsInternal
        {
            get
            {
                return _userSession.IsInternal;
            }
        }
        #endregion
    }
}
