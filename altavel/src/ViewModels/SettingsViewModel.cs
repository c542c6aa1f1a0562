/*
 * Backs the app info and settings screen. It edits the phone, name and surname stored per user
 * email, the app language and the test-environment switch, and it shows the app version and build.
 * It also opens the manual and EULA downloads, the privacy policy, the license page and the
 * contact center. Init first fills the language list from TranslateExtension, then loads the
 * profile and selects the saved language after a short delay. Setting SelectedLanguage applies the
 * culture and saves it, which is how the choice persists between runs. Commands are created once
 * in the constructor and delegate to private Execute methods.
 */
using Acr.UserDialogs;
using altavel.Enums;
using altavel.Helpers;
using altavel.Resources;
using altavel.Services;
using altavel.Services.Implementations;
using altavel.Services.Implementations.Api;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using altavel.ViewModels.Popups;
using altavel.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using altavel.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Document = altavel.Models.Api.Site.Output.DocumentOutput.Document;

namespace altavel.ViewModels
{
    public class SettingsViewModel : BasePageViewModel
    {
        #region Constants

        /// <summary>
        /// DownloadManual chooses between the two manual addresses by UserIsInternal.
        /// </summary>
        private const string EXTERNAL_MANUAL_URL = "http://library.example/Download.aspx?DocumentID=9AKK107680A5023&LanguageCode=en&DocumentPartId=&Action=LaunchDirect";
        private const string INTERNAL_MANUAL_URL = "http://library.example/Download.aspx?DocumentID=9AKK107680A5022&LanguageCode=en&DocumentPartId=&Action=LaunchDirect";
        private const string EULA_URL = "http://library.example/Download.aspx?DocumentID=9AKK107680A5802&LanguageCode=en&DocumentPartId=&Action=LaunchDirect";
        #endregion

        #region Private fields

        private readonly ISettingsService _settingsService;
        private readonly IAppData _appData;
        private readonly IPermissionService _permissionService;
        private readonly IDownloadService _downloadService;
        private readonly IUserDialogs _userDialogs;
        private readonly IRestService _restService;

        private string _phone;
        private string _name;
        private string _surname;
        private string _appVersion;
        private string _appBuild;
        private bool _isTestEnvSetter;

        private IList<CultureInfo> _availableLanguages;
        private string _selectedLanguage;

        private readonly string _privacyPolicyLink = "https://www.company.example/privacy-notices";

        /// <summary>
        /// Delay in milliseconds. InitLang waits this long before selecting the saved language, and
        /// InitUserSettings waits it after loading the profile.
        /// </summary>
        private const int PickerInitDelay = 1000;
        #endregion

        public SettingsViewModel(INavigationService navigationService,
            ISettingsService settingsService, 
            IAppData appData,
            IUserDialogs userDialogs,
            IPermissionService permissionService,
            IDownloadService downloadService,
            IRestService restService) : base(navigationService, settingsService)
        {
            _settingsService = settingsService;
            _appData = appData;
            _permissionService = permissionService;
            _downloadService = downloadService;
            _userDialogs = userDialogs;
            _restService = restService;

            ScreenNameAnalytics = "App info";
            AppBarText = AppResources.AppInfoText;

            SaveSettingsCommand = new Command(async () => await ExecuteSaveSettingsCommand());
            SelectCountryCommand = new Command(() => ExecuteSelectCountryCommand());
            OpenManualCommand = new Command(async () => await ExecuteOpenManualCommand());
            OpenPrivacyPolicyCommand = new Command(async () => await ExecuteOpenPrivacyPolicyCommand());
            OpenEULACommand = new Command(async () => await ExecuteOpenEULACommand());
            OpenLicensCommand = new Command(async () => await ExecuteOpenLicensCommand());

            CallToContactCenterCommand = new Command(async () => await ExecuteCallToContactCenterCommand());
            SelectContactCenterCommand = new Command(async () => await ExecuteSelectContactCenterCommand());
        }

        private async Task ExecuteSelectContactCenterCommand()
        {
            await Browser.OpenAsync("https://www.company.example/contact-us/Customer-Connect-Center");
        }

        /// <summary>
        /// The number is dialed only if the user answers Yes to the confirmation question.
        /// </summary>
        private async Task ExecuteCallToContactCenterCommand()
        {
            if (await UINotificationService.DisplayQuestion(AppResources.ConfirmText, AppResources.AreYouSureCallText + " +48 12 000 00 00", AppResources.YesText, AppResources.NoText))
            {
                PhoneCall("+48120000000");
            }
        }

