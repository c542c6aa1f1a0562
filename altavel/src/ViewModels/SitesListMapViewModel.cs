/*
 * Shows the user's sites as pins on a map centred on the device's last known location, and filters
 * those pins through a search box. Init receives the full site list and hands it to InitSites,
 * which checks location permission, sizes the map radius from a site's DistanceFromUser and pins
 * each site that has coordinates. StartSearch and SearchSite rebuild the map from the sites whose
 * name or ServisID contains the query, or fall back to InitSites when the query is empty. Tapping
 * a pin looks up the site by its label and assigns SelectedSite, whose setter navigates to the
 * details page and then clears itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using altavel.Controls;
using altavel.Models;
using altavel.ViewModels.Base;
using altavel.Resources;
using altavel.Services.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace altavel.ViewModels
{
    public class SitesListMapViewModel : BasePageViewModel
    {
        #region Services
        private readonly IUserDialogs _userDialogs;
        private readonly IPermissionService _permissionService;
        #endregion

        /// <summary>
        /// Full list handed to Init; search and pin selection always read from it, so filtering
        /// never shrinks it.
        /// </summary>
        private List<SiteModel> _allSites;
        private SiteModel _selectedSite;
        
        /// <summary>
        /// Result of the latest permission check in InitSites.
        /// </summary>
        private bool _permissionGranted;

        public SitesListMapViewModel(INavigationService navigationService,
                                     IUserDialogs userDialogs,
                                     ISettingsService settingsService,
                                     IPermissionService permissionService) : base(navigationService, settingsService)
        {
            ScreenNameAnalytics = "Sites map";
            AppBarText = AppResources.SitesMapText;
            _userDialogs = userDialogs;
            _permissionService = permissionService;

            IsAddNewSiteIconVisible = true;
            IsfromListIconVisible = true;
            IsSearchBarVisible = true;
            SearchCommand = new Command(async () => await StartSearch());
            AddSiteCommand = new Command(async () => await ExecuteAddSiteCommand());
        }

        public override void Init(object data)
        {
            base.Init(data);
            // The cast expects data to be a List<SiteModel>. InitSites is started on the thread
            // pool and not awaited, so Init returns before the map exists.
            _allSites = (List<SiteModel>) data;
            Task.Run(async () => await InitSites(_allSites));
        }

        public async Task InitSites(List<SiteModel> sites)
        {
            // The loading dialog is disposed when the using block ends, including on the early
            // returns for missing permission, no sites or no location.
            using (_userDialogs.Loading(text: AppResources.LoadingText))
            {
                _permissionGranted = await _permissionService.VerifyLocationPermission();
                if (!_permissionGranted)
                {
                    ShowToast(AppResources.LocationPermissionNotGrantedText, ToastDRAVEVIO.ToastType.Warning); return;
                }

                if (sites.Count == 0)
                {
                    ShowToast(AppResources.YouDontHaveAnySitesAddedText, ToastDRAVEVIO.ToastType.Info); return;
                }

                // Radius in kilometres. The first site with a positive DistanceFromUser sets it,
                // otherwise it is 10; with distances 0, 2.5 and 7, the map spans 2.5 km.
                double distance = 10;
                var siteWithDistance = sites.Where(x => x.DistanceFromUser > 0).FirstOrDefault();
                if (siteWithDistance != null)
                {
                    distance = siteWithDistance.DistanceFromUser;
                }
                var locationFromUser = await Geolocation.GetLastKnownLocationAsync();

                // A null location, or a latitude or longitude of exactly 0, counts as no fix. In
                // that case no map is built and MapContainer is not assigned.
                if (locationFromUser == null || locationFromUser.Latitude == 0 || locationFromUser.Longitude == 0)
                {
                    ShowToast(AppResources.LocationIsUnavailableText, ToastDRAVEVIO.ToastType.Warning);
                    return;
                }

                SiteMap = new Map(MapSpan.FromCenterAndRadius(new Position(locationFromUser.Latitude, locationFromUser.Longitude), Distance.FromKilometers(distance)))
                {
                    IsShowingUser = true,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                
                foreach (var s in sites)
                {
                    // Sites lacking either coordinate string get no pin.
                    if (!String.IsNullOrEmpty(s.Latitude) && !String.IsNullOrEmpty(s.Longitude))
                    {
                        double lat = 0;
                        double lon = 0;
                        // Commas are swapped for dots, and the model is changed in place, so
                        // "45,12" parses as 45.12 under the invariant culture. SearchSite parses
                        // the same strings and swaps commas the same way.
                        s.Latitude = s.Latitude.Replace(",", ".");
                        s.Longitude = s.Longitude.Replace(",", ".");
                        try
                        {
                            lat = Double.Parse(s.Latitude, CultureInfo
                                .InvariantCulture);
                            lon = Double.Parse(s.Longitude, CultureInfo
                                .InvariantCulture);
                        }
                        catch (FormatException)
                        {
                            Console.WriteLine("Unable to convert value to a Double.");
                        }

                        var siteToPin = new Pin()
                        {
                            Type = PinType.Place,
                            Label = s.Name,
                            Position = new Position(lat, lon),
                            Address = s.SiteAddress
                        };

                        // Each pin's click resolves back to a site through SetSelectedSite, which
                        // matches the pin label to a site name.
                        siteToPin.Clicked += (sender, e) =>
                        {
                            SetSelectedSite(sender, e);
                        };
                        SiteMap.Pins.Add(siteToPin);
                    }
                }

                // MapContainer is assigned only after all pins are added.
                MapContainer = SiteMap;
            }
        }

        public async Task StartSearch()
        {
            // Clears the pins on the current map; SearchSite then builds a fresh map once it
            // reaches a usable location.
            SiteMap?.Pins.Clear();
            await SearchSite(_allSites, SearchQuery);
        }

        private async Task ExecuteAddSiteCommand()
        {
            // RemovePageBetween runs only after the navigation task completes.
            await NavigationService.NavigateTo<NewSiteViewModel>(null, true);
            NavigationService.RemovePageBetween();
        }

        public void SetSelectedSite(object pinObj, EventArgs selectedPinEvent)
        {
            var sites = _allSites;
            var pin = pinObj as Pin;
            // Matches by name alone, so with duplicate names the first site in the list wins.
            // Assigning SelectedSite starts navigation.
            var site = sites.Where(x => x.Name == pin.Label).FirstOrDefault();
            SelectedSite = site;
            site = null;
        }


        public async Task SearchSite(List<SiteModel> sites, string searchQuery)
        {
            // An empty query restores the full map: MapContainer is cleared first, then InitSites
            // rebuilds it from _allSites, and the sites argument goes unused.
            if (String.IsNullOrEmpty(searchQuery))
            {
                MapContainer = null;
                await InitSites(_allSites);
            }
            else
            {
                var foundSites = new List<SiteModel>();

                foreach (SiteModel s in sites)
                {
                    // Only Name and ServisID are copied for matching; the original model is what
                    // gets added to the results. A null ServisID becomes empty so IndexOf can run
                    // on it.
                    var site = new SiteModel()
                    {
                        Name = s.Name,
                        ServisID = s.ServisID
                    };

                    var siteName = site.Name;
                    var servisId = site.ServisID != null ? site.ServisID : String.Empty;

                    // Case-insensitive substring test: the query "ab" matches a site named "Lab
                    // West" or a ServisID "AB-12".
                    if( siteName.IndexOf(searchQuery, StringComparison.InvariantCultureIgnoreCase) >= 0
                        || servisId.IndexOf(searchQuery, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        foundSites.Add(s);
                    }
                }
                // Unlike InitSites, the last match with a positive distance sets the radius, with
                // 0.3 km when none has one. Matches at 1.2 and 4 km give a 4 km radius.
                var lastSiteWithDistance = foundSites.Where(x => x.DistanceFromUser > 0).LastOrDefault();

                var locationFromUser = await Geolocation.GetLastKnownLocationAsync();
                // Only a null location is rejected here; zero coordinates are accepted.
                if (locationFromUser == null)
                {
                    ShowToast(AppResources.LocationIsUnavailableText, ToastDRAVEVIO.ToastType.Warning);
                    return;
                }
                double distance = lastSiteWithDistance != null ? lastSiteWithDistance.DistanceFromUser : 0.3;

                SiteMap = new Map(MapSpan.FromCenterAndRadius(new Position(locationFromUser.Latitude, locationFromUser.Longitude), Distance.FromKilometers(distance)))
                {
                    IsShowingUser = true,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                foreach (SiteModel s in foundSites)
                {
                    double lat, lon;
                    // Any site with a missing or unparseable coordinate is skipped rather than
                    // pinned, and its model strings stay unchanged.
                    if (!Double.TryParse(s.Latitude?.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                        || !Double.TryParse(s.Longitude?.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out lon))
                    {
                        continue;
                    }
                    var siteToPin = new Pin()
                    {
                        Type = PinType.Place,
                        Label = s.Name,
                        Position = new Position(lat, lon),
                        Address = s.SiteAddress
                    };
                    siteToPin.Clicked += (sender, e) => 
                    {
                        SetSelectedSite(sender, e);
                    };

                    SiteMap.Pins.Add(siteToPin);

                }
                //This property resets the control and suppresses the Multiple rendering crash.
                MapContainer = null;
                MapContainer = SiteMap;
            }
        }

        public SiteModel SelectedSite
        {
            get
            {
                return _selectedSite;
            }
            set
            {
                // The value is stored before navigating. A null value stops here, which ends the
                // recursive call made at the bottom of the setter.
                SetProperty(ref _selectedSite, value);
                if (value == null) return;
                // Sites without a ServisID are passed whole to the details page; otherwise only
                // the ServisID string is passed.
                if (String.IsNullOrEmpty(_selectedSite.ServisID))
                {
                    NavigationService.NavigateTo<SiteDetailsViewModel>(_selectedSite, true);
                }
                else
                {
                    NavigationService.NavigateTo<SiteDetailsViewModel>(_selectedSite.ServisID, true);
                }
                // Re-entering the setter with null clears the selection after navigation.
                SelectedSite = null;
            }
        }

        /// <summary>
        /// Replaced by a new Map on each InitSites or SearchSite run that gets a location; pins are
        /// attached to that instance.
        /// </summary>
        public Map SiteMap
        {
            get; set;
        }

        public Command AddSiteCommand
        {
            get;
            set;
        }
    }
}
