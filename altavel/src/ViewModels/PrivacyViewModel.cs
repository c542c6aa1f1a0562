/*
 * Shows the terms document and offers a next button whose enabled state and style follow a toggle.
 * Building the view model logs out through the platform IADAuth service. Init keeps the user mail
 * and refreshes the embedded document binding. Pressing next stores a first-run flag keyed by that
 * mail and replaces the main page with the menu, while the terms command downloads the same
 * document after a storage permission check.
 */
using altavel.Models.Api.Site.Output;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace altavel.ViewModels
{
    public class PrivacyViewModel : BasePageViewModel
    {
        private INavigationService _navigationService;
        private ISettingsService _settingsService;
        private readonly IPermissionService _permissionService;
        private readonly IDownloadService _downloadService;
        private readonly IUserDialogs _userDialogs;

        private string _userMail;

        /// <summary>
        /// Source of the terms document downloaded by DownloadPrivacy.
        /// </summary>
        private const string PRIVACY_URL = "https://library.example/public/7443847a2d7c43dcbaedd81bcf2b7047/Customer%20Connect%20Portal%20-%20User%20Terms%20and%20Conditionsm%2020200629.pdf";

        public PrivacyViewModel(INavigationService navigationService, ISettingsService settingsService,
            IUserDialogs userDialogs, IPermissionService permissionService, IDownloadService downloadService) : base(navigationService, settingsService)
        {
            _navigationService = navigationService;
            _settingsService = settingsService;
            _permissionService = permissionService;
            _downloadService = downloadService;
            _userDialogs = userDialogs;
            NextButtonCommand = new Command(async () => await ExecuteNextButtonCommand());
            OpenTermsCommand = new Command(async () => await DownloadPrivacy());

            // Runs on every construction, before Init.
            DependencyService.Get<Services.Interfaces.IADAuth>().Logout(App.PCA);
        }

        public override void Init(object data)
        {
            base.Init(data);
            // Data that is not a string gives null, and the first-run key then becomes "FirstRun_"
            // with nothing after it.
            _userMail = data as string;
            // Raised on the main thread so a bound view reloads EulaContentPage after Init.
            Device.BeginInvokeOnMainThread(async () =>
            {
                RaisePropertyChanged("EulaContentPage");
            });
        }

        private bool _isToggled;

        /// <summary>
        /// Picks one of two app-level styles by IsButtonEnable; a missing key or a resource of
        /// another type yields null through the as cast.
        /// </summary>
        public Style ButtonStyle
        {
            get
            {
                if (!IsButtonEnable)
                    return App.CurrentApp.Resources["DisableButtonStyle"] as Style;
                else return App.CurrentApp.Resources["BlueImageButtonStyle"] as Style;
            }
        }
        public bool IsButtonEnable => IsToggled;
        /// <summary>
        /// The setter also raises changes for IsButtonEnable and ButtonStyle, because both derive
        /// from this value and have no setters of their own.
        /// </summary>
        public bool IsToggled
        {
            get { return _isToggled; }
            set
            {
                _isToggled = value;
                RaisePropertyChanged("IsToggled");
                RaisePropertyChanged("IsButtonEnable");
                RaisePropertyChanged("ButtonStyle");
            }
        }

        #region Methods


        private async Task ExecuteNextButtonCommand()
        {
            SendEvent("ExecuteNextButtonCommand");
            // A mail value M gives the key FirstRun_M, so the flag is stored per user.
            var key = $"FirstRun_{_userMail}";
            _settingsService.SaveData(true, key);
            // Assigning MainPage replaces the whole current page hierarchy instead of pushing onto
            // it.
            Application.Current.MainPage = _navigationService.Initialize<MenuViewModel>();
        }

        /// <summary>
        /// Returns silently when storage permission is missing. Otherwise it downloads the terms
        /// document under a fixed file name behind a loading dialog, then logs a help event
        /// labelled INTERNAL or EXTERNAL from UserIsInternal.
        /// </summary>
        public async Task DownloadPrivacy()
        {
            if (!await _permissionService.VerifyStoragePermission())
            {
                return;
            }

            var document = new DocumentOutput.Document();
            document.Id = "PRIVACY_DOC";
            document.Name = "privacy_doc.pdf";

            using (_userDialogs.Loading(AppResources.LoadingText))
            {
                var pathToFile = PRIVACY_URL;
                // The fixed name has no spaces, so this leaves it unchanged.
                document.Name = document.Name.Replace(" ", string.Empty);
                document.Path = await _downloadService.DownloadFile(pathToFile, document.Name);

                SendDetailedEvent("help", "PRIVACY", "user_type", UserIsInternal ? "INTERNAL" : "EXTERNAL", "default");
            }
        }
        #endregion

        #region Field

        public Command NextButtonCommand { get; set; }
        public Command OpenTermsCommand { get; set; }

        /// <summary>
        /// A document-viewer address that embeds the same terms document as PRIVACY_URL, so the
        /// page can show it inline.
        /// </summary>
        public string EulaContentPage
        {
            get
            {
                return "https://docs.google.com/gview?embedded=true&url=https://library.example/public/7443847a2d7c43dcbaedd81bcf2b7047/Customer%20Connect%20Portal%20-%20User%20Terms%20and%20Conditionsm%2020200629.pdf";
            }
        }

        #endregion
    }
}