        private async Task ExecuteOpenPrivacyPolicyCommand()
        {
            await Browser.OpenAsync(_privacyPolicyLink, new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Show
            });
        }

        /// <summary>
        /// Starts DownloadManual without awaiting it.
        /// </summary>
        private async Task ExecuteOpenManualCommand()
        {
            DownloadManual();
        }

        private async Task ExecuteOpenEULACommand()
        {
            await DownloadEULA();
        }

        private async Task ExecuteOpenLicensCommand()
        {
            await NavigationService.NavigateTo<LicenseViewModel>();
        }
        /// <summary>
        /// LangsPickerInit must run first because InitLang and the SelectedLanguage setter both
        /// search _availableLanguages. InitUserSettings and InitLang are started without awaiting,
        /// so Init returns before the profile fields and the selected language are set.
        /// </summary>
        public override void Init(object data)
        {
            base.Init(data);

            LangsPickerInit();
            InitUserSettings();
            InitLang();
            AppVersion = _appData.AppVersion();
            AppBuild = _appData.AppBuildNumber();
        }

        private void ExecuteSelectCountryCommand()
        {
            NavigationService.PushPopup<SelectCountryPopupViewModel>();
        }

        /// <summary>
        /// Each value is read under the current UserEmail, the same key ExecuteSaveSettingsCommand
        /// writes with.
        /// </summary>
        private async Task InitUserSettings()
        {
            Phone = _settingsService.GetData<string>(PrefNames.UserSettings_Phone, UserEmail);
            Name = _settingsService.GetData<string>(PrefNames.UserSettings_Name, UserEmail);
            Surname = _settingsService.GetData<string>(PrefNames.UserSettings_Surname, UserEmail);
            await Task.Delay(PickerInitDelay);
        }

        /// <summary>
        /// Called from IsTestEnvSetter whenever the environment switch changes.
        /// </summary>
        private async Task RefreshJssesionID()
        {
            await _restService.RefreshJssesionID();
        }

        private void LangsPickerInit()
        {
            _availableLanguages = TranslateExtension.AvailableLanguages;
            // The picker shows native names, and SelectedLanguage maps a chosen name back to its
            // CultureInfo. For example, "Deutsch" maps to the culture whose Name is then saved.
            LangNativeNames = _availableLanguages.Select(x => x.NativeName).ToList();
        }

        /// <summary>
        /// After the delay, the saved culture name is matched against CultureInfo.Name, and its
        /// native name is assigned to SelectedLanguage. Through the setter, that culture is applied
        /// and saved again.
        /// </summary>
        private async Task InitLang()
        {
            await Task.Delay(PickerInitDelay);
            var currentLang = _settingsService.GetData<string>(PrefNames.AppCultureInfo, "");
            if (currentLang != null)
            {
                var culture = _availableLanguages.FirstOrDefault(x => x.Name == currentLang);
                SelectedLanguage = culture.NativeName;
            }
        }

        /// <summary>
        /// Saves the three profile fields under the user's email, then logs an analytics event and
        /// shows a success toast. The language is not saved here, because it is saved as soon as it
        /// is selected.
        /// </summary>
        private async Task ExecuteSaveSettingsCommand()
        {
            _settingsService.SaveData(Phone, PrefNames.UserSettings_Phone, UserEmail);
            _settingsService.SaveData(Name, PrefNames.UserSettings_Name, UserEmail);
            _settingsService.SaveData(Surname, PrefNames.UserSettings_Surname, UserEmail);

            SendEvent("ExecuteSaveSettingsCommand");
            ShowToast("User settings saved.", ToastDRAVEVIO.ToastType.Success);
        }

        /// <summary>
        /// Switches translations to the given culture and stores its name under AppCultureInfo,
        /// where InitLang finds it on the next visit.
        /// </summary>
        private void SetCulture(string langName)
        {
            TranslateExtension.SetCulture(langName);
            _settingsService.SaveData(langName, PrefNames.AppCultureInfo);
        }

        /// <summary>
        /// If PhoneDialer.Open throws, for example on a device that cannot place calls, the message
        /// is only written to the console.
        /// </summary>
        public void PhoneCall(string number)
        {
            try { PhoneDialer.Open(number); }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }

