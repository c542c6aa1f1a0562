/*
 * Lets the user choose email addresses from the device contacts plus addresses entered earlier,
 * filter them by a search query and send the chosen ones back to the previous page. InitData asks
 * for contacts permission, loads the contacts that have at least one address, puts the stored
 * added addresses in front and caches the result in _fetchedEmails, which later Init calls and
 * searches reuse. An EmailContact returned through ReverseInit is added to the shown list, the
 * cache and _newEmails. OnDisappearing writes _newEmails to settings so the next load restores it.
 * SaveCommand passes SelectedEmails back.
 */
using Acr.UserDialogs;
using Plugin.ContactService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using altavel.Controls;
using altavel.Models.Api.Product.Output.Internal;
using altavel.Resources;
using altavel.Services.Implementations;
using altavel.Services.Implementations.Api;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using altavel.ViewModels.ReportProductIssue.Popups;
using Xamarin.Forms;

namespace altavel.ViewModels.ReportProductIssue
{
    public class PhoneBookViewModel : BasePageViewModel
    {
        private readonly IContactService _contactsService;
        private readonly IPermissionService _permissionService;
        private readonly IUserDialogs _userDialogs;
        private readonly ISettingsService _settingsService;
        private ObservableCollection<EmailContact> _emails;
        private ObservableCollection<object> _selectedEmails;
        /// <summary>
        /// Addresses the user added; ReverseInit puts each new one at the front. Restored from
        /// settings on the first load and saved again when the page disappears.
        /// </summary>
        private List<EmailContact> _newEmails;
        private string _searchText;
        /// <summary>
        /// Full unfiltered list from the last contacts load, kept apart from Emails; while it is
        /// non-empty, InitData reuses it instead of reading the contacts again.
        /// </summary>
        private List<EmailContact> _fetchedEmails;

        public PhoneBookViewModel(
            INavigationService navigationService,
            IContactService contactService,
            IPermissionService permissionService,
            IUserDialogs userDialogs,
            ISettingsService settingsService) : base(navigationService, settingsService)
        {
            _contactsService = contactService;
            _permissionService = permissionService;
            _userDialogs = userDialogs;
            _settingsService = settingsService;
            ScreenNameAnalytics = "Contacts";

            // Both collections start empty, so ReverseInit's lookup on Emails and the selection
            // binding have a collection before the contacts load finishes.
            SelectedEmails = new ObservableCollection<object>();
            Emails = new ObservableCollection<EmailContact>();

            AddNewEmailCommand = new Command(() => { ExecuteAddNewEmailCommand(); });
            SaveCommand = new Command(() => { ExecuteSaveCommand(); });
            SearchCommand = new Command(() => { SearchEmail(); });
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            // Saves only when something was added, so an empty list never overwrites stored
            // addresses; ToList hands SaveData a new list rather than the field itself.
            if (_newEmails != null && _newEmails.Count > 0)
            {
                _settingsService.SaveData(_newEmails.ToList(), PrefNames.AddedEmails);
            }
        }

        public override void Init(object data)
        {
            base.Init(data);
            // InitData is started without awaiting, so Init returns before contacts are loaded and
            // Emails is replaced later.
            InitData();
        }

        private async Task InitData()
        {
            //check if emails are already fetched
            if (_fetchedEmails != null && _fetchedEmails.Count > 0)
            {
                // Assigning a new collection through the setter raises a change notification,
                // replacing any filtered list with the full cache.
                Emails = new ObservableCollection<EmailContact>(_fetchedEmails);
                return;
            }

            //emails not fetched
            _newEmails = _newEmails ?? _settingsService.GetData<List<EmailContact>>(PrefNames.AddedEmails);
            IsSearchBarVisible = true;

            // When nothing is stored this is null; an empty list lets ReverseInit and the loop
            // below insert without a null check.
            if (_newEmails == null)
            {
                _newEmails = new List<EmailContact>();
            }

            // Without permission the cache stays empty, so the next InitData call, including one
            // from clearing the search, asks again.
            if (!await _permissionService.VerifyContactsPermission())
            {
                ShowToast(AppResources.YouMustAcceptContactsPermText, ToastDRAVEVIO.ToastType.Error);
                return;
            }

            // The contacts load and the Emails replacement run as a main-thread callback; InitData
            // returns before it finishes.
            Device.BeginInvokeOnMainThread(async () =>
            {
                using (_userDialogs.Loading(AppResources.PleaseWaitText))
                {
                    // Contacts with no address are dropped; each remaining one becomes an
                    // EmailContact with its Name and Email.
                    var contacts = (await _contactsService.GetContactListAsync()).Where(x => x.Emails.Count > 0)
                       .Select(x => new EmailContact()
                       {
                           Name = x.Name,
                           Email = x.Email
                       })
                       .ToList();

                    //add locally added emails
                    foreach (EmailContact item in _newEmails)
                    {
                        // Inserting each at index 0 reverses the stored order: stored [x, y] ends
                        // as [y, x, contacts...].
                        contacts.Insert(0, item);
                    }

                    // The cache gets its own list, so later filtering of Emails never shrinks it.
                    _fetchedEmails = new List<EmailContact>(contacts);
                    Emails = new ObservableCollection<EmailContact>(contacts);
                }
            });
        }

