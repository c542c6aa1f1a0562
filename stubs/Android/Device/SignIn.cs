// Stand-in for the Android head's MSAL sign-in (IADAuth; MSAL's broker/browser UI does not exist here): the user types
// an e-mail on the screen, as on the sign-in page, and the sign-in service issues a token for it.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using altavel;
using altavel.Services.Implementations;
using altavel.Services.Interfaces;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

[assembly: Dependency(typeof(Headless.SignIn))]

namespace Headless
{
    public class SignIn : IADAuth
    {
        static readonly HttpClient _http = new HttpClient();

        // The signed-in account, kept on the device as MSAL keeps it in its token cache.
        static string AccountFile => System.IO.Path.Combine(Xamarin.Essentials.StandIn.DataDirectory, "msal-account.txt");

        static string _email
        {
            get => System.IO.File.Exists(AccountFile) ? System.IO.File.ReadAllText(AccountFile) : null;
            set
            {
                if (value == null)
                    System.IO.File.Delete(AccountFile);
                else
                    System.IO.File.WriteAllText(AccountFile, value);
            }
        }

        /// <summary>
        /// _pca is not used: the account comes from the file AuthenticateAsync wrote, and with no
        /// file the same MsalUiRequiredException is thrown that MSAL gives when it has no account.
        /// </summary>
        public async Task<AuthenticationInfo> AcquireTokenSilent(IPublicClientApplication _pca, string[] _scopes)
        {
            var email = _email;
            if (email == null)
                throw new MsalUiRequiredException(MsalError.UserNullError, "No account or login hint was passed to the AcquireTokenSilent call.");
            return new AuthenticationInfo { AccessToken = await RequestToken(email, _scopes) };
        }

        public async Task<AuthenticationInfo> AuthenticateAsync(IPublicClientApplication _pca, string[] _scopes)
        {
            var email = await Device.InvokeOnMainThreadAsync(() =>
                Application.Current.MainPage.DisplayPromptAsync("Sign in", "E-mail address", "Next", "Cancel", "someone@example.com", -1, Keyboard.Email));
            if (string.IsNullOrWhiteSpace(email))
                throw new MsalClientException(MsalError.AuthenticationCanceledError, "User canceled authentication.");
            var token = await RequestToken(email.Trim(), _scopes);
            _email = email.Trim();
            return new AuthenticationInfo { AccessToken = token };
        }

        public Task Logout(IPublicClientApplication _pca)
        {
            _email = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike MSAL, nothing is cached, so every silent call posts to the token endpoint again.
        /// </summary>
        static async Task<string> RequestToken(string email, string[] scopes)
        {
            var url = $"https://login.microsoftonline.com/{App.Tenant}/oauth2/v2.0/token";
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["client_id"] = App.ClientID,
                ["grant_type"] = "password",
                ["username"] = email,
                ["scope"] = string.Join(" ", scopes ?? new string[0]),
            });
            var response = await _http.PostAsync(url, form);
            var body = JObject.Parse(await response.Content.ReadAsStringAsync());
            if (!response.IsSuccessStatusCode)
                throw new MsalServiceException((string)body["error"] ?? "invalid_grant", (string)body["error_description"] ?? response.ReasonPhrase);
            return (string)body["access_token"];
        }
    }
}
