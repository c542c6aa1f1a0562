/*
 * Gathers the fields needed to register a new site and submits them. Init loads the industry usage
 * types in the background. ReverseInit receives results from the pages and popups this screen
 * opens, and fills in the location, the country or the chosen usage. On register, required fields
 * are checked first. If no coordinates are set, the address is geocoded. The registration is then
 * sent. A pending result is saved to settings under the user's email, and the screen navigates
 * back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using altavel.Controls;
using altavel.Models.Api.Site.Output.Internal;
using altavel.Resources;
using altavel.Services.Implementations;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using altavel.ViewModels.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using static altavel.Controls.ToastDRAVEVIO;

namespace altavel.ViewModels.Sites.Internal
{
	public class RegisterSiteInternalViewModel : BasePageViewModel
	{
		private readonly ISiteService _siteService;
		private readonly IUserDialogs _userDialogs;
		private readonly ISettingsService _settingsService;
		private string _siteName;
		private string _region;
		private string _city;
		private string _address;
		private string _zipCode;
		private string _operatorName;
		private string _ownerName;
		private string _industryUsage;
		private string _comment;
		private string _selectedCountry;
		private double _longitude;
		private double _latitude;
		private string _longitudeText;
		private string _latitudeText;
		/// <summary>
		/// Stays null until InitSiteTypes succeeds; the industry usage selector checks for null
		/// before opening its list.
		/// </summary>
		private List<SitesTypesOutput.SiteType> _industryUsages;

		public RegisterSiteInternalViewModel(INavigationService navigationService,
			ISettingsService settingsService,
			ISiteService siteService,
			IUserDialogs userDialogs) : base(navigationService,
			settingsService)
		{
			_siteService = siteService;
			_userDialogs = userDialogs;
			_settingsService = settingsService;
			ScreenNameAnalytics = "Register new site";
			AppBarText = AppResources.RegisterNewSiteText;
			IsChooseFromMapIconVisible = true;
		}
		public override void Init(object data)
		{
			base.Init(data);
			// Not awaited, so the list may still be null if the selector is opened right away;
			// that case shows a toast.
			InitSiteTypes();
		}
		public override void ReverseInit(object data)
		{
			base.ReverseInit(data);
			// The type of the returned object decides which source it came from: map picker, list
			// popup or country popup.
			if (data is SelectFromMapViewModel.LocationInternalModel)
			{
				var location = (SelectFromMapViewModel.LocationInternalModel) data;
				// Turns the two-letter code into an English country name by building a RegionInfo
				// for each specific culture and taking the first match, e.g. "FR" gives "France".
				// Yields null when nothing matches.
				var selectedCountry = CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(x => new RegionInfo(x.Name)).FirstOrDefault(region => region.TwoLetterISORegionName == location.CountryCode)?.EnglishName;
				Region = location.Region;
				City = location.City;
				Address = location.SiteAddress;
				ZipCode = location.ZipCode;
				SelectedCountry = selectedCountry;
				Longitude = location.Location.Longitude;
				Latitude = location.Location.Latitude;
				// The text copies use a dot as decimal separator even on comma cultures, e.g.
				// "12,5" becomes "12.5".
				LongitudeText = location.Location.Longitude.ToString().Replace(',', '.');
				LatitudeText = location.Location.Latitude.ToString().Replace(',', '.');
			}
			else if (data is SelectListPopupViewModel.SelectListModel)
			{
				SetSelectedValue(data);
			}
			else if (data is SelectCountryPopupMessage)
			{
				var message = (SelectCountryPopupMessage) data;
				SelectedCountry = message.SelectedCountry;
				// Only the numeric coordinates are zeroed, so the next register call geocodes the
				// address instead of reusing a map point from before the country change.
				ClearLocation();
			}
		}
		private async Task InitSiteTypes()
		{
			var res = await _siteService.GetIndustryUsages();
			if (res == null)
			{
				ShowToast(AppResources.CheckInternetText, ToastType.Warning);
			}
			else if (res.Code == "2")
			{
				_industryUsages = res.Items;
			}
			else
			{
				ShowToast(res.Description, ToastType.Error);
			}
		}
		private void SetSelectedValue(object data)
		{
			var model = (SelectListPopupViewModel.SelectListModel) data;
			// This type matches the one set in ExecuteSelectIndustryUsageCommand; other list types
			// are ignored.
			if (model.Type == "INDUSTRY_USAGE")
			{
				IndustryUsage = model.SelectedItem;
			}
		}
		private void ClearLocation()
		{
			// Zero works as the "no coordinates" marker that ExecuteRegisterCommand checks.
			Latitude = 0;
			Longitude = 0;
		}
		private async Task ExecuteSelectCountryCommand()
		{
			await NavigationService.PushPopup<SelectCountryPopupViewModel>();
		}
		private bool Validate()
		{
			// SiteName, SelectedCountry, City, Address, IndustryUsage and OperatorName are
			// required; Region, ZipCode, OwnerName and Comment may be empty.
			var validate = !string.IsNullOrEmpty(SiteName) && !string.IsNullOrEmpty(SelectedCountry) && !string.IsNullOrEmpty(City) && !string.IsNullOrEmpty(Address) && !string.IsNullOrEmpty(IndustryUsage) && !string.IsNullOrEmpty(OperatorName);
			if (!validate)
				ShowToast(AppResources.YouHaveToFillAllText, ToastType.Warning);
			return validate;
		}
		private async Task ExecuteRegisterCommand()
		{
			if (!Validate())
				return;
			RegisterSiteInternalOutput result = new RegisterSiteInternalOutput();
			// If either coordinate is zero, the address is geocoded from a query such as "Main St
			// 1, Lyon, France".
			if (Longitude == 0 || Latitude == 0)
			{
				var getPin = $"{Address}, {City}, {SelectedCountry}";
				IEnumerable<Location> locations;
				try
				{
					// Any exception from geocoding produces the same warning as an empty result,
					// and registration stops.
					locations = await Geocoding.GetLocationsAsync(getPin);
				}
				catch (Exception)
				{
					ShowToast(AppResources.IncorrectSiteAddressOrLocationDisabledText, ToastType.Warning);
					return;
				}
				var locationList = locations?.ToList();
				if (locationList == null || locationList.Count == 0)
				{
					ShowToast(AppResources.IncorrectSiteAddressOrLocationDisabledText, ToastType.Warning);
					return;
				}
				// Only the first geocoding match is used.
				var position = locationList.FirstOrDefault();
				Longitude = position.Longitude;
				Latitude = position.Latitude;
				// A match with a zero coordinate is rejected as well, since zero means "no
				// location" here.
				if (Longitude == 0 || Latitude == 0)
				{
					ShowToast(AppResources.NoLocationFoundOrSelectFromMapText, ToastType.Warning);
					return;
				}
			}
			using (_userDialogs.Loading(AppResources.PleaseWaitText))
			{
				// Invariant culture ensures the coordinates are sent with a dot separator whatever
				// the device culture is.
				result = await _siteService.RegisterSiteInternal(UserEmail, SiteName, SelectedCountry, Region, City, Address,
					ZipCode, Latitude.ToString(CultureInfo.InvariantCulture), Longitude.ToString(CultureInfo.InvariantCulture), OperatorName, OwnerName, IndustryUsage, Comment);
			}
			// A null result is reported as a connectivity problem.
			if (result == null)
			{
				ShowToast(AppResources.CheckInternetText, ToastType.Warning);
				return;
			}
			// Success needs both CodeText "OK" and RegistrationStatus "PEN"; any other combination
			// shows the server's description as info.
			if (result.CodeText == "OK" && result.RegistrationStatus == "PEN")
			{
				await _userDialogs.AlertAsync(AppResources.SiteRegistrationIsPendingText, AppResources.SuccessText);
				SendDetailedEvent("register_add_site","REGISTER","user_type","INTERNAL");
				var newSiteInReview = new PendingSiteRegistration
				{
					SiteName = SiteName,
					RegId = result.RegistrationID
				};
				// The pending site and its registration id are passed to settings under the user's
				// email and the PendingRegistrations key.
				_settingsService.UpdateArray(newSiteInReview, UserEmail, PrefNames.PendingRegistrations);
				await NavigationService.GoBack();
			}
			else
			{
				await _userDialogs.AlertAsync(result.Description, AppResources.InfoText);
			}
		}
		private void ExecuteSelectIndustryUsageCommand()
		{
			if (_industryUsages != null)
			{
				// The popup receives only the type values; the selection comes back through
				// ReverseInit tagged INDUSTRY_USAGE.
				NavigationService.PushPopup<SelectListPopupViewModel>(new SelectListPopupViewModel.SelectListModel
				{
					Items = _industryUsages.Select(x => x.Value).ToList(),
					Type = "INDUSTRY_USAGE",
					PopupTitle = "Industry usage"
				});
			}
			else
			{
				ShowToast(AppResources.IndustryUsagesNotFoundText, ToastType.Warning);
			}
		}
		public string SelectedCountry
		{
			get => _selectedCountry;
			set => SetProperty(ref _selectedCountry, value);
		}
		public string SiteName
		{
			get => _siteName;
			set => SetProperty(ref _siteName, value);
		}
		public string Region
		{
			get => _region;
			set => SetProperty(ref _region, value);
		}
		public string City
		{
			get => _city;
			set => SetProperty(ref _city, value);
		}
		public string Address
		{
			get => _address;
			set => SetProperty(ref _address, value);
		}
		public string ZipCode
		{
			get => _zipCode;
			set => SetProperty(ref _zipCode, value);
		}
		public string OperatorName
		{
			get => _operatorName;
			set => SetProperty(ref _operatorName, value);
		}
		public string OwnerName
		{
			get => _ownerName;
			set => SetProperty(ref _ownerName, value);
		}
		public string IndustryUsage
		{
			get => _industryUsage;
			set => SetProperty(ref _industryUsage, value);
		}
		public string Comment
		{
			get => _comment;
			set => SetProperty(ref _comment, value);
		}
		public double Longitude
		{
			get => _longitude;
			set => SetProperty(ref _longitude, value);
		}
		public double Latitude
		{
			get => _latitude;
			set => SetProperty(ref _latitude, value);
		}
		public string LongitudeText
		{
			get => _longitudeText;
			set => SetProperty(ref _longitudeText, value);
		}
		public string LatitudeText
		{
			get => _latitudeText;
			set => SetProperty(ref _latitudeText, value);
		}
		/// <summary>
		/// Record stored in settings for each registration awaiting review.
		/// </summary>
		public class PendingSiteRegistration
		{
			public string SiteName { get; set; }
			public string RegId { get; set; }
		}
		/// <summary>
		/// A new Command is created on each read, and its execute methods run without being
		/// awaited.
		/// </summary>
		public Command RegisterCommand => new Command(() => { ExecuteRegisterCommand(); });
		public Command SelectCountryCommand => new Command(() => { ExecuteSelectCountryCommand(); });
		public Command SelectIndustryUsageCommand => new Command(() => { ExecuteSelectIndustryUsageCommand(); });
	}
}
