/*
 * Shows nearby sites as pins on a map around a given position or the device's position. Init
 * expects a location model and runs InitMap on a background task. InitMap checks location
 * permission, picks the position, and fetches sites using MaxDistance. It then builds a map
 * centered there with a circle of MaxDistance kilometres and adds one pin per site that has
 * coordinates. Tapping a pin finds the site by its label and opens its details.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using altavel.Controls;
using altavel.Controls.Renderers;
using altavel.Helpers;
using altavel.Models.Api.Site.Output.Internal;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;
using static altavel.Controls.ToastDRAVEVIO;

namespace altavel.ViewModels.Sites.Internal
{
	public class SitesMapInternalViewModel : BasePageViewModel
	{
		private readonly ISiteService _siteService;
		private readonly IUserDialogs _userDialogs;
		private readonly IPermissionService _permissionService;
		private List<NearbySitesInternalOutput.SiteModelInternal> _allSites;
        private bool _permissionGranted;
        /// <summary>
        /// Search radius in kilometres, default 100; it is sent to the site service and also sets
        /// the circle radius.
        /// </summary>
        private int _maxDistance = 100;

        public CustomMap SiteMap { get; set; }
		public int MaxDistance
        {
            get => _maxDistance;
            set => SetProperty(ref _maxDistance, value);
        }

        public SitesMapInternalViewModel(INavigationService navigationService, 
			ISettingsService settingsService,
			ISiteService siteService,
			IUserDialogs userDialogs,
			IPermissionService permissionService): base(navigationService, settingsService)
		{
			_siteService = siteService;
			_userDialogs = userDialogs;
			_permissionService = permissionService;
			ScreenNameAnalytics = "Sites map";
			AppBarText = AppResources.SitesMapText;
		}
		public override void Init(object data)
		{
			base.Init(data);
            // A direct cast, so data must be a LocationInternalModel or null; any other type
            // throws InvalidCastException.
            var location = (SelectFromMapViewModel.LocationInternalModel)data;
            Task.Run(async () => { await InitMap(location); });
		}
		private async Task InitMap(SelectFromMapViewModel.LocationInternalModel userPosition = null)
		{
			using (_userDialogs.Loading(AppResources.LoadingText))
			{
                _permissionGranted = await _permissionService.VerifyLocationPermission();
				if (!_permissionGranted)
				{
					ShowToast(AppResources.LocationPermissionNotGrantedText, ToastType.Warning);
					return;
				}
				if(userPosition == null)
				{
					// When no position was passed, the device's current position is used.
					userPosition = new SelectFromMapViewModel.LocationInternalModel { Location = await MapOperationsHelper.GetUserPosition() };
				}
				if(userPosition == null)
				{
					return;
				}
				var backData = await _siteService.GetNearbySitesInternal(userPosition.Location.Latitude, userPosition.Location.Longitude, 1, 200, MaxDistance);
				if (backData == null || backData.Items == null)
					return;
				_allSites = backData.Items;
				var currentPosition = new Position(userPosition.Location.Latitude, userPosition.Location.Longitude);
				// The initial view spans 25 km whatever MaxDistance is, while the circle uses
				// metres, e.g. MaxDistance 100 gives a radius of 100000.
				SiteMap = new CustomMap(MapSpan.FromCenterAndRadius(currentPosition, Distance.FromKilometers(25)))
				{
					Circle = new MapCircle
					{
						Position = currentPosition, 
						Radius = MaxDistance * 1000
					}
				};
				foreach (var site in backData.Items)
				{
					// Sites missing either coordinate get no pin.
					if (!string.IsNullOrEmpty(site.Latitude) && !string.IsNullOrEmpty(site.Longitude))
					{
						double dbLatitude = 0;
						double dbLongitude = 0;
						// Comma separators become dots before the invariant parse, e.g. "45,12"
						// becomes "45.12"; the change is written back to the site objects held in
						// _allSites.
						site.Latitude = site.Latitude.Replace(",", ".");
						site.Longitude = site.Longitude.Replace(",", ".");
						try
						{
							// If parsing fails, any coordinate not yet parsed stays at 0 and the
							// pin is still added.
							dbLatitude = double.Parse(site.Latitude, CultureInfo.InvariantCulture);
							dbLongitude = double.Parse(site.Longitude, CultureInfo.InvariantCulture);
						}
						catch (FormatException)
						{
							Console.WriteLine(@"Unable to convert value to a Double.");
						}
						var pin = new Pin
						{
							Type = PinType.Generic,
							Label = site.SiteName,
							Position = new Position(dbLatitude, dbLongitude),
							Address = site.SiteAddress
						};
						pin.Clicked += (sender, e) => { SetSelectedSite(sender, e); };
						SiteMap.Pins.Add(pin);
					}
				}
				MapContainer = null;
				MapContainer = SiteMap;
			}
		}
		private void SetSelectedSite(object pinObj, EventArgs e)
		{
			var items = _allSites;
			var pin = pinObj as Pin;
			// Pins are matched to sites by name, so when names repeat the first site with that
			// name is chosen.
			var model = items.Where(x => x.SiteName == pin.Label).FirstOrDefault();
			// The site's ServisID is passed as navigation data to the details page.
			NavigationService.NavigateTo<SiteDetailsViewModel>(model.ServisID);
		}
	}
}
