/*
 * View model for choosing an address by moving a map. Init queues InitMap on the main thread.
 * InitMap checks location permission, reads the user's position into UserLocation, and builds
 * SiteMap centred there, which it then shows through MapContainer. SavePosition reverse-geocodes
 * the centre of the visible region and asks the user to confirm the address. On confirmation it
 * navigates back with a LocationInternalModel or a LocationModel, depending on UserIsInternal.
 * SavePosition does nothing until InitMap has set SiteMap.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Acr.UserDialogs;
using altavel.Controls;
using altavel.Controls.Renderers;
using altavel.Helpers;
using altavel.Models;
using altavel.Resources;
using altavel.Services;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using altavel.Views;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using ToastType = altavel.Controls.ToastDRAVEVIO.ToastType;

namespace altavel.ViewModels
{
    public class SelectFromMapViewModel : BasePageViewModel
    {
        private readonly IPermissionService _permissionService;
        private readonly IUserDialogs _userDialogs;
        private int _sliderValue;
        private bool _permissionGranted;
        /// <summary>
        /// Initial value of MaxDistance.
        /// </summary>
        private int _maxDistance = 100;

        public SelectFromMapViewModel(INavigationService navigationService, IPermissionService permissionService,
            IUserDialogs userDialogs, ISettingsService settingsService)
            : base(navigationService, settingsService)
        {
            _userDialogs = userDialogs;
            _permissionService = permissionService;

            ScreenNameAnalytics = "Select from map";
            AppBarText = AppResources.SelectFromMapText;
            SavePositionCommand = new Command(async () => await SavePosition());
        }

        public override void Init(object data)
        {
            base.Init(data);

            // InitMap is not awaited, so Init returns before the map exists.
            Device.BeginInvokeOnMainThread(async () => await InitMap());
        }

        public async Task SavePosition()
        {
            // SiteMap is set only after a successful InitMap, which also guarantees UserLocation
            // is non-null below.
            if (SiteMap == null)
                return;

            try
            {
                // Uses the map centre the user has panned to, falling back to the user's own
                // position while the map has no visible region yet.
                var placeMarks = await Geocoding.GetPlacemarksAsync(SiteMap.VisibleRegion == null ? new Xamarin.Essentials.Location(UserLocation.Latitude, UserLocation.Longitude) : new Xamarin.Essentials.Location(SiteMap.VisibleRegion.Center.Latitude, SiteMap.VisibleRegion.Center.Longitude));
                // An empty result leaves placeMark null, so the property reads below throw and end
                // in the catch block.
                var placeMark = placeMarks.FirstOrDefault();

                // Avoids repeating the street in "Thoroughfare FeatureName". For example,
                // Thoroughfare "Main St" with FeatureName "12 Main St" clears FeatureName.
                if (!string.IsNullOrEmpty(placeMark.FeatureName) && !string.IsNullOrEmpty(placeMark.Thoroughfare) && placeMark.FeatureName.Contains(placeMark.Thoroughfare))
                {
                    placeMark.FeatureName = string.Empty;
                }

                // The lines are built with "\n" and then converted to the platform's line
                // separator.
                var addressString = ($"Street: {placeMark.Thoroughfare} {placeMark.FeatureName}\n" +
                                           $"City: {placeMark.Locality}\n" +
                                           $"ZipCode: {placeMark.PostalCode}\n" +
                                           $"Region: {placeMark.AdminArea}\n" +
                                           $"Country: {placeMark.CountryName}\n" +
                                           $"Latitude: {placeMark.Location.Latitude}\n" +
                                           $"Longitude: {placeMark.Location.Longitude}").Replace("\n", Environment.NewLine);


                if (await UINotificationService.DisplayQuestion(
                    AppResources.IsTheSelectedAddressCorrectText, addressString, AppResources.CorrectText,
                    AppResources.TryAgainText))
                {
                    var countryName = placeMark.CountryName;

                    // When a location is present, the geocoder's CountryName is replaced by the
                    // value CultureHelpers.GetEnglishCountry derives from CountryCode.
                    if (placeMark.Location != null)
                    {
                        countryName = CultureHelpers.GetEnglishCountry(placeMark.CountryCode);
                    }

                    if (UserIsInternal)
                    {
                        // Internal users get the Location object itself rather than string
                        // coordinates. Name and ServisID stay unset.
                        var myLocation = new LocationInternalModel
                        {
                            City = placeMark.Locality,
                            SiteAddress = $"{placeMark.Thoroughfare} {placeMark.FeatureName}",
                                ZipCode = placeMark.PostalCode,
                                Region = placeMark.AdminArea,
                                Country = countryName,
                                CountryCode = placeMark.CountryCode,
                                Location = placeMark.Location
                        };

                        await NavigationService.GoBack(myLocation, true);
                    }
                    else
                    {
                        var location = new LocationModel
                        {
                            City = placeMark.Locality,
                            SiteAddress = $"{placeMark.Thoroughfare} {placeMark.FeatureName}",
                            ZipCode = placeMark.PostalCode,
                            Region = placeMark.AdminArea,
                            Country = countryName,
                            CountryCode = placeMark.CountryCode,
                            Latitude = placeMark.Location.Latitude.ToString().Replace(",", "."),
                            Longitude = placeMark.Location.Longitude.ToString().Replace(",", "."),
                            Location = placeMark.Location
                        };

                        await NavigationService.GoBack(location, true);
                    }
                }
            }
            catch (Exception)
            {
                ShowToast(AppResources.CheckInternetText, ToastType.Warning);
            }
        }

        public async Task InitMap()
        {
            // Disposing the loading dialog at the end of the using block hides it on every exit,
            // including the early returns.
            using (_userDialogs.Loading(AppResources.LoadingText))
            {
                _permissionGranted = await _permissionService.VerifyLocationPermission();

                if (!_permissionGranted)
                {
                    ShowToast(AppResources.LocationPermissionNotGrantedText, ToastType.Warning);
                    return;
                }

                var location = await MapOperationsHelper.GetUserPosition();

                // Assigned even when null, so SavePosition's fallback always reflects the latest
                // lookup.
                UserLocation = location;

                if (location == null)
                {
                    ShowToast(AppResources.LocationIsUnavailableText, ToastType.Warning);
                    return;
                }

                var position = new Position(location.Latitude, location.Longitude);

                // The initial view spans a 25 km radius. The circle radius is SliderValue times
                // 1000, so a slider value of 5 gives 5000.
                SiteMap = new CustomMap(MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(25)))
                {
                    Circle = new MapCircle
                    {
                        Position = position,
                        Radius = SliderValue * 1000
                    }
                };

                // Clearing MapContainer first makes the next assignment a change from null, so a
                // setter that ignores equal values still reports the new map.
                MapContainer = null;
                MapContainer = SiteMap;
            }
        }

        public CustomMap SiteMap { get; set; }

        public int MaxDistance
        {
            get => _maxDistance;
            set => SetProperty(ref _maxDistance, value);
        }

        /// <summary>
        /// Unlike MaxDistance, this setter raises the change notification even when the value is
        /// unchanged.
        /// </summary>
        public int SliderValue
        {
            get => _sliderValue;
            set
            {
                _sliderValue = value;
                RaisePropertyChanged(nameof(SliderValue));
            }
        }

        private Xamarin.Essentials.Location UserLocation { get; set; }

        public Command SavePositionCommand { get; set; }

        /// <summary>
        /// Result handed back to the previous page for internal users, carrying the geocoded
        /// address and its Location.
        /// </summary>
        public class LocationInternalModel
        {

            public string City { get; set; }

            public string Country { get; set; }

            public string CountryCode { get; set; }

            public string Name { get; set; }

            public string Region { get; set; }

            public string ServisID { get; set; }

            public string SiteAddress { get; set; }

            public string ZipCode { get; set; }
            public Xamarin.Essentials.Location Location { get; set; }
        }
    }
}
