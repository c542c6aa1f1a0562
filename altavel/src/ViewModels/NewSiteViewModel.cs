/*
 * Collects a new site's name, country, city, address and zip code through bindable properties,
 * which the user types or which are filled from a location returned by the map screen. ReverseInit
 * receives results from child screens: either a map location, which becomes CompletedNewSite and
 * prefills the form, or the country chosen in the country popup. SaveNewSite checks that all five
 * fields are filled and geocodes the typed address when CompletedNewSite has no coordinates yet.
 * It then builds an unapproved "Pending" SiteModel, hands it to the settings service under the
 * current user's email and navigates back. CompletedNewSite and _siteModelList carry the map
 * result from ReverseInit into SaveNewSite.
 */
using Acr.UserDialogs;
using altavel.Enums;
using altavel.Helpers;
using altavel.Models;
using altavel.Resources;
using altavel.Services;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using altavel.ViewModels.Popups;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using altavel.Controls;
using Xamarin.Forms.Shapes;
using System;

namespace altavel.ViewModels
{
    public class NewSiteViewModel : BasePageViewModel
    {
        #region Properties

        private readonly ISettingsService _settingsService;

        private string _selectedLocation;
        private int _counterLabel;
        /// <summary>
        /// Gains one entry for every map location received in ReverseInit and is never cleared, so
        /// choosing from the map twice leaves two entries. SaveNewSite attaches the whole list to
        /// the new site as its Locations.
        /// </summary>
        private List<SiteModel> _siteModelList;
        /// <summary>
        /// Replaced by the map-selected site in ReverseInit. SaveNewSite reads its address and
        /// coordinates and writes geocoded coordinates back into it, so a later save reuses them.
        /// </summary>
        public SiteModel CompletedNewSite { get; set; } = new SiteModel();

        private string _nameValue;
        private string _selectedCountry;
        private string _cityValue;
        private string _addressValue;
        private string _zipCodeValue;

        public string NameValue
        {
            get
            {
                return _nameValue;
            }
            set
            {
                SetProperty(ref _nameValue, value);
            }
        }

        public string SelectedCountry
        {
            get
            {
                return _selectedCountry;
            }
            set
            {
                SetProperty(ref _selectedCountry, value);
            }
        }

        public string CityValue
        {
            get
            {
                return _cityValue;
            }
            set
            {
                SetProperty(ref _cityValue, value);
            }
        }

        public string AddressValue
        {
            get
            {
                return _addressValue;
            }
            set
            {
                SetProperty(ref _addressValue, value);
            }
        }

        public string ZipCodeValue
        {
            get
            {
                return _zipCodeValue;
            }
            set
            {
                SetProperty(ref _zipCodeValue, value);
            }
        }

        public string SelectedLocation
        {
            get => _selectedLocation;
            set => SetProperty(ref _selectedLocation, value);
        }

        /// <summary>
        /// Mirrors the number of map locations collected in _siteModelList.
        /// </summary>
        public int CounterLabel
        {
            get => _counterLabel;
            set => SetProperty(ref _counterLabel, value);
        }

        /// <summary>
        /// Each read of this property creates a new Command that wraps SaveNewSite.
        /// </summary>
        public Command SaveNewSiteCommand
        {
            get => new Command(async () => await SaveNewSite());
        }

        public Command SelectSiteCommand
        {
            get => new Command(async () => await ExecuteSelectCountryCommand());
        }

        public Command SelectCountryCommand
        {
            get => new Command(async () => await ExecuteSelectCountryCommand());
        }
        #endregion

        public NewSiteViewModel(INavigationService navigationService, IUserDialogs userDialogs, ISettingsService settingsService) : base(navigationService, settingsService)
        {
            _settingsService = settingsService;

            this.ScreenNameAnalytics = "Add new site";
            this.AppBarText = AppResources.AddNewSiteText;
            // Shows the icon that lets the user pick the site from the map; the picked location
            // comes back through ReverseInit.
            this.IsChooseFromMapIconVisible = true;
            this._siteModelList = new List<SiteModel>();
        }

        #region Methods