        /// <summary>
        /// Returns early without storage permission. The Id and file name depend on UserIsInternal.
        /// The file is downloaded under the loading dialog, its local path is kept on a local
        /// Document object, and an analytics event follows.
        /// </summary>
        public async Task DownloadManual()
        {
            if (!await _permissionService.VerifyStoragePermission())
            {
                return;
            }

            Models.Api.Site.Output.DocumentOutput.Document currentManualData = new Models.Api.Site.Output.DocumentOutput.Document();
            if (UserIsInternal)
            {
                currentManualData.Id = "MANUAL_INTERNAL";
                currentManualData.Name = "manual_internal.pdf";
            }
            else
            {
                currentManualData.Id = "MANUAL_EXTERNAL";
                currentManualData.Name = "manual_external.pdf";
            }

            using (this._userDialogs.Loading(AppResources.LoadingText))
            {
                var url = UserIsInternal ? INTERNAL_MANUAL_URL : EXTERNAL_MANUAL_URL;

                currentManualData.Name = currentManualData.Name.Replace(" ", string.Empty);
                currentManualData.Path = await _downloadService.DownloadFile(url, currentManualData.Name, null);
                
                SendDetailedEvent("help", "MANUAL", "user_type", UserIsInternal ? "INTERNAL" : "EXTERNAL", "default");
            }
        }

        /// <summary>
        /// Follows the same steps as DownloadManual with a fixed EULA address and file name, but
        /// logs an attachment-download event instead.
        /// </summary>
        public async Task DownloadEULA()
        {
            if (!await _permissionService.VerifyStoragePermission())
            {
                return;
            }

            var document = new Document();

            document.Id = "EULA";
            document.Name = "eula.pdf";
           
            using (this._userDialogs.Loading("Loading..."))
            {
                var url = EULA_URL;
                document.Name = document.Name.Replace(" ", string.Empty);
                document.Path = await _downloadService.DownloadFile(url, document.Name, null);
                SendDetailedEvent("attachments_downloaded", "DOCUMENT", "user_type", UserIsInternal ? "INTERNAL" : "EXTERNAL", "default");
            }
        }


        #region Properties

        public string Phone
        {
            get => _phone;
            set => SetProperty(ref _phone, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Surname
        {
            get => _surname;
            set => SetProperty(ref _surname, value);
        }

        public string SelectedLanguage
        {
            get
            {
                return _selectedLanguage;
            }
            // Raises the change before applying the culture, so the picker updates even if the
            // lookup fails. A null value only clears the selection and leaves the culture
            // unchanged.
            set
            {
                _selectedLanguage = value;
                RaisePropertyChanged("SelectedLanguage");
                if (value != null)
                {
                    var culture = _availableLanguages.FirstOrDefault(x => x.NativeName == _selectedLanguage);
                    SetCulture(culture.Name);
                }
            }
        }

        /// <summary>
        /// Reads and writes the base class's IsTestEnv. The session is refreshed only when the
        /// value actually changes. PropertyChanged is raised every time, so the switch re-reads the
        /// current value even when nothing changed.
        /// </summary>
        public bool IsTestEnvSetter
        {
            get
            {
                return IsTestEnv;
            }
            set
            {
                if(IsTestEnv != value)
                {
                    _isTestEnvSetter = value;
                    IsTestEnv = value;
                    RefreshJssesionID();
                }

                RaisePropertyChanged("IsTestEnvSetter");
            }
        }

        /// <summary>
        /// The getter adds a "Version: " prefix to the stored text. For example, setting "1.4"
        /// reads back as "Version: 1.4", so the getter's value should not be assigned back.
        /// </summary>
        public string AppVersion
        {
            get => "Version: " + _appVersion;
            set => SetProperty(ref _appVersion, value);
        }

        public string AppBuild
        {
            // The getter adds a "Build: " prefix to the stored build number in the same way
            // AppVersion adds its prefix.
            get => "Build: " + _appBuild;
            set => SetProperty(ref _appBuild, value);
        }

        /// <summary>
        /// The languages the picker offers, by their own names.
        /// </summary>
        public IList<string> LangNativeNames { get; private set; }

        public Command SaveSettingsCommand { get; set; }
        public Command SelectCountryCommand { get; set; }
        public Command OpenManualCommand { get; set; }

        public Command OpenPrivacyPolicyCommand { get; set; }
        public Command OpenEULACommand { get; set; }
        public Command OpenLicensCommand { get; set; }
        public Command CallToContactCenterCommand { get; set; }
        public Command SelectContactCenterCommand { get; set; }

        #endregion
    }
}
