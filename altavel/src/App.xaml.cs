/*
 * Sets up the Xamarin.Forms application object: the constructor fixes the thread culture, fills an
 * Autofac container builder with services, view models and navigation, builds it into the static
 * Container, and starts the first page through the navigation service. The built container is then
 * used to open the local SQLite database, restore or store the interface language, and clear the
 * stored user's cache. Static fields share the container, the MSAL client, the database, session
 * info and sites with the rest of the app. The cache is cleared again whenever the app goes to
 * sleep, and crash reporting starts in OnStart.
 */
using altavel.Data;
using altavel.IO.FileSystem;
using altavel.IO.Sqlite;
using altavel.Services.Implementations;
using altavel.Services.Implementations.Api.Base;
using altavel.Services.Interfaces;
using altavel.ViewModels;
using altavel.ViewModels.Base;

using Autofac;

using Acr.UserDialogs;

using Microsoft.Identity.Client;

using Plugin.ContactService;

using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Contracts;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using altavel.Models;
using System.Collections.Generic;

namespace altavel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// Uses an as-cast, so this is null if Application.Current is not an App.
        /// </summary>
        public static App CurrentApp => Current as App;

        /// <summary>
        /// Stays null until the constructor builds the client from ClientID and Tenant.
        /// </summary>
        public static IPublicClientApplication PCA = null;
        // The app registration's client id is a setting; MSAL needs it to form the redirect URI.
        public static string ClientID = System.Environment.GetEnvironmentVariable("ALTAVEL_CLIENT_ID") ?? "3f2c8a71-5d4e-4b9a-9c1e-7a6b2d0e8f14";
        public static string Tenant = "YOUR_TENANT_ID";

        public static string[] Scopes = { "User.Read" };
        public static string Username = string.Empty;

        /// <summary>
        /// Filled in the constructor; LocalDatabase also creates it on first read if it is still
        /// null.
        /// </summary>
        public static LocalDB LocalDb = null;
        private const string DbName = "App.db3";

        public static ProductDefinition ProductDefinitions = null;

        public static IContainer Container;

        public static List<SiteModel> AllSites { get; set; }
        /// <summary>
        /// Given a fresh SessionInfo in the constructor before the first page is created.
        /// </summary>
        public static SessionInfo JSESSION { get; set; }
        public static bool TestEnvironment { get; set; }
        public static object File;

        public App(ContainerBuilder builder)
        {
            InitializeComponent();

            // Fixes number and date formatting to en-US on this thread whatever the device locale
            // is; the translated UI language is set separately in InitLang.
            System.Globalization.CultureInfo customCulture = new System.Globalization.CultureInfo("en-US");
            System.Threading.Thread.CurrentThread.CurrentCulture = customCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = customCulture;

            // The lambda reads the static field when resolved, not now, so it returns the
            // container that Build assigns below.
            builder.Register(x => Container).As<IContainer>().SingleInstance();
            //register services here
            builder.Register(x => new SettingsService()).As<ISettingsService>().SingleInstance();
            builder.Register(x => new AppData()).As<IAppData>().SingleInstance();
            builder.Register(x => new RestService()).As<IRestService>().SingleInstance();
            builder.Register(x => new PermissionService()).As<IPermissionService>().SingleInstance();

            builder.Register(x => CrossContactService.Current).As<IContactService>().SingleInstance();
            builder.Register(x => UserDialogs.Instance).As<IUserDialogs>().SingleInstance();
            builder.Register(x => PopupNavigation.Instance).As<IPopupNavigation>().SingleInstance();
            // Platform classes, registered by the platform head with DependencyService.
            builder.Register(x => DependencyService.Get<IPhotoPickerService>()).As<IPhotoPickerService>();
            builder.Register(x => DependencyService.Get<IAudio>()).As<IAudio>();
            builder.Register(x => DependencyService.Get<IDownloadService>()).As<IDownloadService>();

            //create the azure ad client
            PCA = PublicClientApplicationBuilder.Create(ClientID).WithTenantId(Tenant).WithIosKeychainSecurityGroup("com.landerex.installedbase").WithRedirectUri("msal" + ClientID + "://auth").Build();

            //register all view models
            builder.RegisterAssemblyTypes(typeof(BasePageViewModel).Assembly)
            .Where(x => x.IsAssignableTo<BasePageViewModel>());

            //register all the services by convention
            builder.RegisterAssemblyTypes(typeof(BaseService).Assembly)
                    .Where(x => x.IsAssignableTo<BaseService>())
                    .AsImplementedInterfaces()
                    .SingleInstance();

            //register the navigation service
            builder.RegisterType<NavigationService>().As<INavigationService>().SingleInstance();

            //build the container
            Container = builder.Build();

            //create nav service and register views / view models
            var navService = Container.Resolve<INavigationService>();
            // Needs the built container to resolve the service, and must run before Initialize
            // asks it for the start page.
            navService.Bind(typeof(App).Assembly, "altavel.ViewModel", "altavel.Views", "ViewModel", "Page");
            JSESSION = new SessionInfo();
            //make the navService start the app with a viewmodel
            MainPage = navService.Initialize<StartViewModel>();

            // Opened only after the container exists and the first page is set.
            LocalDb = new LocalDB(DependencyService.Get<IFileHelper>().GetLocalFilePath(DbName));
            // Language runs before the cache is cleared; both read from the settings service
            // resolved from the built container.
            InitLang();
            ClearCache();
        }

        private void ClearCache()
        {
            ISettingsService settingsService = Container.Resolve<ISettingsService>();

            // When no user session is stored, nothing is cleared.
            var currentUser = settingsService.GetData<Models.UserSession>(PrefNames.UserSessionInfo);
            if (currentUser != null)
            {
                settingsService.ClearCache(currentUser.Email);
            }
        }

        private void InitLang()
        {
            ISettingsService settingsService = Container.Resolve<ISettingsService>();
            // A culture saved on an earlier run is applied as is and nothing is written.
            var data = settingsService.GetData<string>(PrefNames.AppCultureInfo);
            if (data != null)
            {
                Helpers.TranslateExtension.SetCulture(data);
                return;
            }

            // On first run the default culture is applied and saved, so later launches take the
            // branch above.
            var lang = Helpers.TranslateExtension.DefaultCulture.Name;
            Helpers.TranslateExtension.SetCulture(lang);
            settingsService.SaveData(lang, PrefNames.AppCultureInfo);
        }

        /// <summary>
        /// Opens the database on first read if the constructor has not yet done so, and returns the
        /// same instance after that.
        /// </summary>
        public static LocalDB LocalDatabase
        {
            get
            {
                if (LocalDb == null)
                {
                    LocalDb = new LocalDB(DependencyService.Get<IFileHelper>().GetLocalFilePath(DbName));
                }
                return LocalDb;
            }
        }

        /// <summary>
        /// Starts App Center with crash reporting, with one app secret per platform in a single
        /// string.
        /// </summary>
        protected override void OnStart()
        {
            // Handle when your app starts
            AppCenter.Start("ios=YOUR_IOS_APP_SECRET;" + "android=YOUR_ANDROID_APP_SECRET", typeof(Crashes));
        }

        /// <summary>
        /// Clears the stored user's cache each time the app goes to the background, as the
        /// constructor does at launch.
        /// </summary>
        protected override void OnSleep()
        {
            // Handle when your app sleeps
            ClearCache();
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