        /// <summary>
        /// Runs when a child page or popup returns data. Only LocationModel and
        /// SelectCountryPopupMessage payloads are handled; any other type only reaches the base
        /// implementation.
        /// </summary>
        public override void ReverseInit(object data)
        {
            base.ReverseInit(data);

            if (data is LocationModel)
            {
                var location = (LocationModel)data;

                // Turns the country code into the English country name, the same form
                // SelectedCountry holds and SaveNewSite stores as Country.
                var country = CultureHelpers.GetEnglishCountry(location.CountryCode);

                var site = new SiteModel()
                {
                    City = location.City,
                    Country = country,
                    CountryCode = location.CountryCode,
                    Name = location.Name,
                    DistanceFromUser = location.DistanceFromUser,
                    IsApproved = location.IsApproved,
                    Latitude = location.Latitude,
                    Longitude = location.Longitude,
                    NodeId = location.NodeId,
                    Region = location.Region,
                    ServisID = location.ServisID,
                    SiteAddress = location.SiteAddress,
                    Status = location.Status,
                    ZipCode = location.ZipCode
                };

                CompletedNewSite = site;
                // Overwrites country, city, address and zip code; NameValue stays as the user
                // typed it.
                FillFormFromMapData(site);
                _siteModelList.Add(site);
                SelectedLocation = site.SiteAddress;
                CounterLabel = _siteModelList.Count();
            }

            if (data is SelectCountryPopupMessage)
            {
                var selectCountryMessage = (SelectCountryPopupMessage)data;
                SelectedCountry = selectCountryMessage.SelectedCountry;
            }
        }

        private async Task ExecuteSelectCountryCommand()
        {
            await NavigationService.PushPopup<SelectCountryPopupViewModel>();
        }

        private void FillFormFromMapData(SiteModel site)
        {
            SelectedCountry = site.Country;
            CityValue = site.City;
            AddressValue = site.SiteAddress;
            ZipCodeValue = site.ZipCode;
        }

        /// <summary>
        /// Any step that shows a toast returns early, so nothing is stored and the page stays open
        /// for correction.
        /// </summary>
        private async Task SaveNewSite()
        {
            // Validation of input data
            if (string.IsNullOrEmpty(NameValue) || string.IsNullOrEmpty(SelectedCountry) || string.IsNullOrEmpty(CityValue) || string.IsNullOrEmpty(AddressValue) || string.IsNullOrEmpty(ZipCodeValue))
            {
                ShowToast(AppResources.YouHaveToFillAllText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            // Geocoding runs only when coordinates are missing, which is the case when the user
            // typed the address instead of picking it from the map.
            if(string.IsNullOrEmpty(CompletedNewSite.Latitude) || string.IsNullOrEmpty(CompletedNewSite.Longitude))
            {
                // Builds a single query such as "Main St 1, Lyon, France". It also becomes the
                // saved SiteAddress, replacing any earlier value.
                CompletedNewSite.SiteAddress = string.Format("{0}, {1}, {2}", AddressValue, CityValue, SelectedCountry);
                IEnumerable<Location> locations = new List<Xamarin.Essentials.Location>();

                // Any exception from the platform geocoder aborts the save with an error toast.
                try
                {
                    locations = await Geocoding.GetLocationsAsync(CompletedNewSite.SiteAddress);
                }
                catch (Exception)
                {
                    ShowToast(AppResources.IncorrectSiteAddressOrLocationDisabledText, ToastDRAVEVIO.ToastType.Error);
                    return;
                }

                var locationsList = locations.ToList();
                if (locationsList is null || locationsList.Count == 0)
                {
                    ShowToast(AppResources.IncorrectSiteAddressOrLocationDisabledText, ToastDRAVEVIO.ToastType.Warning);
                    return;
                }

                var location = locations.FirstOrDefault();

                // A zero latitude or longitude is treated the same as no result.
                if (location is null || location.Latitude == 0 || location.Longitude == 0)
                {
                    ShowToast(AppResources.NoLocationFoundOrSelectFromMapText, ToastDRAVEVIO.ToastType.Warning);
                    return;
                }

                // ToString follows the current culture and can produce a comma decimal separator,
                // such as "45,76".
                CompletedNewSite.Longitude = location.Longitude.ToString();
                CompletedNewSite.Latitude = location.Latitude.ToString();
            }

            // For a map-picked site, SiteAddress comes from the map result rather than the edited
            // AddressValue. The comma-to-dot replacement turns "45,76" into "45.76" whether the
            // coordinates came from the map or from geocoding.
            SiteModel site = new SiteModel()
            {
                Name = NameValue,
                City = CityValue,
                Country = SelectedCountry,
                ZipCode = ZipCodeValue,
                SiteAddress = CompletedNewSite.SiteAddress,
                IsApproved = false,
                Locations = this._siteModelList,
                Status = "Pending",
                Latitude = CompletedNewSite.Latitude.Replace(",", "."),
                Longitude = CompletedNewSite.Longitude.Replace(",", ".")
            };

            // Stores the site as waiting for confirmation under the user's email. The user's cache
            // is then cleared.
            _settingsService.UpdateSiteToConfirm(site, UserEmail);
            _settingsService.ClearCache(UserEmail);

            // The alert is awaited, so navigation back happens only after the user dismisses it.
            await Application.Current.MainPage.DisplayAlert(AppResources.InfoText, AppResources.SiteRegistrationHasBeenStartedToFinishProcessText, "Ok");

            SendDetailedEvent("register_add_site", "REGISTER", "user_type", "EXTERNAL", "default");
            await NavigationService.GoBack();
        }
        #endregion
    }
}
