/*
 * Collects a contact's name, surname and email in a popup, and closes it with an EmailContact for
 * the caller once the email passes validation.
 */
using altavel.Resources;
using altavel.Helpers;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using Plugin.ContactService.Shared.Models;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace altavel.ViewModels.ReportProductIssue.Popups
{
    public class AddEmailPopupPageViewModel : BasePageViewModel
    {
        private readonly IUserDialogs _userDialogs;

        public AddEmailPopupPageViewModel(INavigationService navigationService, IUserDialogs userDialogs, ISettingsService settingsService) : base(navigationService, settingsService)
        {
            _userDialogs = userDialogs;
            AddCommand = new Command(() => ExecuteAddCommand());
        }

        private void ExecuteAddCommand()
        {
            // An invalid email only shows a toast, so the popup stays open for correction.
            if (!Validation.IsEmail(Email))
            {
                _userDialogs.Toast(AppResources.EmailIsNotValidText);
                return;
            }

            // The name is Name plus a space plus Surname, so "Ann" and "Lee" give "Ann Lee", and
            // "Ann" with no surname gives "Ann ".
            NavigationService.PopPopup(new EmailContact() { Name = Name + " " + Surname, Email = Email }, true);
        }

        #region Properties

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

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }
        #endregion  

        #region Commands
        public Command AddCommand { get; set; }
        #endregion

        #region --Attributes--
        private string _name;
        private string _surname;
        private string _email;

        #endregion
    }
}
