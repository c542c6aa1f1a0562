/*
 * Runs the start screen: it restores a saved session on launch, signs the user in, and opens the
 * contact and privacy actions. The constructor starts CheckSession without awaiting it.
 * CheckSession reads the stored UserSession, copies its token into App.JSESSION and, when online,
 * checks it again with GetUserInfo. Login first tries a silent token and falls back to interactive
 * sign-in when MSAL says UI is required. RefreshUserDataAsync then turns the access token into a
 * portal session through the REST service, and GetUserInfo is called last. CheckSession,
 * ReverseInit and login all route the same way: to the menu as the new root when a per-email
 * FirstRun_ preference exists, and otherwise to the privacy page.
 */
namespace altavel.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net.Http;
	using System.Net.Http.Headers;
	using System.Threading.Tasks;
	using Acr.UserDialogs;
	using altavel.Models;
	using altavel.Resources;
	using altavel.Services;
	using altavel.Services.Implementations;
	using altavel.Services.Interfaces;
	using altavel.Services.Interfaces.Api;
	using altavel.ViewModels.Base;
	using Microsoft.Identity.Client;
	using Newtonsoft.Json.Linq;
	using Xamarin.Essentials;
	using Xamarin.Forms;

	/// <summary>
	/// Start view model.
	/// </summary>
	public class StartViewModel : BasePageViewModel
    {
        private readonly IUserDialogs _userDialogsService;
        private readonly ISettingsService _settingsService;
        private readonly IUserService _userService;
        /// <summary>
        /// Dialed by PhoneCall only after the user confirms in ExecuteCallToContactCenterCommand.
        /// The confirmation text holds its own copy of the number, so the two must be changed
        /// together.
        /// </summary>
        private readonly string PhoneNumber = "+15555550100";
        private readonly string _privacyPolicyLink = "https://www.vendor.example/privacy-notices";
        private IRestService _restService;
        private IADAuth _adAuth;
        /// <summary>
        /// Holds the last token result from ExecuteLoginCommand. RefreshUserDataAsync uses this
        /// field's access token when the Graph check does not succeed.
        /// </summary>
        private AuthenticationInfo authResult;
        /// <summary>
        /// Starts true so the busy indicator shows while CheckSession runs. CheckSession sets it
        /// false only when no session is stored or when the server returns no user.
        /// </summary>
        private bool _indicatorVisibility = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:altavel.ViewModels.StartViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">Navigation service.</param>
        /// <param name="userDialogsService">User dialogs service.</param>
        /// <param name="settingsService">Settings service.</param>
        /// <param name="userService">User service.</param>
        /// <param name="restService">RestService</param>
        public StartViewModel(INavigationService navigationService,
			IUserDialogs userDialogsService,
			ISettingsService settingsService,
            IUserService userService,
            IRestService restService,
            ISiteService siteService)
			: base(navigationService, settingsService)
        {
            _userDialogsService = userDialogsService;
            _settingsService = settingsService;
            _userService = userService;
            LoginCommand = new Command(async () => await ExecuteLoginCommand());
            OpenPrivacyPolicyCommand = new Command(async () => await ExecuteOpenPrivacyPolicyCommand());
            CallToContactCenterCommand = new Command(async () => await ExecuteCallToContactCenterCommand());
            SelectContactCenterCommand = new Command(async () => await ExecuteSelectContactCenterCommand());
            _restService = restService;
            // Resolved from the platform DependencyService rather than injected, so each platform
            // project needs an IADAuth implementation registered.
            _adAuth = DependencyService.Get<IADAuth>();
            // Not awaited, so the constructor returns at once and any navigation CheckSession
            // decides on happens later, on the main thread.
            CheckSession();
        }

        private async Task ExecuteSelectContactCenterCommand()
        {
            await Browser.OpenAsync(new Uri("https://www.vendor.example/contact-us/Customer-Connect-Center"), BrowserLaunchMode.SystemPreferred);
        }


        private async Task ExecuteCallToContactCenterCommand()
        {
            // The call is placed only when the user picks the Yes answer.
            bool result = await UINotificationService.DisplayQuestion(AppResources.ConfirmText,
                                                                      AppResources.AreYouSureCallText + " +1 555 555 0100",
                                                                      AppResources.YesText,
                                                                      AppResources.NoText);

            if (result)
            {
                PhoneCall(PhoneNumber);
            }
        }

        private async Task ExecuteOpenPrivacyPolicyCommand()
        {
            await Browser.OpenAsync(_privacyPolicyLink, new BrowserLaunchOptions
                                                        {
                                                            LaunchMode = BrowserLaunchMode.SystemPreferred,
                                                            TitleMode = BrowserTitleMode.Show
                                                        })
            ;
        }

        /// <summary>
        /// Every exception from the dialer is caught and ignored, whether the number is null or
        /// blank, the feature is unsupported or anything else fails. A failed call therefore shows
        /// nothing to the user.
        /// </summary>
        public void PhoneCall(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (ArgumentNullException)
            {
                // Number was null or white space
            }
            catch (FeatureNotSupportedException)
            {
                // Phone Dialer is not supported on this device.
            }
            catch (Exception)
            {
                // Other error has occurred.
            }
        }

        /// <summary>
        /// Check session.
        /// </summary>
        /// <returns>The session.</returns>
        private async Task CheckSession()
        {
            IndicatorVisibility = true;
            // A null result means no session was ever saved or it was cleared. In that case the
            // indicator is hidden and the login UI stays.
            var user = _settingsService.GetData<UserSession>(PrefNames.UserSessionInfo);

            if (user != null)
            {
                // Restores the stored session token into the app-wide static before any server
                // check, so later API calls reuse it.
                App.JSESSION = user.JSessionToken;
            }
            else
            {
                IndicatorVisibility = false;
                return;
            }

            await SetEnviroment();

            // When offline, the stored session is trusted without asking the server, and routing
            // goes straight on.
            if (!IsOnline)
            {
                // Navigation is marshalled to the main thread because this method runs on after
                // awaits and may no longer be on the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The FirstRun_ key is per email. When it is present the menu becomes the root
                    // page; when it is absent the privacy page is pushed, with the email as its
                    // data.
                    if (Preferences.ContainsKey($"FirstRun_{user.Email}"))
                    {
                        Application.Current.MainPage = NavigationService.Initialize<MenuViewModel>();
                    }
                    else
                    {
                        NavigationService.NavigateTo<PrivacyViewModel>(user.Email);
                    }
                });
                return;
            }

            // When online, the server checks the restored session again.
            var navUser = await _userService.GetUserInfo();

            if (navUser == null)
            {
                IndicatorVisibility = false;
                // With no user returned, the stored session is cleared, so the next launch starts
                // at login.
                _settingsService.ClearSession();
                return;
            }

            // Only an authenticated result replaces the stored session. The routing below still
            // uses the email from the session read earlier.
            if (navUser.Authenticated)
            {
                _settingsService.SaveData(navUser, PrefNames.UserSessionInfo);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (Preferences.ContainsKey($"FirstRun_{user.Email}"))
                    {
                        Application.Current.MainPage = NavigationService.Initialize<MenuViewModel>();
                    }
                    else
                    {
                        NavigationService.NavigateTo<PrivacyViewModel>(user.Email);
                    }
                });
            }
            
        }

        /// <summary>
        /// Called when reverse initialized.
        /// </summary>
        /// <param name="data">Data.</param>
        public override void ReverseInit(object data)
        {
            base.ReverseInit(data);

            // Reacts only to a bool passed back from a page. Any other payload is ignored, and
            // false does nothing.
            if (!(data is bool))
            {
                return;
            }

            if ((bool)data)
            {
                // Needs a session already saved under UserSessionInfo, because its email selects
                // the route.
                var user = _settingsService.GetData<UserSession>(PrefNames.UserSessionInfo);

                if (Preferences.ContainsKey($"FirstRun_{user.Email}"))
                {
                    Application.Current.MainPage = NavigationService.Initialize<MenuViewModel>();
                }
                else
                {
                    NavigationService.NavigateTo<PrivacyViewModel>(user.Email);
                }
            }
        }

        /// <summary>
        /// Uses the same silent-then-interactive token flow as login, but shows no loading dialog
        /// and does not fetch user info. Any failure in the interactive branch is swallowed.
        /// </summary>
        public async Task SignInAsync()
        {
            IEnumerable<IAccount> accounts = await App.PCA.GetAccountsAsync();
            AuthenticationInfo authResult;
            try
            {
                IAccount firstAccount = accounts.FirstOrDefault();

                // MSAL raises MsalUiRequiredException when no cached token can be used silently,
                // which sends control to the interactive branch.
                authResult = await _adAuth.AcquireTokenSilent(App.PCA, App.Scopes);

                // ConfigureAwait(false) lets the rest of the method continue off the captured
                // context.
                await RefreshUserDataAsync(authResult.AccessToken).ConfigureAwait(false);
            }
            catch (MsalUiRequiredException)
            {
                try {
                    authResult = await _adAuth.AuthenticateAsync(App.PCA, App.Scopes);
                    // In this branch the portal session is requested once directly and again
                    // inside RefreshUserDataAsync.
                    await _restService.GetJsessionId(20000, authResult.AccessToken);
                    await RefreshUserDataAsync(authResult.AccessToken);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Calls the Microsoft Graph /me endpoint with the token as a bearer, to check it. On
        /// success the same token goes to GetJsessionId. On failure the token stored in the
        /// authResult field is used instead.
        /// </summary>
        public async Task RefreshUserDataAsync(string token)
        {
            HttpClient client = new HttpClient();
            HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, "https://graph.microsoft.com/v1.0/me");
            message.Headers.Authorization = new AuthenticationHeaderValue("bearer", token);
            HttpResponseMessage response = await client.SendAsync(message);
            string responseString = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
            {
                JObject user = JObject.Parse(responseString);
                // The token works, so it is exchanged for the portal session that GetUserInfo
                // needs.
                await _restService.GetJsessionId(20000, token);
            }
            else
            {
                await _restService.GetJsessionId(20000, authResult.AccessToken);
            }
        }

        /// <summary>
        /// Executes the login command.
        /// </summary>
        /// <returns>The login command.</returns>
        private async Task ExecuteLoginCommand()
        {
            // Without connectivity the user sees an alert and no sign-in is tried.
            if (!IsOnline)
            {
                _userDialogsService.Alert(AppResources.NoInternetText, AppResources.ConnectionProblemText, "Ok");
                return;
            }

            // The loading dialog lasts until the using block ends. It covers token acquisition,
            // the session exchange and the user-info request.
            using (_userDialogsService.Loading(AppResources.PleaseWaitText))
            {
                IEnumerable<IAccount> accounts = await App.PCA.GetAccountsAsync();
                try
                {
                    IAccount firstAccount = accounts.FirstOrDefault();

                    authResult = await _adAuth.AcquireTokenSilent(App.PCA, App.Scopes);

                    await RefreshUserDataAsync(authResult.AccessToken).ConfigureAwait(false);
                }
                catch (MsalUiRequiredException)
                {
                    try
                    {
                        // On iOS versions below 13, a loading dialog is created and disposed at
                        // once before the interactive sign-in prompt opens.
                        if (DeviceInfo.Version < Version.Parse("13.0") && Device.RuntimePlatform == "iOS")
                        {
                            _userDialogsService.Loading(AppResources.PleaseWaitText).Dispose();
                        }
                        authResult = await _adAuth.AuthenticateAsync(App.PCA, App.Scopes);
                        await RefreshUserDataAsync(authResult.AccessToken);
                    }
                    catch (Exception)
                    {
                        // If interactive sign-in fails, the loading call is made and disposed
                        // again. Execution still goes on to the analytics event and GetUserInfo.
                        _userDialogsService.Loading(AppResources.PleaseWaitText).Dispose();
                    }
                }

                // The analytics event is sent whatever the sign-in outcome was.
                SendEvent(nameof(ExecuteLoginCommand));
                try
                {
					// GetUserInfo depends on the portal session set up by GetJsessionId above.
					// Exceptions in this block are caught and ignored.
					var user = await _userService.GetUserInfo();
                    if (user == null)
                    {
                        _userDialogsService.Alert(AppResources.ConnectionIssueText, AppResources.ServerConnectionProblemText, "Ok");                        
                    }

                    // An authenticated user is saved as the session first, then SetEnviroment
                    // runs, then routing happens on the main thread.
                    if (user.Authenticated)
                    {
                        _settingsService.SaveData(user, PrefNames.UserSessionInfo);                       

						await SetEnviroment();

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Routing here is keyed by the freshly returned user's email, not a
                            // stored one.
                            if (Preferences.ContainsKey($"FirstRun_{user.Email}"))
                            {
                                Application.Current.MainPage = NavigationService.Initialize<MenuViewModel>();
                            }
                            else
                            {
                                NavigationService.NavigateTo<PrivacyViewModel>(user.Email);
                            }
                        });
                    }
                }
                catch (Exception)
                {
                   
                }
            }
        }

        #region BINDING PROPERTIES

        /// <summary>
        /// Gets or sets the indicator visibility.
        /// </summary>
        /// <value>The indicator visibility.</value>
        public bool IndicatorVisibility
        {
			get 
			{
				return _indicatorVisibility;
			}
			set
			{
				SetProperty(ref _indicatorVisibility, value);
			}
        }

        /// <summary>
        /// The four commands are bound from the view and created in the constructor, each wrapping
        /// its async handler.
        /// </summary>
        public Command LoginCommand { get; set; }

        public Command OpenPrivacyPolicyCommand { get; set; }

        public Command CallToContactCenterCommand { get; set; }

        public Command SelectContactCenterCommand { get; set; }

        #endregion BINDING PROPERTIES
    }
}