        public override void ReverseInit(object data)
        {
            base.ReverseInit(data);
            if (data == null)
            { return; }

            if (data is EmailContact)
            {
                var newEmail = (EmailContact)data;
                //check if email already exists
                var exists = Emails.FirstOrDefault(x => x.Email == newEmail.Email);
                if (exists == null)
                {
                    // Also goes into _newEmails so OnDisappearing saves it, and into the
                    // _fetchedEmails cache when it exists.
                    _newEmails.Insert(0, newEmail);
                    _fetchedEmails?.Insert(0, newEmail);
                    // The shown collection is changed in place, so the new address appears at the
                    // top without replacing the list.
                    Emails.Insert(0, newEmail);
                    ShowToast(AppResources.EmailAddedText, ToastDRAVEVIO.ToastType.Success);
                }
            }
        }

        /// <summary>
        /// Filters the cached full list, or the shown list when nothing is cached yet, so deleting
        /// characters widens the results again.
        /// </summary>
        private void SearchEmail()
        {
            if (_emails == null)
            {
                return;
            }
            // An entry matches when the query appears anywhere in its name or address, ignoring
            // case under the current culture; the query "ann" keeps the name "Joanne" and any
            // address containing "ANN".
            List<EmailContact> results =
                (from c in _fetchedEmails ?? _emails.ToList()
                 where (c.Name.IndexOf(SearchQuery, StringComparison.CurrentCultureIgnoreCase) != -1
                 || c.Email.IndexOf(SearchQuery, StringComparison.CurrentCultureIgnoreCase) != -1)
                 select c).ToList();
            // A new collection through the setter notifies the view of the filtered result.
            Emails = new ObservableCollection<EmailContact>(results);
        }

        private async void ExecuteSaveCommand()
        {
            // The selection collection itself goes back to the previous page; its items are
            // whatever the view put into it.
            await NavigationService.GoBack(SelectedEmails, true);
        }

        private async void ExecuteAddNewEmailCommand()
        {
            await NavigationService.PushPopup<AddEmailPopupPageViewModel>();
        }

        public string SearchQuery
        {
            get => _searchText;
            set
            {
                SetProperty(ref _searchText, value);
                // On a cleared query, InitData's cache branch runs before its first await, so
                // Emails already holds the full list when the copy below is made; with no cache,
                // InitData starts a fresh permission check and contacts load instead.
                if (string.IsNullOrEmpty(SearchQuery))
                {
                    InitData();

                    if (_emails == null)
                    {
                        return;
                    }
                    Emails = new ObservableCollection<EmailContact>(_emails);
                }
                else
                {
                    SearchEmail();
                }
            }
        }

        public ObservableCollection<EmailContact> Emails
        {
            get { return _emails; }
            set { SetProperty(ref _emails, value); }
        }

        public ObservableCollection<object> SelectedEmails
        {
            get => _selectedEmails;
            set => SetProperty(ref _selectedEmails, value);
        }

        public Command AddNewEmailCommand { get; set; }

        public Command SaveCommand { get; set; }
    }

    /// <summary>
    /// Name and address pair shown in the list; ReverseInit compares entries by Email only.
    /// </summary>
    public class EmailContact
    {
        public string Name { get; set; }
        public string Email { get; set; }
    }
}
