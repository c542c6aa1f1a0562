/*
 * Gives every page its bindable state and shared behaviour: header and search bar flags, a toast,
 * the drawer items and the commands behind them. Services come in through the constructor. User
 * details are read fresh from stored settings on each access, while the environment flag lives in
 * static App state that all view models share. Property setters go through SetProperty, which
 * raises PropertyChanged only when a value really changes. Derived view models override the
 * navigation hooks and call ShowToast, SendEvent and the drawer helpers, and Clean hides the toast
 * when a page is left.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using altavel.Controls;
using altavel.Data;
using altavel.Enums;
using altavel.Models;
using altavel.Models.Settings;
using altavel.Resources;
using altavel.Services.Implementations;
using altavel.Services.Interfaces;
using altavel.ViewModels.Drafts;
using altavel.ViewModels.Drafts.Internal;
using altavel.ViewModels.Favorites.Internal;
using altavel.ViewModels.MyActivities.Internal;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace altavel.ViewModels.Base
{
    /// <summary>
    /// Base of every page view model: the header and toast that BasePage binds, the drawer of
    /// MasterPage, the signed-in user, analytics and the navigation hooks NavigationService calls.
    /// </summary>
    public class BasePageViewModel : INotifyPropertyChanged
    {
        private string _appBarText;
        private string _placeholderText;
        private string _searchQuery;
        private ICommand _searchCommand;
        /// <summary>
        /// The back button starts visible; pages without one turn it off.
        /// </summary>
        private bool _isBackButtonVisible = true;
        private bool _isSearchBarVisible;
        private bool _isChooseFromMapIconVisible;
        private bool _isFromMapIconVisible;
        private bool _isfromListIconVisible;
        private bool _isAddNewSiteIconVisible;
        private bool _isOverlayShadowVisible;
        private View _mapContainer;
        private bool _toastShow;
        private string _toastContent;
        private ToastDRAVEVIO.ToastType _toastType;

        public BasePageViewModel(INavigationService navigationService, ISettingsService settingsService)
        {
            NavigationService = navigationService;
            // The as cast keeps the concrete type; an ISettingsService of another class would
            // leave this property null.
            SettingsService = settingsService as SettingsService;
            // Each view model builds its own notification helper instead of receiving one.
            UINotificationService = new UINotificationService();

            BackButtonClickedCommand = new Command(async () => await NavigationService.GoBack());
            // Opening and closing the drawer have an effect only when the current page is a
            // MasterDetailPage; see SetMenuPresented.
            BurgerMenuClickedCommand = new Command(() => SetMenuPresented(true));
            OnOverlayShadowTapCommand = new Command(() => SetMenuPresented(false));
            ChooseFromMapCommand = new Command(async () => await NavigationService.NavigateTo<SelectFromMapViewModel>(null, true));
            // Choosing from the list returns to the page below, the same as the back button.
            ChooseFromListCommand = new Command(async () => await NavigationService.GoBack());
            LogoutCommand = new Command(async () => await ExecuteLogoutCommand());

            // Drawer items in display order. Each holds the task to start when it is chosen, and
            // MasterItemSelected runs that task after closing the drawer.
            MenuItems = new List<MasterMenuItem>
            {
                new MasterMenuItem(AppResources.HomeText, StaticImageManager.HomeBlack, () => NavigationService.GoBackToRoot()),
                new MasterMenuItem(AppResources.SitesText, StaticImageManager.SitePointerGray, GotoSiteList),
                new MasterMenuItem(AppResources.FavoritesText, StaticImageManager.Favorites, OpenFavorites),
                new MasterMenuItem(AppResources.DraftsText, StaticImageManager.NewProductIcon, OpenDrafts),
                new MasterMenuItem(AppResources.PendingRegistrationsText, StaticImageManager.MyActivities, OpenPendingRegistrations),
                new MasterMenuItem("Check issues", StaticImageManager.QrCodeIcon, () => NavigationService.NavigateTo<CheckIssues.CheckProductIssuesViewModel>()),
                new MasterMenuItem(AppResources.AppInfoText, StaticImageManager.SettingsIcon, () => NavigationService.NavigateTo<SettingsViewModel>()),
                new MasterMenuItem(AppResources.FeedbackText, StaticImageManager.HomeCall, () => NavigationService.NavigateTo<FeedbackViewModel>()),
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Services

        public INavigationService NavigationService { get; }

        /// <summary>
        /// Typed as the class, so view models reach both its members and its Action enum as
        /// SettingsService.
        /// </summary>
        public SettingsService SettingsService { get; }

        public UINotificationService UINotificationService { get; }

        #endregion

        #region Signed-in user

        /// <summary>
        /// Read from settings on every access, so a logout or a new sign-in shows at once. The ?.
        /// uses below turn a null session into null values, and into false for UserIsInternal.
        /// </summary>
        private UserSession Session => SettingsService.GetData<UserSession>(PrefNames.UserSessionInfo);

        public string UserEmail => Session?.Email;

        /// <summary>
        /// The name, surname and phone saved on the App info screen win over the ones the portal
        /// gave at sign-in.
        /// </summary>
        public string UserName => SavedOr(PrefNames.UserSettings_Name, Session?.Name);

        public string UserSurname => SavedOr(PrefNames.UserSettings_Surname, Session?.LastName);

        public string UserPhoneNumber => SavedOr(PrefNames.UserSettings_Phone, Session?.PhoneNumber);

        public string UserCountryCode => Session?.CountryCode;

        public bool UserIsInternal => Session?.IsInternal ?? false;

        /// <summary>
        /// Only full Internet access counts as online; local or constrained network access reads as
        /// offline here.
        /// </summary>
        public bool IsOnline => Connectivity.NetworkAccess == NetworkAccess.Internet;

        private string SavedOr(string prefKey, string fallback)
        {
            // The lookup passes the user's email along with the preference name. An empty or null
            // saved value falls back, so a saved name of "" returns the session's name.
            var saved = SettingsService.GetData<string>(prefKey, UserEmail);
            return string.IsNullOrEmpty(saved) ? fallback : saved;
        }

        #endregion

        #region Environment

        public bool IsTestEnv
        {
            get => App.TestEnvironment;
            // Setting the flag also persists the choice for the signed-in user and refreshes
            // EnviromentValue, which derives from the same static flag.
            set
            {
                App.TestEnvironment = value;
                SettingsService.UpdateEnviroment(new SettingsEnviroment { Enviroment = value ? EnviromentType.STG : EnviromentType.PROD }, UserEmail, PrefNames.UserSettings_Enviroment);
                RaisePropertyChanged(nameof(EnviromentValue));
            }
        }

        /// <summary>
        /// Read from static App state, so every view model shows the same value.
        /// </summary>
        public string EnviromentValue => (App.TestEnvironment ? EnviromentType.STG : EnviromentType.PROD).ToString();

        /// <summary>
        /// Restores the environment the signed-in user chose last; PROD when none was saved.
        /// </summary>
        public Task SetEnviroment()
        {
            var saved = SettingsService.GetData<SettingsEnviroment>(PrefNames.UserSettings_Enviroment, UserEmail);
            // A missing saved value compares unequal to STG and so selects PROD; only a saved STG
            // selects the test environment.
            App.TestEnvironment = saved?.Enviroment == EnviromentType.STG;
            RaisePropertyChanged(nameof(EnviromentValue));
            // The work is synchronous; the completed task lets callers await it.
            return Task.CompletedTask;
        }

        /// <summary>
        /// The product library page of a CID is this address followed by the CID.
        /// </summary>
        public string LibraryUrl => "https://library.example/public/product/";

        #endregion

        #region Page chrome bound by BasePage

        public string AppBarText
        {
            get => _appBarText;
            set => SetProperty(ref _appBarText, value);
        }

        /// <summary>
        /// Screen name sent with analytics events.
        /// </summary>
        public string ScreenNameAnalytics { get; set; }

        public string PlaceholderText
        {
            get => _placeholderText;
            set => SetProperty(ref _placeholderText, value);
        }

        public string SearchQuery
        {
            get => _searchQuery;
            set => SetProperty(ref _searchQuery, value);
        }

        public ICommand SearchCommand
        {
            get => _searchCommand;
            set => SetProperty(ref _searchCommand, value);
        }

        public bool IsBackButtonVisible
        {
            get => _isBackButtonVisible;
            set => SetProperty(ref _isBackButtonVisible, value);
        }

        public bool IsSearchBarVisible
        {
            get => _isSearchBarVisible;
            set => SetProperty(ref _isSearchBarVisible, value);
        }

        public bool IsChooseFromMapIconVisible
        {
            get => _isChooseFromMapIconVisible;
            set => SetProperty(ref _isChooseFromMapIconVisible, value);
        }

        public bool IsFromMapIconVisible
        {
            get => _isFromMapIconVisible;
            set => SetProperty(ref _isFromMapIconVisible, value);
        }

        public bool IsfromListIconVisible
        {
            get => _isfromListIconVisible;
            set => SetProperty(ref _isfromListIconVisible, value);
        }

        public bool IsAddNewSiteIconVisible
        {
            get => _isAddNewSiteIconVisible;
            set => SetProperty(ref _isAddNewSiteIconVisible, value);
        }

        public bool IsOverlayShadowVisible
        {
            get => _isOverlayShadowVisible;
            set => SetProperty(ref _isOverlayShadowVisible, value);
        }

        public View MapContainer
        {
            get => _mapContainer;
            set => SetProperty(ref _mapContainer, value);
        }

        public Command BackButtonClickedCommand { get; }

        public Command BurgerMenuClickedCommand { get; }

        public Command OnOverlayShadowTapCommand { get; }

        public Command ChooseFromMapCommand { get; }

        public Command ChooseFromListCommand { get; }

        #endregion

        #region Toast

        public bool ToastShow
        {
            get => _toastShow;
            set => SetProperty(ref _toastShow, value);
        }

        public string ToastContent
        {
            get => _toastContent;
            set => SetProperty(ref _toastContent, value);
        }

        public ToastDRAVEVIO.ToastType ToastType
        {
            get => _toastType;
            set => SetProperty(ref _toastType, value);
        }

        /// <summary>
        /// The content and type are set before ToastShow, so the toast appears with the new text.
        /// When a toast is already showing, setting ToastShow to true again raises nothing, because
        /// SetProperty ignores equal values.
        /// </summary>
        public void ShowToast(string message, ToastDRAVEVIO.ToastType type)
        {
            ToastContent = message;
            ToastType = type;
            ToastShow = true;
        }

        #endregion

        #region Drawer bound by MasterPage

        public IList<MasterMenuItem> MenuItems { get; }

        /// <summary>
        /// Choosing an item closes the drawer and opens its screen; the selection is not kept,
        /// so the same item can be chosen again.
        /// </summary>
        public MasterMenuItem MasterItemSelected
        {
            // The getter always returns null, so no item stays selected in the bound list.
            get => null;
            set
            {
                // Raised on every set, including null, so the binding rereads the null getter and
                // clears its selection.
                RaisePropertyChanged();
                if (value == null)
                {
                    return;
                }

                SetMenuPresented(false);
                // The item's task starts after the drawer is closed; the setter does not await it.
                value.Open();
            }
        }

        public Command LogoutCommand { get; }

        public Task GotoSiteList()
        {
            // Public, unlike the other drawer actions, so derived view models can call it.
            return NavigationService.NavigateTo<SitesListViewModel>();
        }

        private async Task OpenFavorites()
        {
            // Internal users need a connection for favorites and get an info toast when offline.
            // External users go to their screen without any check.
            if (UserIsInternal)
            {
                if (!IsOnline)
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

        private Task OpenDrafts()
        {
            // Internal and external users have separate drafts screens.
            return UserIsInternal
                ? NavigationService.NavigateTo<DraftsInternalViewModel>()
                : NavigationService.NavigateTo<DraftsViewModel>();
        }

        /// <summary>
        /// The home menu's "Pending registrations" tile is shown to external users only; the
        /// internal variant of the screen (MyActivities.Internal) is opened from here.
        /// </summary>
        private Task OpenPendingRegistrations()
        {
            return UserIsInternal
                ? NavigationService.NavigateTo<PendingRegistrationsInternalViewModel>()
                : NavigationService.NavigateTo<MyActivitiesViewModel>();
        }

        private Task ExecuteLogoutCommand()
        {
            // Logout runs these steps in order. It closes the drawer on the current page and
            // clears the stored session, so the user properties read null. It then resets the
            // static session info and signs out through the platform auth service when one is
            // registered. Last, it replaces the main page with a new stack that starts at the
            // start screen.
            SetMenuPresented(false);
            SettingsService.ClearSession();
            App.JSESSION = new SessionInfo();
            DependencyService.Get<IADAuth>()?.Logout(App.PCA);
            Application.Current.MainPage = NavigationService.Initialize<StartViewModel>();
            return Task.CompletedTask;
        }

        private void SetMenuPresented(bool presented)
        {
            // Does nothing unless the current page is a MasterDetailPage, so drawer commands on
            // other pages are ignored.
            if (NavigationService.GetCurrentPage() is MasterDetailPage page)
            {
                page.IsPresented = presented;
            }
        }

        /// <summary>
        /// An immutable drawer entry: a title and an icon for display, and the action to run when
        /// it is chosen.
        /// </summary>
        public class MasterMenuItem
        {
            public MasterMenuItem(string title, ImageSource iconSource, Func<Task> open)
            {
                Title = title;
                IconSource = iconSource;
                Open = open;
            }

            public string Title { get; }

            public ImageSource IconSource { get; }

            public Func<Task> Open { get; }
        }

        #endregion

        #region Analytics

        public void SendEvent(string eventName)
        {
            // Every event carries a user_type parameter, INTERNAL or EXTERNAL; the ?. skips
            // sending when no analytics service is registered.
            DependencyService.Get<IFirebaseAnalytics>()?.SendEvent(eventName, "user_type", UserIsInternal ? "INTERNAL" : "EXTERNAL");
        }

        public void SendDetailedEvent(string eventId, string value, string userProp, string userData, string paramName = "default")
        {
            // A null eventId falls back to paramName as the event name. For example,
            // SendDetailedEvent(null, ...) with no paramName sends an event named default.
            DependencyService.Get<IFirebaseAnalytics>()?.SendEvent(eventId ?? paramName, paramName, value, userProp, userData);
        }

        #endregion

        #region Navigation hooks

        /// <summary>
        /// Called with the data passed to NavigateTo before the page is bound.
        /// </summary>
        public virtual void Init(object data)
        {
        }

        /// <summary>
        /// Called with the data passed back by the page above when it closes.
        /// </summary>
        public virtual void ReverseInit(object data)
        {
        }

        /// <summary>
        /// Both appearing hooks do nothing here; derived view models override the ones they need.
        /// </summary>
        public virtual void OnAppearing()
        {
        }

        public virtual void OnDisappearing()
        {
        }

        /// <summary>
        /// Called before the page is left; a toast still showing is hidden.
        /// </summary>
        public virtual void Clean()
        {
            ToastShow = false;
        }

        #endregion

        #region Property changes

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values leave the field alone, raise nothing and return false. For example,
            // setting AppBarText to its current text raises no event, which keeps two-way bindings
            // from echoing back.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            // The name comes from CallerMemberName, so a property setter does not need to pass its
            // own name.
            RaisePropertyChanged(propertyName);
            return true;
        }

        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The ?. skips raising when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
