/*
 * Runs a popup where the user searches people by name and picks one, handing the chosen person
 * back to whoever opened the popup. The search command sends the search text and the user's email
 * to the dictionary service, then shows the result list or an empty-list state. Choosing a row
 * sets SelectedPerson, whose setter closes the popup with that person as its result. Closing
 * without a choice pops the popup with no result.
 */
using altavel.Models.Api.Dictionary.Output;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using static altavel.Controls.ToastDRAVEVIO;
using altavel.Controls;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using System;

namespace altavel.ViewModels.ServiceEvents.Popups
{
    public class PeopleLookupPopupViewModel : altavel.ViewModels.Base.BasePageViewModel
    {
        #region Fields
        readonly IDictionaryService _dictionaryService;
        readonly IUserDialogs _userDialogs;

        private string _searchText;
        private ObservableCollection<PeopleLookupOutput.Person> _people;
        private PeopleLookupOutput.Person _selectedPerson;
        /// <summary>
        /// Starts true so the empty-list state shows before the first search has run.
        /// </summary>
        private bool _emptyListVisibility = true;
        #endregion

        #region Properties
        public ObservableCollection<PeopleLookupOutput.Person> People
        {
            get { return _people; }
            set { SetProperty(ref _people, value); }
        }

        public PeopleLookupOutput.Person SelectedPerson
        {
            get { return _selectedPerson; }
            // Only a non-null value closes the popup, so resetting the selection to null leaves it
            // open.
            set
            {
                SetProperty(ref _selectedPerson, value);
                if (SelectedPerson != null)
                {
                    NavigationService.PopPopup(SelectedPerson);
                }
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set { SetProperty(ref _searchText, value); }
        }

        public bool EmptyListVisibility
        {
            get { return _emptyListVisibility; }
            set { SetProperty(ref _emptyListVisibility, value);}
        }

        public Command ClosePopupCommand { get; set; }
        public Command SearchPeopleCommand { get; set; }
        #endregion

        #region Constructor
        public PeopleLookupPopupViewModel(INavigationService navigationService, ISettingsService settingsService, IDictionaryService dictionaryService, 
            IUserDialogs userDialogs) : base(navigationService, settingsService)
        {
            _dictionaryService = dictionaryService;
            _userDialogs = userDialogs;

            // Both commands wrap their handlers in parameterless lambdas, so any command parameter
            // from the view is ignored.
            ClosePopupCommand = new Command(() => ExecuteClosePopupCommand());
            SearchPeopleCommand = new Command(() => ExecuteSearchPeopleCommand());
        }
		#endregion

		#region Methods
        /// <summary>
        /// Null or empty search text shows a warning toast and makes no service call;
        /// whitespace-only text still gets sent.
        /// </summary>
        private async Task ExecuteSearchPeopleCommand()
        {
            if (string.IsNullOrEmpty(SearchText))
            {
                ShowToast(AppResources.PleaseProvideEngineerNameText, ToastType.Warning);
                return;
            }

            PeopleLookupOutput peoplesLookup = new PeopleLookupOutput();

            // The loading dialog is disposed when this block ends, so it hides once the lookup
            // returns.
            using (_userDialogs.Loading(AppResources.SearchingText))
            {
                peoplesLookup = await _dictionaryService.GetPeopleLookup(SearchText, UserEmail);
            }

            // A null result is treated as a connectivity problem; earlier results in People are
            // left as they were.
            if (peoplesLookup == null)
            {
                _userDialogs.Alert(AppResources.CheckInternetText, AppResources.InfoText, "Ok");
                return;
            }
            
            // Only code 2 counts as success; for any other code the service's Description is shown
            // as an error toast.
            if (peoplesLookup.Code == 2)
            {
                // The items are copied into a new collection, so the bound list is replaced rather
                // than edited in place.
                People = new ObservableCollection<PeopleLookupOutput.Person>(peoplesLookup.Items);
                if (People.Count == 0)
                {
                    _userDialogs.Alert(AppResources.EngineerNotFoundText, AppResources.InfoText, "Ok");
                    EmptyListVisibility = true;
                }
                else
                {
                    EmptyListVisibility = false;
                }
            }
            else
            {
                ShowToast(peoplesLookup.Description, ToastType.Error);
                EmptyListVisibility = true;
            }
        }

        private void ExecuteClosePopupCommand()
        {
            NavigationService.PopPopup();
        }

        public override void Init(object data)
        {
            base.Init(data);
        }
		#endregion
	}
}
