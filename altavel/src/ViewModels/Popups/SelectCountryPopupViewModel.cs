/*
 * Loads country names from the dictionary service as soon as the view model is constructed, then
 * offers them as a searchable list. The full name list is kept in _allCountries, and Countries is
 * replaced with a filtered copy whenever SearchText changes. Setting SelectedCountry closes the
 * popup and returns the name in a SelectCountryPopupMessage. Closing returns null.
 */
using Acr.UserDialogs;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace altavel.ViewModels.Popups
{
    public class SelectCountryPopupViewModel : BasePageViewModel
    {
        private readonly IDictionaryService _dictionaryService;
        private readonly IUserDialogs _userDialogsService;

        private IList<string> _countries;
        /// <summary>
        /// Unfiltered source for searches. It stays null if loading fails or returns no items, and
        /// the search paths check for that.
        /// </summary>
        private IList<string> _allCountries;

        private string _selectedCountry;
        private string _searchText;

        public SelectCountryPopupViewModel(INavigationService navigationService,
               ISettingsService settingsService,
               IDictionaryService dictionaryService,
               IUserDialogs userDialogs) : base(navigationService, settingsService)
        {
            _dictionaryService = dictionaryService;
            _userDialogsService = userDialogs;

            // Loading starts here rather than in Init, so the list is requested before any
            // navigation data arrives and uses the UserEmail already available from the base view
            // model.
            InitCountries();

            ClosePopupCommand = new Command(() => ExecuteClosePopupCommand());
        }

        private async Task InitCountries()
        {
            Models.Api.Dictionary.Output.CountryOutput response = new Models.Api.Dictionary.Output.CountryOutput();

            using (_userDialogsService.Loading(AppResources.LoadingText))
            {
                response = await _dictionaryService.GetCountries(UserEmail);
            }

            // A null response, missing items or zero items all leave both lists null, so the popup
            // shows nothing to pick.
            if (response == null || response.Items == null || response.Items.Count == 0)
            {
                return;
            }

            var tempCountries = response.Items.Select(x => x.CountryName).ToList();

            // This entry is dropped from the choices. List.Remove takes out only its first
            // occurrence.
            if (tempCountries.Contains("(unknown Country)"))
            {
                tempCountries.Remove("(unknown Country)");
            }

            _allCountries = tempCountries;
            // A new collection is assigned, rather than the existing one being mutated, so the
            // binding is notified through the Countries property change.
            Countries = new System.Collections.ObjectModel.ObservableCollection<string>(tempCountries);
        }

        private void ExecuteClosePopupCommand()
        {
            NavigationService.PopPopup(null, true);
        }

        private void SearchCountry(string searchText)
        {
            if (_allCountries == null)
            {
                return;
            }

            // Case-insensitive substring match under the current culture. For example, "land"
            // keeps every name that contains "Land" or "land".
            var tempCountries = _allCountries.Where(c => c.IndexOf(searchText, System.StringComparison.CurrentCultureIgnoreCase) != -1).ToList();
            Countries = new System.Collections.ObjectModel.ObservableCollection<string>(tempCountries);
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                SetProperty(ref _searchText, value);

                if (string.IsNullOrEmpty(SearchText))
                {
                    if (_allCountries == null)
                    {
                        return;
                    }

                    Countries = new System.Collections.ObjectModel.ObservableCollection<string>(_allCountries);
                }
                else
                {
                    SearchCountry(SearchText);
                }
            }
        }

        public string SelectedCountry
        {
            get { return _selectedCountry; }
            set
            {
                SetProperty(ref _selectedCountry, value);

                // This pops on every assignment, including null, so any change to the selected
                // item ends the popup with that value.
                NavigationService.PopPopup(new SelectCountryPopupMessage { SelectedCountry = SelectedCountry }, true);
            }
        }

        public IList<string> Countries
        {
            get { return _countries; }
            set { SetProperty(ref _countries, value); }
        }

        public Command ClosePopupCommand { get; set; }
    }

    public class SelectCountryPopupMessage
    {
        public string SelectedCountry { get; set; }
    }
}
