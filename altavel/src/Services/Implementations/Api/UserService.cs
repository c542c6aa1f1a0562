/*
 * Fetches and shapes user data through the injected IRestService. GetUserDetails and
 * AddUserExternal call API routes and deserialize the returned object, and they return null when
 * there is no object or it cannot be parsed. GetUserInfo loads the portal's global-variables page,
 * cuts a JSON profile out of it and builds a UserSession from it, calling GetUserDetails for the
 * name fields when the profile lacks them. Each session takes whatever App.JSESSION holds at that
 * moment.
 */
using System;
using System.Net.Http;using Newtonsoft.Json;
using System.Threading.Tasks;
using altavel.Models;
using altavel.Models.Api.User.Output;
using altavel.Models.Cloud;
using altavel.Services.Implementations.Api.Base;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using Newtonsoft.Json.Linq;

namespace altavel.Services.Implementations.Api
{
    public class UserService : BaseService, IUserService
    {
        readonly IRestService _restService;

        public UserService(IRestService restService)
        {
            _restService = restService;
        }

        public async Task<UserDetailsOutput> GetUserDetails(string userEmailToCheck)
        {
            var response = await _restService.GetResponse<object>("myib-route?url=/User.svc/details/" + userEmailToCheck, 20000, true, "",
                false,
                false,
                false);

            // A "T&C" response message is checked before the body and becomes an output with only
            // StatusText set, so callers see that status even when a body also came back.
            if (response?.HttpResponse != null && response.HttpResponse.ResponseMsg == "T&C")
            {
                return new UserDetailsOutput
                {
                    StatusText = "T&C"
                };
            }
            if (response != null && response.Object != null)
            {
                try
                {
                    // The object is turned back into text and parsed again as UserDetailsOutput; a
                    // parse failure gives null, the same as a missing object.
                    return JsonConvert.DeserializeObject<UserDetailsOutput>(response.Object.ToString());
                }
                catch (Exception e)
                {
                    return null;
                }
            }

            return null;
        }

        public async Task<UserCreateExternalOutput> AddUserExternal(string email)
        {
            FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("email", email),
            });

            var response = await _restService.PostResponse<UserCreateExternalOutput>("User/CreateExternalUser", 10000, true, content,
                false,
                false,
                false);

            // Although the post is typed as UserCreateExternalOutput, the result is still turned
            // into text with ToString and parsed again. If that text is not JSON for this type,
            // the catch returns null.
            if (response != null && response.Object != null)
            {
                try
                {
                    return JsonConvert.DeserializeObject<UserCreateExternalOutput>(response.Object.ToString());
                }
                catch (Exception e)
                {
                    return null;
                }
            }

            return null;
        }

        public async Task<UserSession> GetUserInfo()
        {
            // App.TestEnvironment picks the stage or live portal host; the path is the same for
            // both.
            var url = (App.TestEnvironment ? "https://stage.portal.example/" : "https://portal.example/") + "mvc/user/getCurrentUserGlobalVariables";
            string response = await _restService.GetUserResponse(url, 10000);

            if (string.IsNullOrEmpty(response))
            {
                return null;
            }
            try
            {
                // The profile is read from text of the form "myDravevioUserProfile = {...};" by
                // skipping the key and dropping the last two characters. For example, "x
                // myDravevioUserProfile = {"a":1};\n" leaves {"a":1}. Any failure to find or parse
                // it ends in the catch, which returns null.
                string startKey = "myDravevioUserProfile = ";
                int startIndex = response.IndexOf(startKey, StringComparison.Ordinal);
                string remainedHtmlValue = response.Substring(startIndex + startKey.Length);
                string userString = remainedHtmlValue.Remove(remainedHtmlValue.Length - 2);

                var user = JsonConvert.DeserializeObject<UserOutput>(userString);

                // An unauthenticated profile gives no session.
                if (!user.Authenticated)
                {
                    return null;
                }
                // When either name is empty, the names, country and internal flag come from
                // GetUserDetails, looked up by the profile's UserName.
                if (string.IsNullOrEmpty(user.Name) || string.IsNullOrEmpty(user.LastName))
                {
                    var userDetails = await GetUserDetails(user.UserName);
                    // Both branches build the same session except for Email: an ERROR status keeps
                    // the profile's UserName, and any other status uses the details' Email.
                    if (userDetails.ResponseStatus == UserDetailsOutput.Status.ERROR)
                    {
                        return new UserSession
                        {
                            Email = user.UserName,
                            JSessionToken = App.JSESSION,
                            LastName = userDetails.User.LastName,
                            Name = userDetails.User.FirstName,
                            Authenticated = user.Authenticated,
                            PhoneNumber = user.Telephone,
                            CountryCode = userDetails.User.CountryCode,
                            IsInternal = !userDetails.User.IsExternal
                        };
                    }

                    return new UserSession
                    {
                        Email = userDetails.User.Email,
                        JSessionToken = App.JSESSION,
                        LastName = userDetails.User.LastName,
                        Name = userDetails.User.FirstName,
                        Authenticated = user.Authenticated,
                        PhoneNumber = user.Telephone,
                        CountryCode = userDetails.User.CountryCode,
                        IsInternal = !userDetails.User.IsExternal
                    };
                }

                // With both names present the profile alone fills the session, and IsInternal
                // comes from its Internal flag rather than from an inverted IsExternal.
                return new UserSession
                {
                    Email = user.UserName,
                    JSessionToken = App.JSESSION,
                    LastName = user.LastName,
                    Name = user.Name,
                    Authenticated = user.Authenticated,
                    PhoneNumber = user.Telephone,
                    CountryCode = user.CountryCode,
                    IsInternal = user.Internal
                };
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
}
