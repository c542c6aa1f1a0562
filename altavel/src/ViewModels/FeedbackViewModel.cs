/*
 * Collects free-text feedback from the page and posts it to the feedback service, together with
 * the user's contact fields and details of the device. The constructor wires SendFeedbackCommand
 * to ExecuteSendFeedbackCommand. That method checks that there is text and a connection, loads the
 * user session, builds a SendFeedbackInput.FeedbackData body and sends it. Each service await runs
 * inside its own loading dialog. A zero status shows an alert, logs an analytics event and
 * navigates back; any other outcome shows a warning toast and leaves the page open with the text
 * still bound.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using altavel.Controls;
using altavel.Models;
using altavel.Models.Api.Feedback.Input;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace altavel.ViewModels
{
    public class FeedbackViewModel : BasePageViewModel
    {

        private readonly IUserService _userService;
        private readonly IFeedbackService _feedbackService;
        private readonly IUserDialogs _userDialogs;

        private string _contentValue;

        public FeedbackViewModel(
            INavigationService navigationService,
            ISettingsService settingsService,
            IUserService userService,
            IFeedbackService feedbackService,
            IUserDialogs userDialogs)
            : base(navigationService, settingsService)
        {
            ScreenNameAnalytics = "Feedback";
            AppBarText = AppResources.FeedbackText;

            _userService = userService;
            _feedbackService = feedbackService;
            _userDialogs = userDialogs;

            // Command takes a plain Action, so this lambda is async void;
            // ExecuteSendFeedbackCommand reports every outcome itself through toasts and alerts.
            SendFeedbackCommand = new Command(async () => await ExecuteSendFeedbackCommand());
        }

        /// <summary>
        /// CMD Send feedback
        /// </summary>
        /// <returns></returns>
        private async Task ExecuteSendFeedbackCommand()
        {
            //Check if the content is empty send a warning
            if (string.IsNullOrEmpty(ContentValue))
            {
                // Text made only of whitespace passes this check, because IsNullOrEmpty rejects
                // only null and the empty string.
                ShowToast(AppResources.PlsFeedbackFillText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }
            // The event is logged once text is present but before the network check, so attempts
            // made offline are also counted.
            SendEvent("ExecuteSendFeedbackCommand");

            //Verify Connection
            if (Xamarin.Essentials.Connectivity.NetworkAccess !=
                NetworkAccess.Internet)
            {
                ShowToast(AppResources.CheckInternetText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            //Send feedback
            UserSession userSession = new UserSession();
            // Disposing the loading handle at the end of the using block hides the dialog before
            // the request body is built.
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                userSession = await _userService.GetUserInfo();
            }
            SendFeedbackInput.User userBody = new SendFeedbackInput.User();
            // A null session, or one with no email, triggers the warning toast below, but sending
            // still goes ahead with the empty User object created above.
            if (userSession != null && !string.IsNullOrEmpty(userSession.Email))
            {
                // Phone, email, country code and first name come from the base page's user
                // properties; only the surname is read from the session just fetched.
                userBody = new SendFeedbackInput.User()
                {
                    ContactNumber = UserPhoneNumber,
                    Email = UserEmail,
                    CountryCode = UserCountryCode,
                    Name = UserName,
                    Surname = userSession.LastName
                };
            }
            else
            {
                ShowToast(AppResources.ServiceUnavailableText,
                    ToastDRAVEVIO.ToastType.Warning);
            }

            // Device fields come from Xamarin.Essentials; AppVersion joins the app version and the
            // environment value with a space, e.g. version 2.1.0 and environment value X give
            // "2.1.0 X".
            SendFeedbackInput.UserDeviceInfo userDevice = new SendFeedbackInput.UserDeviceInfo()
            {
                Model = string.Format("{0} {1}", DeviceInfo.Manufacturer, DeviceInfo.Model),
                SystemVersion = String.Format("{0}", DeviceInfo.VersionString),
                Platform = DeviceInfo.Platform.ToString(),
                DeviceType = DeviceInfo.Idiom.ToString(),
                AppVersion = String.Format("{0} {1}", AppInfo.VersionString, EnviromentValue)
            };


            SendFeedbackInput.FeedbackData feedbackBody = new SendFeedbackInput.FeedbackData()
            {
                User = userBody,
                UserDeviceInfo = userDevice,
                Content = ContentValue
            };

            Models.Api.Feedback.Output.SendFeedbackOutput result = new Models.Api.Feedback.Output.SendFeedbackOutput();
            using (_userDialogs.Loading(AppResources.SendingFeedbackText))
            {
                result = await _feedbackService.SendUserFeedbackAsync(feedbackBody);
            }

            if (result != null)
            {
                var resultCode = result.Status;

                // Status is cast to int, and 0 is the only value treated as success; any other
                // status shows the Description sent back by the service.
                if ((int)resultCode == 0)
                {
                    await _userDialogs.AlertAsync(AppResources.FeedbackSuccessText);
                    SendDetailedEvent("feedback", "SEND", "user_type", UserIsInternal ? "INTERNAL" : "EXTERNAL", "default");
                    //To go back
                    await NavigationService.GoBack(null, true);
                }
                else
                {
                    ShowToast(result.Description, ToastDRAVEVIO.ToastType.Warning);
                }
            }
            else
            {
                // A null result is explained by checking connectivity again, because the
                // connection may have dropped while the request was running.
                if (Connectivity.NetworkAccess !=
                    NetworkAccess.Internet)
                {
                    ShowToast(AppResources.CheckInternetText,
                        ToastDRAVEVIO.ToastType.Warning);
                }
                else
                {
                    ShowToast(AppResources.ServiceUnavailableText,
                        ToastDRAVEVIO.ToastType.Warning);
                }
            }
        }

        /// <summary>
        /// For piping
        /// </summary>
        public string ContentValue
        {
            get
            {
                return _contentValue;
            }
            set
            {
                _contentValue = value;
                // The event is raised on every set, even when the new value equals the old one.
                RaisePropertyChanged("ContentValue");
            }
        }

        /// <summary>
        /// Send feedback cmd
        /// </summary>
        public Command SendFeedbackCommand { get; private set; }

    }
}
