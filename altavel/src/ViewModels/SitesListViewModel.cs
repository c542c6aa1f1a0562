/*
 * Shows a list of sites in one of two modes chosen by UserIsInternal. Internal users get a paged
 * InfiniteScrollCollection filled from nearby-site and search calls around a map-chosen or device
 * location. External users get a full ObservableCollection of their own sites plus locally kept
 * unconfirmed ones, ordered by distance. When offline, both modes read the lists saved in settings
 * under per-user keys instead of calling the service. Init picks the mode and starts the first
 * load; ReverseInit takes a location back from the map page. Download and delete commands write
 * drafts to settings, flip IsDownloaded and write the row back at its own index, whose Replace
 * event can reload the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using altavel.Controls;
using altavel.Helpers;
using altavel.Models;
using altavel.Models.Api.Site.Output;
using altavel.Models.Drafts;
using altavel.Services.Implementations;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using Xamarin.Essentials;
using Xamarin.Forms;
using altavel.Models.Api.Site.Output.Internal;
using altavel.ViewModels.Base;
using Xamarin.Forms.Extended;
using static altavel.ViewModels.NewSiteViewModel;
using altavel.ViewModels.Sites.Internal;
using altavel.Models.Api.Base;
using System.Collections.ObjectModel;

namespace altavel.ViewModels
{
    public class SitesListViewModel : BasePageViewModel
    {
        /// <summary>
        /// Row model for the external list: wraps a SiteModel with the two flags that rows bind to.
        /// The flags are settable so favorite, download and delete handling can change them on the
        /// same instance that is already in the list. Instances are also stored in settings under
        /// PrefNames.SiteExternalOffline and read back as List&lt;SiteListItem&gt;.
        /// </summary>
        public class SiteListItem
        {
            public SiteListItem(SiteModel site, bool isFavorite, bool isDownloaded)
            {
                IsFavorite = isFavorite;
                Site = site;
                IsDownloaded = isDownloaded;
            }

            public bool IsFavorite { get; set; }
            public SiteModel Site { get; set; }
            public bool IsDownloaded { get; set; }
        }

        /// <summary>
        /// Row model for the internal list, built from a
        /// NearbySitesInternalOutput.SiteModelInternal. The same type is saved under
        /// PrefNames.SiteInternalOffline and read back when offline, so the saved and online rows
        /// share one shape and can be matched by Site.ServisID.
        /// </summary>
        public class SiteListItemInternal
        {
            public SiteListItemInternal(NearbySitesInternalOutput.SiteModelInternal site, bool isFavorite, bool isDownloaded)
            {
                IsFavorite = isFavorite;
                Site = site;
                IsDownloaded = isDownloaded;
            }

            public bool IsFavorite { get; set; }
            public NearbySitesInternalOutput.SiteModelInternal Site { get; set; }
            public bool IsDownloaded { get; set; }
        }

        #region -- Private helpers --
        private readonly ISettingsService _settingsService;
        private readonly IUserDialogs _userDialogs;
        private readonly IPermissionService _permissionService;
        private readonly ISiteService _siteService;

        /// <summary>
        /// Number of items requested per page from GetNearbySitesInternal; the internal search asks
        /// for all results in one call and does not use it.
        /// </summary>
        private const int PageSize = 15;
        private string _searchQuery;
        /// <summary>
        /// External sites after merging server and unconfirmed sites and ordering them; also
        /// published as App.AllSites for searching and handed to the map page.
        /// </summary>
        private List<SiteModel> _allSites;
        /// <summary>
        /// Internal rows saved for offline use, read by LoadSitesInternal when offline;
        /// StartSearchDraftInternal filters this list, so it stays null until an offline load has
        /// run.
        /// </summary>
        private List<SiteListItemInternal> _allDraftSitesInternal;
        /// <summary>
        /// Internal favorites from the service; stays null until InitFavorites gets a response with
        /// Items, and the lookups use ?. so a null list marks no row as favorite.
        /// </summary>
        private List<FavoritesSitesInternalOutput.FavoriteSiteInternal> _favoriteSites;
        /// <summary>
        /// Last location passed explicitly to InitSitesInternal; a later call without a location,
        /// such as a refresh or a cleared query, reuses it before falling back to the device
        /// position.
        /// </summary>
        private Location selectedLocation;
        private string _scrollDirection;
        private string _currentLocation;
        private bool _floatingButtonIsVisible;
        private bool _isSelectSiteMode;
        private bool _noItemsVisibility;
        private bool _isRefreshing;
        private bool _permissionGranted;
        private bool _isLoading;
        private bool _isSwipeViewOpen;
        /// <summary>
        /// Item count the next internal load is compared against: result.Total for nearby pages,
        /// result.Count for a search.
        /// </summary>
        private int _totalItemsInternal;
        private bool _addSiteInternalVisibility;
        private bool _addSiteExternalVisibility;
        private ObservableCollection<SiteListItem> _siteItems = new ObservableCollection<SiteListItem>();
        private InfiniteScrollCollection<SiteListItemInternal> _siteItemsInternal = new InfiniteScrollCollection<SiteListItemInternal>();
        /// <summary>
        /// Last query sent to the internal search service; StartSearch skips an online search whose
        /// query equals it. Reset to empty after a full load and in ReverseInit so the same text
        /// can be searched again.
        /// </summary>
        private string _previousSearch = string.Empty;


        #endregion

        /// <summary>
        /// Keeps the services it needs, wires the commands that need no item argument, and picks
        /// the search placeholder by user type. No loading happens here; Init starts it.
        /// </summary>
        public SitesListViewModel(INavigationService navigationService,
            ISettingsService settingsService,
            IUserDialogs userDialogs,
            ISiteService siteService,
            IPermissionService permissionService,
            IProductService productService) : base(navigationService, settingsService)
        {
            _settingsService = settingsService;
            _userDialogs = userDialogs;
            _permissionService = permissionService;
            _siteService = siteService;

            ScreenNameAnalytics = "Sites list";
            
            AppBarText = altavel.Resources.AppResources.SitesListText;

            // StartSearch returns at once while IsLoading is set, so a search tap during a page
            // load is dropped.
            SearchCommand = new Command(() => StartSearch());

            AddSiteCommand = new Command(async () => await NavigationService.NavigateTo<NewSiteViewModel>(null, true));

            GetLocationCommand = new Command(async () => await NavigationService.NavigateTo<SelectFromMapViewModel>(null, true));

            // Internal users search through the service, external users filter their own list by
            // name or ServisID, hence the different hint text.
            if (UserIsInternal)
                PlaceholderText = altavel.Resources.AppResources.SearchPlaceholderInternalText;
            else
                PlaceholderText = altavel.Resources.AppResources.SearchSiteByNameText;
        }

        #region -- Public properties --
       
        /// <summary>
        /// Drives the floating add button from the list's scroll events, external users only.
        /// </summary>
        public string ScrollDirection
        {
            get => _scrollDirection;
            set
            {
                // Internal users ignore the value entirely: it is not stored and the button is
                // left as it is.
                if (UserIsInternal) return;

                else
                {
                    // The button hides only while scrolling towards the end; any other value, null
                    // included, shows it again.
                    FloatingButtonIsVisible = value != ListViewScrollEvents.TowardsEnd;
                    SetProperty(ref _scrollDirection, value);
                }
            }
        }
        /// <summary>
        /// Replacing the collection drops any CollectionChanged handler on the old one, so
        /// InitSitesExternal and InitDraftSitesExternal attach SiteItems_CollectionChanged after
        /// assigning; the collection built by SearchSite gets no handler.
        /// </summary>
        public ObservableCollection<SiteListItem> SiteItems
        {
            get => _siteItems;
            set
            {
                SetProperty(ref _siteItems, value);

                RaisePropertyChanged(nameof(SiteItems));
            }
        }

        public bool IsSwipeViewOpen
        {
            get => _isSwipeViewOpen;
            set => SetProperty(ref _isSwipeViewOpen, value);
        }

        /// <summary>
        /// Replacing the collection drops the old Replace handler; InitSitesInternal and
        /// InitDraftSitesInternal attach SiteItemsInternal_CollectionChanged to the new one, while
        /// StartSearchInternal does not.
        /// </summary>
        public InfiniteScrollCollection<SiteListItemInternal> SiteItemsInternal
        {
            get => _siteItemsInternal;
            set
            {
                SetProperty(ref _siteItemsInternal, value);
                RaisePropertyChanged(nameof(SiteItemsInternal));
            }
        }

        public string CurrentLocation
        {
            get => _currentLocation;
            set => SetProperty(ref _currentLocation, value);
        }

        /// <summary>
        /// Computed from the current count; a change is announced for it only by SearchSite, so
        /// bindings pick up a new value only after a search.
        /// </summary>
        public bool IsNotFoundVisible => SiteItems.Count == 0;

        public bool IsSelectSiteMode
        {
            get => _isSelectSiteMode;
            set => SetProperty(ref _isSelectSiteMode, value);
        }
        public bool NoItemsVisibility
        {
            get => _noItemsVisibility;
            set => SetProperty(ref _noItemsVisibility, value);
        }
        public bool FloatingButtonIsVisible
        {
            get => _floatingButtonIsVisible;
            set => SetProperty(ref _floatingButtonIsVisible, value);
        }
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public bool AddSiteInternalVisibility
        {
            get => _addSiteInternalVisibility;
            set => SetProperty(ref _addSiteInternalVisibility, value);
        }

        public bool AddSiteExternalVisibility
        {
            get => _addSiteExternalVisibility;
            set => SetProperty(ref _addSiteExternalVisibility, value);
        }
        /// <summary>
        /// Clearing the query to an empty string reloads the full list for the user type; null does
        /// not match string.Empty and reloads nothing.
        /// </summary>
        public string SearchQuery
        {
            get => _searchQuery;
            set
            {
                // The reload is started before the new value is stored and its task is not
                // awaited, so it runs on in the background after the setter returns.
                if (UserIsInternal && value == string.Empty)
                    InitSitesInternal();
                else if(!UserIsInternal && value == string.Empty)
                    InitSitesExternal();
                SetProperty(ref _searchQuery, value);
            }
        }

        public Command AddSiteCommand { get; set; }
        /// <summary>
        /// Command properties with =&gt; build a new Command each time the getter is read; the item
        /// arrives as the command parameter from the row that raised it.
        /// </summary>
        public Command<SiteListItem> AddDeleteSiteToFavoritesCommand => new Command<SiteListItem>((siteItem) => ExecuteAddDeleteSiteToFavorites(siteItem));
        public Command<SiteListItemInternal> AddDeleteSiteToFavoritesInternalCommand => new Command<SiteListItemInternal>(async (siteItem) => await ExecuteAddDeleteSiteToFavoritesInternalCommand(siteItem));
        public Command GetLocationCommand { get; set; }
        public Command RegisterSiteInternalCommand => new Command(() => ExecuteRegisterSiteInternalCommand());
        public Command SitesMapCommand => new Command(async () => await ExecuteSitesMapCommand());
        public Command RefreshCommand => new Command(async () => await ExecuteRefreshCommand());
        public Command<SiteListItemInternal> DownloadInternalSiteCommand => new Command<SiteListItemInternal>(async (siteInfo) => await ExecuteDownloadInternalSiteCommand(siteInfo));
        public Command<SiteListItemInternal> SelectedSiteItemInternalCommand => new Command<SiteListItemInternal>(async (siteInfo) => await ExecuteSelectedSiteItemInternalCommand(siteInfo));
        public Command<SiteListItemInternal> DeleteDownloadedInternalSiteCommand => new Command<SiteListItemInternal>(async (siteInfo) => await ExecuteDeleteDownloadedInternalSiteCommand(siteInfo));
        public Command<SiteListItem> DownloadExternalSiteCommand => new Command<SiteListItem>(async (siteInfo) => await ExecuteDownloadExternalSiteCommand(siteInfo));
        public Command<SiteListItem> SelectedSiteItemExternalCommand => new Command<SiteListItem>(async (siteInfo) => await ExecuteSelectedSiteItemExternalCommand(siteInfo));
        public Command<SiteListItem> DeleteDownloadedExternalSiteCommand => new Command<SiteListItem>(async (siteInfo) => await ExecuteDeleteDownloadedExternalSiteCommand(siteInfo));

        /// <summary>
        /// Location shared with the map pages: set by ReverseInit from the map result, rebuilt from
        /// the geocoded placemark during internal loads, and passed to SitesMapInternalViewModel.
        /// </summary>
        public SelectFromMapViewModel.LocationInternalModel SelectedLocation { get; set; }

        #endregion

        #region -- Overrides --

        /// <summary>
        /// Sets up page flags from the mode and connectivity, then starts the first load on the
        /// main thread without waiting for it.
        /// </summary>
        public override void Init(object data)
        {
            base.Init(data);

            // A non-null argument is cast to bool, so any other type throws InvalidCastException;
            // with null the field keeps its previous value.
            if (data != null)
                _isSelectSiteMode = (bool)data;

            // Setting the property notifies bindings; the field is what the selection commands
            // read later.
            IsSelectSiteMode = _isSelectSiteMode;

            // Select mode hides adding and map picking, and the add icon is shown to external
            // users only.
            IsAddNewSiteIconVisible = !_isSelectSiteMode && !UserIsInternal;

            IsFromMapIconVisible = !_isSelectSiteMode;
            IsSearchBarVisible = true;

            // Offline there is nothing to search on the server, so the search bar is hidden; only
            // one add-site button becomes visible, and only when online.
            if (!IsOnline)
                IsSearchBarVisible = false;

            if(UserIsInternal && IsOnline)
                AddSiteInternalVisibility = true;
            if(!UserIsInternal && IsOnline)
                AddSiteExternalVisibility = true;

            // BeginInvokeOnMainThread queues the load, so Init returns before any site is fetched.
            if (UserIsInternal)
            Device.BeginInvokeOnMainThread(async () => await LoadSitesInternal());
            else
            Device.BeginInvokeOnMainThread(async () => await LoadSitesExternal());
        }

        /// <summary>
        /// Runs when a page returns to this one; data, when present, is cast to
        /// LocationInternalModel, so a value of another type throws.
        /// </summary>
        public override void ReverseInit(object data)
        {
            base.ReverseInit(data);

            // Cleared so that a query equal to the last one still runs around the newly chosen
            // location.
            _previousSearch = string.Empty;

            // With null data SelectedLocation keeps whatever an earlier load or return left in it.
            if (data != null)
                SelectedLocation = (SelectFromMapViewModel.LocationInternalModel)data;

            // External users always refresh with no location; internal users with no location at
            // all get no reload.
            if (SelectedLocation == null)
            {
                if (!UserIsInternal)
                    Device.BeginInvokeOnMainThread(async () => await ExecuteRefreshCommand());
            }

            else
            {
                if (UserIsInternal)
                {
                    // With a search query present the search runs again around the new location.
                    if(string.IsNullOrEmpty(SearchQuery))
                        Device.BeginInvokeOnMainThread(async () => await LoadSitesInternal(SelectedLocation.Location));
                    else Device.BeginInvokeOnMainThread(async () => await StartSearchInternal(SelectedLocation.Location));
                }
            }
        }
        #endregion


        #region -- Private helpers --

        /// <summary>
        /// Reloads the list for the current user type; called by the pull-to-refresh command,
        /// ReverseInit and both Replace handlers.
        /// </summary>
        async Task ExecuteRefreshCommand()
        {
            if (UserIsInternal)
                await LoadSitesInternal();
            else
                await LoadSitesExternal();
        }

        /// <summary>
        /// The navigation task is not awaited, so the command returns as soon as navigation starts.
        /// </summary>
        void ExecuteRegisterSiteInternalCommand()
        {
            NavigationService.NavigateTo<RegisterSiteInternalViewModel>(null, true);
        }

        /// <summary>
        /// Online it fetches around the given or remembered location; offline it shows the saved
        /// internal rows, an empty list when nothing is stored.
        /// </summary>
        async Task LoadSitesInternal(Location location = null)
        {
            if (IsOnline)
                await InitSitesInternal(location);
            else
            {
                _allDraftSitesInternal = SettingsService.GetData<List<SiteListItemInternal>>(PrefNames.SiteInternalOffline, UserEmail) ?? new List<SiteListItemInternal>();
                InitDraftSitesInternal(_allDraftSitesInternal);
            }
        }

        /// <summary>
        /// Online it rebuilds the list from the service, offline from the saved external rows.
        /// </summary>
        async Task LoadSitesExternal(Location location = null)
        {
            if (IsOnline)
                await InitSitesExternal();
            else
                InitDraftSitesExternal();
        }

        #region --Sites init methods

        /// <summary>
        /// Shows a fixed list of rows through the paging collection: OnLoadMore hands back the
        /// whole list as one page, and OnCanLoadMore compares the collection count with the count
        /// captured at the start. With 4 rows the first load adds 4, then 4 &lt; 4 is false and no
        /// further load is asked for.
        /// </summary>
        private void InitDraftSitesInternal(List<SiteListItemInternal> sites)
        {
            int itemCount = sites.Count;

            SiteItemsInternal = new InfiniteScrollCollection<SiteListItemInternal>
            {
                OnLoadMore = async () =>
                {
                    return sites;
                },

                OnCanLoadMore = () =>
                {
                    return SiteItemsInternal.Count < itemCount;
                }
            };


            SiteItemsInternal.LoadMoreAsync();
            SiteItemsInternal.CollectionChanged += SiteItemsInternal_CollectionChanged;
        }

        /// <summary>
        /// Offline external list: the saved rows or an empty collection, with the Replace handler
        /// attached and the empty-state flag set from the count.
        /// </summary>
        private void InitDraftSitesExternal()
        {
            var savedDrafts = SettingsService.GetData<List<SiteListItem>>(PrefNames.SiteExternalOffline, UserEmail);

            SiteItems = new ObservableCollection<SiteListItem>(savedDrafts ?? new List<SiteListItem>());
            SiteItems.CollectionChanged += SiteItems_CollectionChanged;

            NoItemsVisibility = SiteItems.Count == 0;
        }

        /// <summary>
        /// Fetches internal favorites behind a loading dialog that the using block closes; a null
        /// response or null Items leaves the previous _favoriteSites in place.
        /// </summary>
        private async Task InitFavorites()
        {
            using (_userDialogs.Loading(altavel.Resources.AppResources.PleaseWaitText))
            {
                var response = await _siteService.GetFavoritesInternal(UserEmail);

                if(response != null && response.Items != null)
                    _favoriteSites = response.Items;
            }
        }

        /// <summary>
        /// Full online load for internal users. Order matters: permission, then a resolved and
        /// checked location, then favorites, then the collection whose first page is awaited before
        /// the Replace handler is attached, then pending registrations in select mode, and last the
        /// empty-state flags.
        /// </summary>
        public async Task InitSitesInternal(Location location = null)
        {
            // Set first so every early return below has to clear it again, as the permission and
            // location checks do.
            IsRefreshing = true;

            // Remembered so later loads without an explicit location stay at this point.
            if (location != null)
                selectedLocation = location;

            _permissionGranted = await _permissionService.VerifyLocationPermission();

            // Without location permission the list is left as it was and only a warning toast is
            // shown.
            if (!_permissionGranted)
            {
                ShowToast(altavel.Resources.AppResources.LocationPermissionNotGrantedText, ToastDRAVEVIO.ToastType.Warning);
                IsRefreshing = false;
                return;
            }

            // No explicit location: reuse the remembered one, otherwise ask the helper for the
            // device position.
            if (location == null)
            {
                Location loc;
                if (selectedLocation == null)
                    loc = await MapOperationsHelper.GetUserPosition();
                else
                    loc = selectedLocation;

                location = loc;
            }
            else
            {
                // Xamarin.Essentials reverse geocoding; with no placemark both parts are null and
                // the label becomes ", ".
                Placemark placemark = (await Geocoding.GetPlacemarksAsync(new Location(location.Latitude, location.Longitude))).FirstOrDefault();
                CurrentLocation = placemark?.CountryCode + ", " + placemark?.Locality;

                // Prefers the placemark's own location and falls back to the given one when no
                // placemark came back.
                SelectedLocation = new SelectFromMapViewModel.LocationInternalModel
                {
                    Location = placemark?.Location ?? location
                };
            }

            // A latitude or longitude of exactly zero counts as unavailable, so a point on the
            // equator or the prime meridian is rejected here as well.
            if (location == null || location.Latitude == 0 || location.Longitude == 0)
            {
                ShowToast(altavel.Resources.AppResources.LocationIsUnavailableText, ToastDRAVEVIO.ToastType.Warning);
                IsRefreshing = false;
                return;
            }

            // Loaded before the collection is built so every page can mark favorites while mapping
            // rows.
            await InitFavorites();

            // Captured by both lambdas; it stays zero until the first page has loaded, then holds
            // the number of pending rows inserted at the top so paging counts only server rows.
            var pendingCount = 0;

            SiteItemsInternal = new InfiniteScrollCollection<SiteListItemInternal>
            {
                OnLoadMore = async () =>
                {
                    // While set, StartSearch ignores requests, so a search cannot replace the
                    // collection mid-page.
                    IsLoading = true;

                    // Each page repeats the reverse geocoding and rebuilds SelectedLocation from
                    // the location captured when the collection was made.
                    Placemark placemark = (await Geocoding.GetPlacemarksAsync(new Location(location.Latitude, location.Longitude))).FirstOrDefault();
                    CurrentLocation = placemark?.CountryCode + ", " + placemark?.Locality;

                    SelectedLocation = new SelectFromMapViewModel.LocationInternalModel
                    {
                        Location = placemark?.Location ?? location
                    };

                    // On the first call pendingCount is still zero, so loadedCount equals the
                    // collection count.
                    var loadedCount = SiteItemsInternal.Count - pendingCount;

                    // The start argument is one-based: with 15 items loaded the next request asks
                    // for position 16 and another PageSize of 15 items, not counting the pending
                    // registrations added in select mode; the last argument is passed as 100
                    // unchanged.
                    var result = await _siteService.GetNearbySitesInternal(location.Latitude, location.Longitude, loadedCount + 1, PageSize, 100);

                    // Read on every page so rows already saved for offline use show as downloaded.
                    var locallySaved = SettingsService.GetData<List<SiteListItemInternal>>(PrefNames.SiteInternalOffline, UserEmail);

                    // A null result or Items gives an empty page, and _totalItemsInternal keeps
                    // its previous value.
                    if (result == null || result.Items == null)
                        return new List<SiteListItemInternal>();

                    // A row is a favorite when any favorite's ServisId equals its ServisID; every
                    // row starts as not downloaded.
                    var items = result.Items.Select(x => new SiteListItemInternal(x, _favoriteSites?.FirstOrDefault(y => y.ServisId == x.ServisID) != null, false)).ToList();

                    // Rows whose ServisID matches a saved row are marked downloaded; saved rows
                    // not on this page are skipped.
                    if (locallySaved != null)
                    {
                        foreach (var site in locallySaved)
                        {
                            var itemToUpdate = items.FirstOrDefault(siteItem => siteItem.Site.ServisID == site.Site.ServisID);

                            if (itemToUpdate != null)
                                itemToUpdate.IsDownloaded = true;
                        }
                    }
                    // Total from the server bounds paging: with Total 40, 2 pending rows and 32
                    // rows shown, 30 < 40 lets the next page load.
                    _totalItemsInternal = result.Total;
                    IsLoading = false;
                    return items;
                },

                OnCanLoadMore = () =>
                {
                    // Pending rows are not part of the server total, so they are subtracted before
                    // the comparison.
                    return SiteItemsInternal.Count - pendingCount < _totalItemsInternal;
                }
            };

            // The first page is awaited before attaching the handler; the pending inserts below
            // raise Add events, which the handler ignores.
            await SiteItemsInternal.LoadMoreAsync();
            SiteItemsInternal.CollectionChanged += SiteItemsInternal_CollectionChanged;

            // When picking a site, the user's own registrations whose Status equals "PEN" are
            // shown first, marked not approved so the download command skips them.
            if (IsSelectSiteMode)
            {
                var registeredSites = await _siteService.GetRegisteredSitesPerUser();
                // With no registrations returned the method ends here, before the empty-state
                // flags and IsRefreshing are updated.
                if (registeredSites == null)
                    return;
                // The projection is lazy: the foreach builds the rows, and Count() runs it again
                // only to count them.
                var siteListItems = registeredSites.Where(x => x.Status == "PEN").ToList().Select(x =>
                new SiteListItemInternal(new NearbySitesInternalOutput.SiteModelInternal
                {
                    SiteName = x.SiteName,
                    ServisID = x.SreID,
                    Country = x.Country,
                    IsApproved = false,
                },
                false, false));

                // Each row goes to index 0 in turn, so pending A then B end up as B, A above the
                // server rows.
                foreach (var pendingSite in siteListItems)
                    SiteItemsInternal.Insert(0, pendingSite);
                pendingCount = siteListItems.Count();

            }

            // An empty list also ends the refresh and forgets the last query, as a full list does.
            if (SiteItemsInternal == null || SiteItemsInternal.Count == 0)
            {
                NoItemsVisibility = true;
                IsRefreshing = false;
                _previousSearch = string.Empty;
                return;
            }
            else
            {
                NoItemsVisibility = false;
            }

            // Reached only with rows present; the empty case returned above after clearing the
            // same two values.
            IsRefreshing = false;

            _previousSearch = string.Empty;
        }
        #endregion

        /// <summary>
        /// The location argument is always replaced by SelectedLocation.Location; with no
        /// SelectedLocation yet the search falls back to the device position.
        /// </summary>
        public async Task StartSearchInternal(Location location = null)
        {
            // Unlike InitSitesInternal there is no permission check and IsRefreshing is not set at
            // the start.
            location = SelectedLocation?.Location;

            if (location == null)
            {
                Location loc;
                if (selectedLocation == null)
                    loc = await MapOperationsHelper.GetUserPosition();
                else
                    loc = selectedLocation;

                location = loc;
            }
            else
            {
                Placemark placemark = (await Geocoding.GetPlacemarksAsync(new Location(location.Latitude, location.Longitude))).FirstOrDefault();
                CurrentLocation = placemark?.CountryCode + ", " + placemark?.Locality;

                SelectedLocation = new SelectFromMapViewModel.LocationInternalModel
                {
                    Location = placemark?.Location ?? location
                };
            }

            // Same zero-coordinate rule as the nearby load; the toast is queued on the main thread
            // and the list is left unchanged.
            if (location == null || location.Latitude == 0 || location.Longitude == 0)
            {
                Device.BeginInvokeOnMainThread(() => ShowToast(altavel.Resources.AppResources.LocationIsUnavailableText, ToastDRAVEVIO.ToastType.Warning));
                return;
            }

            await InitFavorites();

            // The search result arrives as one list, so OnLoadMore returns it whole and
            // OnCanLoadMore stops after it: with 7 results the count reaches 7 and 7 < 7 is false.
            SiteItemsInternal = new InfiniteScrollCollection<SiteListItemInternal>
            {
                OnLoadMore = async () =>
                {
                    IsLoading = true;

                    Placemark placemark = (await Geocoding.GetPlacemarksAsync(new Location(location.Latitude, location.Longitude))).FirstOrDefault();
                    CurrentLocation = placemark?.CountryCode + ", " + placemark?.Locality;

                    SelectedLocation = new SelectFromMapViewModel.LocationInternalModel
                    {
                        Location = placemark?.Location ?? location
                    };

                    // SearchQuery is read when the page loads, not when the search started.
                    var result = await _siteService.SearchSiteInternal(SearchQuery, location.Latitude, location.Longitude, UserEmail);

                    var locallySaved = SettingsService.GetData<List<SiteListItemInternal>>(PrefNames.SiteInternalOffline, UserEmail);

                    // A null result gives an empty page and leaves _totalItemsInternal at its
                    // previous value.
                    if (result == null)
                        return new List<SiteListItemInternal>();

                    var items = result.Select(x => new SiteListItemInternal(x, _favoriteSites?.FirstOrDefault(y => y.ServisId == x.ServisID) != null, false)).ToList();

                    if (locallySaved != null)
                    {
                        foreach (var site in locallySaved)
                        {
                            var itemToUpdate = items.FirstOrDefault(siteItem => siteItem.Site.ServisID == site.Site.ServisID);

                            if (itemToUpdate != null)
                                itemToUpdate.IsDownloaded = true;
                        }
                    }
                    // Bounds the collection to this one result list, independent of PageSize.
                    _totalItemsInternal = result.Count;
                    IsLoading = false;
                    return items;
                },

                OnCanLoadMore = () =>
                {
                    return SiteItemsInternal.Count < _totalItemsInternal;
                }
            };

            await SiteItemsInternal.LoadMoreAsync();

            // Stored even when nothing was found, so repeating the same query does nothing until
            // the text changes, a full load runs or the page is returned to.
            _previousSearch = SearchQuery;

            // With no results only a toast is shown; NoItemsVisibility and IsRefreshing keep their
            // previous values.
            if (SiteItemsInternal == null || SiteItemsInternal.Count == 0)
            {
                ShowToast(altavel.Resources.AppResources.NoSitesFoundText, ToastDRAVEVIO.ToastType.Info);
                return;
            }
            else NoItemsVisibility = false;

            IsRefreshing = false;

            // The analytics event is sent only for searches that found rows.
            SendDetailedEvent("search_site", "", "user_type", "INTERNAL", "default");
        }

        private void SiteItemsInternal_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Replace reloads, and only with no search query (with one, the download and delete
            // commands run the search again); they write items back at their own index to produce
            // this event, while Add, Insert and Clear pass through without a reload.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace && string.IsNullOrEmpty(SearchQuery))
                ExecuteRefreshCommand();
        }
        /// <summary>
        /// External rows are replaced only by the download and delete commands, and any Replace
        /// reloads the whole list regardless of the query; the reload task is not awaited.
        /// </summary>
        private void SiteItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
                ExecuteRefreshCommand();
        }
    
        /// <summary>
        /// Online load for external users: permission, last known location, server sites mapped to
        /// approved SiteModels, local unconfirmed sites merged in, ordering by distance, downloaded
        /// marks from settings, then favorites.
        /// </summary>
        private async Task InitSitesExternal()
        {
            IsRefreshing = true;

            _permissionGranted = await _permissionService.VerifyLocationPermission();

            if (!_permissionGranted)
            {
                ShowToast(altavel.Resources.AppResources.LocationPermissionNotGrantedText, ToastDRAVEVIO.ToastType.Warning);
                IsRefreshing = false;
                return;
            }

            // Uses the last known fix without requesting a new one; an unavailable location only
            // shows a toast and the load continues.
            var location = await Geolocation.GetLastKnownLocationAsync();

            if (location == null || location.Latitude == 0 || location.Longitude == 0)
                ShowToast(altavel.Resources.AppResources.LocationIsUnavailableText, ToastDRAVEVIO.ToastType.Warning);

            // Rebuilt from scratch each load; GetNonConfirmedSites adds to this list, so it must
            // exist before that call.
            _allSites = new List<SiteModel>();

            // Saved rows are read before the service call and used below to mark rows as
            // downloaded.
            var saved = SettingsService.GetData<List<SiteListItem>>(PrefNames.SiteExternalOffline, UserEmail);

            var allSites = await _siteService.GetSitesPerUser();

            if (allSites != null)
            {
                // Distances are computed one site at a time by awaiting the helper; every server
                // site is shown as approved.
                foreach (var site in allSites)
                {
                    var siteModel = new SiteModel
                    {
                        City = site.City,
                        Country = site.Country,
                        CountryCode = site.CountryCode,
                        DistanceFromUser = _permissionGranted ? await MapOperationsHelper.CalculateDistanceInKilometers(site.Latitude, site.Longitude) : 0,
                        Latitude = site.Latitude,
                        Longitude = site.Longitude,
                        Name = site.SiteName,
                        NodeId = site.NodeId,
                        Region = site.Region,
                        ServisID = site.ServisID,
                        SiteAddress = site.SiteAddress,
                        ZipCode = site.ZipCode,
                        Status = "Approved",
                        IsApproved = true
                    };

                    _allSites.Add(siteModel);
                }
            }
            else
            {
                // A failed fetch still continues, so the locally kept unconfirmed sites are shown
                // on their own.
                ShowToast(altavel.Resources.AppResources.SmthWentWrongText, ToastDRAVEVIO.ToastType.Error);
            }

            // Merged before ordering so unconfirmed sites sort by distance like the rest.
            await GetNonConfirmedSites();

            // OrderBy is stable, so sites with equal distance keep their current relative order.
            _allSites = _allSites.OrderBy(s => s.DistanceFromUser).ToList();

            // Sites with a distance of zero would head the list, so they are moved to the end in
            // their current order: distances 0, 0, 2.5, 7 become 2.5, 7, 0, 0.
            if (_permissionGranted)
            {
                var withoutGeoDetail = new List<SiteModel>();
                withoutGeoDetail = _allSites.Where(s => s.DistanceFromUser == 0).ToList();
                _allSites = _allSites.Where(s => s.DistanceFromUser > 0).ToList();

                foreach (var site in withoutGeoDetail)
                    _allSites.Add(site);
            }

            // StartSearchExternal searches this shared list, so it holds the full set even while
            // SiteItems shows search results.
            App.AllSites = _allSites;

            // Rows start neither favorite nor downloaded; the saved rows and SetFavorites set the
            // flags below.
            var siteListItems = _allSites.Select(x => new SiteListItem(x, false, false)).ToList();

            if (saved != null)
            {
                foreach (var site in saved)
                {
                    // Saved rows without a ServisID are matched by their Latitude + Longitude
                    // value instead; the first listed site with an equal value is the one marked.
                    var itemToUpdate = site.Site.ServisID == null ?
                                       siteListItems.FirstOrDefault(siteItem => siteItem.Site.Latitude + siteItem.Site.Longitude == site.Site.Latitude + site.Site.Longitude) :
                                       siteListItems.FirstOrDefault(siteItem => siteItem.Site.ServisID == site.Site.ServisID);

                    if (itemToUpdate != null)
                        itemToUpdate.IsDownloaded = true;
                }
            }


            // New collection with its Replace handler, the empty-state flag and favorites, in that
            // order.
            SiteItems = new ObservableCollection<SiteListItem>(siteListItems);
            SiteItems.CollectionChanged += SiteItems_CollectionChanged;

            NoItemsVisibility = SiteItems.Count == 0;

            SetFavorites();

            IsRefreshing = false;
        }

        /// <summary>
        /// Merges sites the user created that are kept locally until confirmed. A server site with
        /// the exact same Name counts as the same site: then UpdateSiteToConfirm is called with it
        /// and it is not added again; otherwise it gets a distance and is added at the front, where
        /// the later ordering moves it by distance.
        /// </summary>
        private async Task GetNonConfirmedSites()
        {
            var notConfirmedSites = _settingsService.GetData<List<SiteModel>>(PrefNames.SitesNotConfirmed, UserEmail);

            if (notConfirmedSites != null)
            {
                foreach (var site in notConfirmedSites)
                {
                    var siteExists = _allSites.FirstOrDefault(x => x.Name == site.Name);

                    if (siteExists == null)
                    {
                        site.DistanceFromUser = _permissionGranted ? await MapOperationsHelper.CalculateDistanceInKilometers(site.Latitude, site.Longitude) : 0;

                        _allSites.Insert(0, site);
                    }
                    else
                    {
                        _settingsService.UpdateSiteToConfirm(site, UserEmail);
                    }
                }
            }
        }

        /// <summary>
        /// Marks rows whose ServisID appears in the favorites kept in settings; it only sets the
        /// flag to true and never clears it, and does nothing when no favorites are stored.
        /// </summary>
        void SetFavorites()
        {
            var favoriteSites = _settingsService.GetData<List<SiteModel>>(PrefNames.FavoritesSites, UserEmail);

            if (favoriteSites == null) return;

            foreach (var site in SiteItems)
            {
                if (favoriteSites.FirstOrDefault(x => x.ServisID == site.Site.ServisID) != null)
                    site.IsFavorite = true;
            }
        }

        /// <summary>
        /// Offline internal search over the saved rows: a row matches when its name or ServisID
        /// contains the query, ignoring case. Matches are rebuilt as downloaded and not favorite,
        /// since only saved rows take part. With no saved rows the current list is left unchanged.
        /// </summary>
        private void StartSearchDraftInternal()
        {
            if (_allDraftSitesInternal == null || _allDraftSitesInternal.Count == 0)
                return;

            var matchingSites = new List<SiteListItemInternal>();

            foreach (var site in _allDraftSitesInternal)
            {
                var locSite = new NearbySitesInternalOutput.SiteModelInternal
                {
                    SiteName = site.Site.SiteName,
                    ServisID = site.Site.ServisID
                };

                var siteName = locSite.SiteName;
                var siteServisId = locSite.ServisID != null ? locSite.ServisID.ToString() : string.Empty;

                // IndexOf with an empty query returns 0, so an empty query matches every saved
                // row.
                if (siteName.IndexOf(SearchQuery, StringComparison.InvariantCultureIgnoreCase) >= 0
                    || siteServisId.IndexOf(SearchQuery, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    matchingSites.Add(new SiteListItemInternal(site.Site, false, true));
            }

            // Shown through the same fixed-list path as an offline load, which also attaches the
            // Replace handler.
            InitDraftSitesInternal(matchingSites);
            SendDetailedEvent("search_site", "", "user_type", "INTERNAL", "default");
        }
        /// <summary>
        /// Routes a search by user type and connectivity; the internal online search task is not
        /// awaited.
        /// </summary>
        public void StartSearch()
        {
            if (IsLoading)
                return;
            if (UserIsInternal)
            {
                // Online internal searches run only when the text differs from the last one sent;
                // offline always filters the saved rows.
                if (IsOnline && SearchQuery != _previousSearch)
                    StartSearchInternal(null);
                else if (!IsOnline)
                    StartSearchDraftInternal();
            }
            else StartSearchExternal();


        }

        /// <summary>
        /// External search filters App.AllSites in memory, online or offline.
        /// </summary>
        public void StartSearchExternal()
        {
            if (SearchQuery == string.Empty)
                return;

            if (SiteItems == null)
                return;

            // Clear raises a Reset on the old collection, which the Replace handler ignores;
            // SearchSite then assigns a new collection anyway.
            SiteItems.Clear();

            SearchSite(App.AllSites, SearchQuery);
        }

        /// <summary>
        /// Keeps the sites whose name or ServisID contains the query, ignoring case: "12" matches a
        /// name "Site 12" or a ServisID containing 12. Results start as not downloaded and get
        /// favorites from SetFavorites only when something matched.
        /// </summary>
        public void SearchSite(IList<SiteModel> sites, string searchQuery)
        {
            var searchedSites = new List<SiteListItem>();

            foreach (var site in sites)
            {
                var locSite = new SiteModel
                {
                    Name = site.Name,
                    ServisID = site.ServisID
                };

                var siteName = locSite.Name;
                var siteServisId = locSite.ServisID != null ? locSite.ServisID.ToString() : string.Empty;

                if (siteName.IndexOf(searchQuery, StringComparison.InvariantCultureIgnoreCase) >= 0
                    || siteServisId.IndexOf(searchQuery, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    searchedSites.Add(new SiteListItem(site, false, false));
            }

            // The new collection has no CollectionChanged handler, so a Replace on search results
            // does not reload the list.
            SiteItems = new ObservableCollection<SiteListItem>(searchedSites);
            RaisePropertyChanged(nameof(SiteItems));
            RaisePropertyChanged(nameof(IsNotFoundVisible));

            SendDetailedEvent("search_site", "", "user_type", "EXTERNAL", "default");
            if (SiteItems == null || SiteItems.Count == 0)
            {
                ShowToast(altavel.Resources.AppResources.NoSitesFoundText, ToastDRAVEVIO.ToastType.Info);
                return;
            }

            else SetFavorites();
        }


        /// <summary>
        /// External favorites are handled locally through UpdateFavoriteSite with the user's email,
        /// with no service call.
        /// </summary>
        void ExecuteAddDeleteSiteToFavorites(SiteListItem siteItem)
        {
            _settingsService.UpdateFavoriteSite(siteItem.Site, UserEmail);
            SendEvent("ExecuteAddDeleteSiteToFavorites");
        }

        /// <summary>
        /// The branch follows the row's current IsFavorite: false sends a delete and true sends an
        /// add, so the flag must already hold the wanted state when the command runs.
        /// </summary>
        async Task ExecuteAddDeleteSiteToFavoritesInternalCommand(SiteListItemInternal siteItemInternal)
        {
            Response response = new Response();
            if (!siteItemInternal.IsFavorite)
                response = await _siteService.DeleteSiteFromFavoritesInternal(siteItemInternal.Site.ServisID, UserEmail);

            else
                response = await _siteService.AddSiteToFavoritesInternal(siteItemInternal.Site.ServisID, UserEmail);

            if (response == null) return;

            // Any code other than "2" shows the response's description as a warning; a null
            // response returns before the analytics event.
            if (response.Code != "2")
                ShowToast(response.Description, ToastDRAVEVIO.ToastType.Warning);

            SendEvent("ExecuteAddDeleteSiteToFavoritesInternalCommand");
        }

        /// <summary>
        /// Internal users open the map only with rows loaded and pass SelectedLocation; external
        /// users pass the whole _allSites list.
        /// </summary>
        async Task ExecuteSitesMapCommand()
        {
            if (UserIsInternal)
            {
                if (SiteItemsInternal == null)
                    return;
                if (SiteItemsInternal.Count > 0)
                    await NavigationService.NavigateTo<SitesMapInternalViewModel>(SelectedLocation, true);
            }
            else
                await NavigationService.NavigateTo<SitesListMapViewModel>(_allSites, true);
        }

        /// <summary>
        /// Saves an approved internal site for offline use: details and stats are fetched, the
        /// details mapped to SiteDetailsOutput.SiteDetails, the draft stored under the site's
        /// ServisID and the row stored under SiteInternalOffline. Pending rows are not approved and
        /// return at once.
        /// </summary>
        async Task ExecuteDownloadInternalSiteCommand(SiteListItemInternal siteItem)
        {
            if (!siteItem.Site.IsApproved)
                return;

            using (_userDialogs.Loading(altavel.Resources.AppResources.DownloadingSiteDetailsText))
            {
                var resultDetails = await _siteService.GetSiteDetailsInternal(siteItem.Site.ServisID, UserEmail);

                var stats = await _siteService.GetSiteStatsInternal(siteItem.Site.ServisID, UserEmail);

                // A missing details response shows an error and stores nothing; a response with no
                // Item returns silently.
                if (resultDetails == null)
                {
                    ShowToast(altavel.Resources.AppResources.SmthWentWrongText, ToastDRAVEVIO.ToastType.Error);
                    return;
                }

                var item = resultDetails.Item;

                if (item == null)
                    return;

                var siteDetails = new SiteDetailsOutput.SiteDetails
                {
                    SiteName = item.Name,
                    Longitude = item.Longitude,
                    Latitude = item.Latitude,
                    City = item.CityName,
                    SiteAddress = item.Address,
                    OperatorAdress = item.OperatorAddress,
                    OperatorName = item.OperatorName,
                    OperatorGuid = item.OperatorGuid,
                    OperatorHeadquarterGuid = item.OperatorHeadquaterGuid,
                    OwnerName = item.OwnerName,
                    OwnerGuid = item.OwnerGuid,
                    OwnerHeadquarterGuid = item.OwnerHeadquaterGuid,
                    OwnerAdress = item.OwnerAddress,
                    ServisID = item.ServisSiteId,
                    Region = item.Region,
                    CountryCode = item.CountryCode,
                    Country = item.CountryName,
                    ZipCode = item.ZipCode
                };


                if (siteDetails == null)
                    return;

                SiteDraftDetails siteDraft;

                siteDraft = new SiteDraftDetails
                {
                    SiteDetails = siteDetails,
                    StatisticsDraftSite = stats,
                };

                // Keyed by ServisID, the key that the selection and delete commands read drafts
                // back with.
                SettingsService.UpdateArray(siteDraft, UserEmail, siteItem.Site.ServisID);

                siteItem.IsDownloaded = true;

                // Found by reference, so the row must be the same instance that is in the
                // collection.
                var itemToUpdate = SiteItemsInternal.FirstOrDefault(site => site == siteItem);

                var index = SiteItemsInternal.IndexOf(itemToUpdate);

                // Assigning the same instance back at its own index raises a Replace change, so
                // bound templates re-read IsDownloaded; with no search query the Replace handler
                // then reloads the whole list through ExecuteRefreshCommand.
                SiteItemsInternal[index] = siteItem;

                // The row itself is saved so offline loads and later page marks see it as
                // downloaded.
                SettingsService.UpdateArray<SiteListItemInternal>(siteItem, UserEmail, PrefNames.SiteInternalOffline);

                // With a query the Replace handler skips its reload, so the search runs again to
                // refresh the rows; its task is not awaited.
                if (!String.IsNullOrEmpty(SearchQuery))
                    StartSearchInternal();

                ShowToast(altavel.Resources.AppResources.SiteSavedText, ToastDRAVEVIO.ToastType.Info);
            }
        }

        /// <summary>
        /// Asks for confirmation, then removes the site's draft stored under its ServisID and its
        /// row under SiteInternalOffline, waiting 500 ms between the two deletions. When no draft
        /// is found nothing is removed and the row keeps its downloaded mark.
        /// </summary>
        public async Task ExecuteDeleteDownloadedInternalSiteCommand(SiteListItemInternal siteInfo)
        {
            if (await _userDialogs.ConfirmAsync(altavel.Resources.AppResources.AreYouSureYouWantToRemoveText + " " + siteInfo.Site.SiteName + " " + altavel.Resources.AppResources.FromTheSavedListText, 
                altavel.Resources.AppResources.ConfirmText, altavel.Resources.AppResources.YesText, altavel.Resources.AppResources.NoText))
            {
                using (_userDialogs.Loading(altavel.Resources.AppResources.PleaseWaitText))
                {
                    var drafts = SettingsService.GetData<List<SiteDraftDetails>>(siteInfo.Site.ServisID, UserEmail);

                    var draft = drafts?.FirstOrDefault();

                    if (draft == null)
                        return;

                    SettingsService.DeleteDraftFromArray(draft, UserEmail, siteInfo.Site.ServisID);
                    await Task.Delay(500);

                    SettingsService.DeleteDraftFromArray<SiteListItemInternal>(siteInfo, UserEmail, PrefNames.SiteInternalOffline);

                    siteInfo.IsDownloaded = false;

                    var itemToUpdate = SiteItemsInternal.FirstOrDefault(site => site == siteInfo);

                    var index = SiteItemsInternal.IndexOf(itemToUpdate);

                    // Writing the item back at its own index raises a Replace event so the row
                    // redraws with IsDownloaded cleared; with no search query that event also starts a
                    // full reload through SiteItemsInternal_CollectionChanged.
                    SiteItemsInternal[index] = siteInfo;

                    // As in the download command, a present query reruns the search because the
                    // Replace handler reloads only without one.
                    if (!String.IsNullOrEmpty(SearchQuery))
                        StartSearchInternal();

                    ShowToast(altavel.Resources.AppResources.SiteHasBeenDeletedFromTheSavedText, ToastDRAVEVIO.ToastType.Info);
                }
            }
        }

        /// <summary>
        /// Offline it opens the first saved draft for the ServisID and does nothing if none is
        /// stored. Online it returns the row to the calling page in select mode, otherwise opens
        /// details by ServisID.
        /// </summary>
        public async Task ExecuteSelectedSiteItemInternalCommand(SiteListItemInternal siteItem)
        {
            if (!IsOnline)
            {
                var savedSite = SettingsService.GetData<List<SiteDraftDetails>>(siteItem.Site.ServisID, UserEmail);

                if (savedSite == null)
                    return;

                await NavigationService.NavigateTo<SiteDetailsViewModel>(savedSite.FirstOrDefault(), true);
                return;
            }

            if (_isSelectSiteMode)
                await NavigationService.GoBack(siteItem, true);
            else
                await NavigationService.NavigateTo<SiteDetailsViewModel>(siteItem.Site.ServisID, true);
        }

        /// <summary>
        /// Sites without a ServisID are stored and looked up by Name offline, and online open
        /// details with the whole SiteModel. In select mode the SiteModel, not the row, is returned
        /// to the calling page.
        /// </summary>
        public async Task ExecuteSelectedSiteItemExternalCommand(SiteListItem siteItem)
        {
            if (!IsOnline)
            {
                var savedSite = new List<SiteDraftExternalDetails>();

                if (string.IsNullOrEmpty(siteItem.Site.ServisID))
                    savedSite = SettingsService.GetData<List<SiteDraftExternalDetails>>(siteItem.Site.Name, UserEmail);
                else
                    savedSite = SettingsService.GetData<List<SiteDraftExternalDetails>>(siteItem.Site.ServisID, UserEmail);

                if (savedSite == null)
                    return;

                await NavigationService.NavigateTo<SiteDetailsViewModel>(savedSite.FirstOrDefault(), true);
                return;
            }

            if (_isSelectSiteMode)
                await NavigationService.GoBack(siteItem.Site, true);

            else
            {
                if (string.IsNullOrEmpty(siteItem.Site.ServisID))
                    await NavigationService.NavigateTo<SiteDetailsViewModel>(siteItem.Site, true);

                else
                    await NavigationService.NavigateTo<SiteDetailsViewModel>(siteItem.Site.ServisID, true);
            }
        }

        /// <summary>
        /// Fetches the details, locations, documents and five statistics for the site one after
        /// another and saves them as one draft; the numeric arguments are passed to the statistics
        /// calls as given.
        /// </summary>
        async Task ExecuteDownloadExternalSiteCommand(SiteListItem siteItem)
        {
            using (_userDialogs.Loading(altavel.Resources.AppResources.DownloadingSiteDetailsText))
            {
                var resultSiteDetails = await _siteService.GetSiteDetails(siteItem.Site.ServisID);
                var resultLocation = await _siteService.GetLocationsPerSite(siteItem.Site.ServisID);
                var documentsPerSite = await _siteService.GetDocumentsPerSite(siteItem.Site.ServisID);
                var WarrantyStatistics = await _siteService.GetWarrantyStatistics(siteItem.Site.ServisID, 9);
                var LifecyclesStatistics = await _siteService.GetLifecyclesStatistics(siteItem.Site.ServisID, 0);
                var NextServicesStatistics = await _siteService.GetNextServicesStatistics(siteItem.Site.ServisID, 3);
                var LastServicesStatistics = await _siteService.GetLastServicesStatistics(siteItem.Site.ServisID, 3);
                var ContractStatistics = await _siteService.GetContractStatistics(siteItem.Site.ServisID);

                var draftProducts = SettingsService.GetData<List<ProductDraftDetails>>(PrefNames.ProductInternalDrafts, UserEmail);

                if (draftProducts != null)
                    draftProducts = draftProducts.Where(x => x.SiteServisId == siteItem.Site.ServisID).ToList();

                // Sites without a ServisID have no server details, so the details are built from
                // the local model and replace whatever the call returned.
                if (string.IsNullOrEmpty(siteItem.Site.ServisID))
                {
                    resultSiteDetails = new SiteDetailsOutput.SiteDetails
                    {
                        SiteName = siteItem.Site.Name,
                        City = siteItem.Site.City,
                        Country = siteItem.Site.Country,
                        SiteAddress = siteItem.Site.SiteAddress,
                        ZipCode = siteItem.Site.ZipCode,
                        Latitude = siteItem.Site.Latitude,
                        Longitude = siteItem.Site.Longitude
                    };
                }

                // Only missing details stop the save; null locations, documents or statistics are
                // stored as they are.
                if (resultSiteDetails == null)
                {
                    ShowToast(altavel.Resources.AppResources.SmthWentWrongText, ToastDRAVEVIO.ToastType.Error);
                    return;
                }

                var siteExternalStats = new SiteExternalStats
                {
                    ContractStatisticsOutput = ContractStatistics,
                    LastServicesStatisticsOutput = LastServicesStatistics,
                    LifecyclesStatisticsOutput = LifecyclesStatistics,
                    NextServicesStatisticsOutput = NextServicesStatistics,
                    WarrantyStatisticsOutput = WarrantyStatistics
                };
                
                var siteDraft = new SiteDraftExternalDetails
                {
                    SiteDetails = resultSiteDetails,
                    SiteExternalStats = siteExternalStats,
                    Location = resultLocation,
                    Document = documentsPerSite,
                   ProductsDraftExternalList = null
                };

                // The draft key is the Name when there is no ServisID, matching the lookup in
                // ExecuteSelectedSiteItemExternalCommand.
                if (string.IsNullOrEmpty(siteItem.Site.ServisID))
                    SettingsService.UpdateArray(siteDraft, UserEmail, siteItem.Site.Name);

                else
                    SettingsService.UpdateArray(siteDraft, UserEmail, siteItem.Site.ServisID);

                siteItem.IsDownloaded = true;

                // Saved under SiteExternalOffline so offline loads and later online marks show the
                // row as downloaded.
                SettingsService.UpdateArray<SiteListItem>(siteItem, UserEmail, PrefNames.SiteExternalOffline);

                var itemToUpdate = SiteItems.FirstOrDefault(site => site == siteItem);

                var index = SiteItems.IndexOf(itemToUpdate);

                // Writing the row back raises Replace, which redraws it and, when the collection
                // has the handler, reloads the whole external list.
                SiteItems[index] = siteItem;

                // Stored a second time under ServisID or, without one, under the Latitude +
                // Longitude value, the key the delete command falls back to.
                SettingsService.UpdateArray(siteDraft, UserEmail, siteItem.Site.ServisID == null ? siteItem.Site.Latitude + siteItem.Site.Longitude : siteItem.Site.ServisID);

                ShowToast(altavel.Resources.AppResources.SiteSavedText, ToastDRAVEVIO.ToastType.Info);
            }
        }

        /// <summary>
        /// Asks for confirmation, then removes the saved draft and the saved row and writes the row
        /// back so Replace redraws it; when no draft is found under either key nothing is removed.
        /// </summary>
        public async Task ExecuteDeleteDownloadedExternalSiteCommand(SiteListItem siteInfo)
        {
            if (await _userDialogs.ConfirmAsync(altavel.Resources.AppResources.AreYouSureYouWantToRemoveText + " " + siteInfo.Site.Name + " " + altavel.Resources.AppResources.FromTheSavedListText, altavel.Resources.AppResources.ConfirmText, altavel.Resources.AppResources.YesText, altavel.Resources.AppResources.NoText))
            {
                using (_userDialogs.Loading(altavel.Resources.AppResources.PleaseWaitText))
                {
                    var draftSites = SettingsService.GetData<List<SiteDraftExternalDetails>>(siteInfo.Site.ServisID, UserEmail);


                    // Without a draft under the ServisID it tries the Latitude + Longitude key
                    // used when saving sites that have no ServisID.
                    if (draftSites == null || draftSites.Count == 0)
                        draftSites = SettingsService.GetData<List<SiteDraftExternalDetails>>(siteInfo.Site.Latitude + siteInfo.Site.Longitude, UserEmail);

                    if (draftSites == null || draftSites.Count == 0)
                        return;
                    var draft = draftSites.FirstOrDefault();

                    SettingsService.DeleteExternalDraftFromArray(draft, UserEmail, siteInfo.Site.ServisID);
                    // Waits 500 ms between removing the draft and removing the row from
                    // SiteExternalOffline.
                    await Task.Delay(500);
                    SettingsService.DeleteExternalDraftFromArray<SiteListItem>(siteInfo, UserEmail, PrefNames.SiteExternalOffline);

                    siteInfo.IsDownloaded = false;

                    var itemToUpdate = SiteItems.FirstOrDefault(site => site == siteInfo);

                    var index = SiteItems.IndexOf(itemToUpdate);

                    SiteItems[index] = siteInfo;

                    ShowToast(altavel.Resources.AppResources.SiteHasBeenDeletedFromTheSavedText, ToastDRAVEVIO.ToastType.Info);
                }
            }
        }

        #endregion
    }
}
