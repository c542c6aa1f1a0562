/*
 * Loads one location's details by the id given to Init and shows them in a single tab. While the
 * service call runs, a loading dialog is shown. If the call returns null, a warning toast appears
 * and no tabs are built. Otherwise the result is stored in LocationDetails and CreateTabs builds
 * the tab. Init does not await the load, so the tab appears only after the response arrives.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using altavel.Controls;
using altavel.Data;
using altavel.Models;
using altavel.Models.Api.Locations.Output;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.Views.TabbedLocation;
using static altavel.Controls.ToastDRAVEVIO;

namespace altavel.ViewModels.Sites.Internal
{
	public class LocationDetailsViewModel : TabbedViewModel
	{
		private readonly IUserDialogs _userDialogs;
		private readonly ILocationService _locationService;
		/// <summary>
		/// Stays null until a fetch returns a result.
		/// </summary>
		private GetLocationDetailsOutput.LocationDetails _locationDetails;
		public LocationDetailsViewModel(INavigationService navigationService, 
			ISettingsService settingsService, 
			IUserDialogs userDialogs, 
			IDocumentService documentService,
			IUserService userService, 
			IDownloadService downloadService, 
			IPermissionService permissionService,
			ILocationService locationService) : base(navigationService,
			settingsService, 
			userDialogs, 
			documentService, 
			userService, 
			downloadService, 
			permissionService)
		{
			_userDialogs = userDialogs;
			_locationService = locationService;
		}
		public override void Init(object data)
		{
			base.Init(data);
			// Data is expected to be the location id string; any other type reaches the service as
			// a null id.
			InitLocationDetails(data as string);
		}
		private async Task InitLocationDetails(string id)
		{
			// The using block closes the loading dialog on every exit, including the early return.
			using (_userDialogs.Loading(AppResources.PleaseWaitText))
			{
				var result = await _locationService.GetLocationDetails(id, UserEmail);
				if (result == null)
				{
					ShowToast(AppResources.SmthWentWrongText, ToastType.Warning);
					return;
				}
				LocationDetails = result.Item;
				CreateTabs();
			}
		}
		public void CreateTabs()
		{
			var list = new System.Collections.Generic.List<TabbedMenuModel>();
			var detailsView = new TabbedMenuModel
			{
				ViewContent = new LocationDetailsView {BindingContext = this},
				ActiveIconSource = StaticImageManager.DravevioFactoryIcon,
				InActiveIconSource = StaticImageManager.InActiveDravevioFactoryIcon,
				Name = "Location details",
				IsActive = true
			};
			list.Add(detailsView);
			// The whole list is replaced rather than appended to, so calling this again still
			// yields one tab.
			ListOfViews = list;
		}
		public GetLocationDetailsOutput.LocationDetails LocationDetails
		{
			get => _locationDetails;
			set => SetProperty(ref _locationDetails, value);
		}
	}
}
