/*
 * Drives a tabbed site details screen whose tab views all bind to this view model. It loads from
 * one of four inputs: a site id (for an internal or external user), a not-approved site model, or
 * a stored internal or external site draft. Each load path sets SiteDetails first, then loads
 * products, locations, documents and statistics as the user type needs, and builds the tabs last.
 * Product lists are infinite-scroll collections rebuilt on every reload, and they share
 * _totalItems, PageSize and the current filter. Internal users also browse a location tree through
 * a breadcrumb list rooted at the site.
 */
using Acr.UserDialogs;
using altavel.Controls;
using altavel.Controls.TabbedMenu;
using altavel.Controls.TabbedSiteMenu;
using static altavel.Controls.ToastDRAVEVIO;
using altavel.Data;
using altavel.Helpers;
using altavel.Models;
using altavel.Models.Api.Base;
using altavel.Models.Api.Locations.Output;
using altavel.Models.Api.Product.Output;
using altavel.Models.Api.Product.Output.Internal;
using altavel.Models.Api.ReportIssue.Output;
using altavel.Models.Api.Site.Output;
using altavel.Models.Api.Site.Output.Internal;
using altavel.Models.Drafts;
using altavel.Resources;
using altavel.Services.Implementations;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.Views.TabbedSite;
using altavel.Views.TabbedSite.Internal;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Extended;
using static altavel.Models.Api.Product.Output.ProductOutput;
using static altavel.Models.Api.Product.Output.Internal.ProductInternalOutput;
using static altavel.Models.Api.Site.Output.SiteDetailsOutput;
using static altavel.Models.Api.Site.Output.SiteDetailsOutput.SiteDetails;
using static altavel.ViewModels.Sites.Internal.Popups.ProductsFiltersInternalPopupViewModel;

namespace altavel.ViewModels
{
    public class SiteDetailsViewModel : TabbedViewModel
    {
        #region Properties

        readonly IUserDialogs _userDialogs;
        readonly ISiteService _siteService;
        readonly IProductService _productService;
        readonly IReportProductIssueService _reportIssueService;
        readonly ISettingsService _settingsService;
        readonly ILocationService _locationService;

        /// <summary>
        /// Site id of the page being shown. Every load path except the not-approved one sets it.
        /// ExecuteRefreshCommand reloads from it, and downloaded product and site drafts are stored
        /// under it.
        /// </summary>
        public string _servIsId { get; set; }
        /// <summary>
        /// Breadcrumb text of the location tree: the names in _locationsPath joined by "/". It
        /// stays empty until the first forward or back step.
        /// </summary>
        private string _path = "";

        /// <summary>
        /// Page size used by both server product loaders and the search. The external loaders turn
        /// it into a page number; the internal loader turns it into a start-row step.
        /// </summary>
        const int PageSize = 15;

        /// <summary>
        /// External users' product list, rebuilt by InitProducts, SearchProduct and
        /// InitExternalDraftProducts. Each rebuild assigns a new collection and raises a property
        /// change for it.
        /// </summary>
        public InfiniteScrollCollection<ProductListItem> ProductsPerSite
        {
            get => _productsPerSite;
            set => SetProperty(ref _productsPerSite, value);
        }

        /// <summary>
        /// Internal users' product list, rebuilt by InitProductsInternal and
        /// InitDraftProductsInternal. The download and delete commands assign through its indexer
        /// to raise a Replace change, and that change triggers a reload.
        /// </summary>
        public InfiniteScrollCollection<ProductInternal> ProductsPerSiteInternal
        {
            get => _productsPerSiteInternal;
            set => SetProperty(ref _productsPerSiteInternal, value);
        }

        InfiniteScrollCollection<ProductListItem> _productsPerSite = new InfiniteScrollCollection<ProductListItem>();

        ObservableCollection<LocationItem> _locationChildren;

        /// <summary>
        /// Breadcrumb of the location tree. Index 0 is the site root set by InitLocationsTree,
        /// followed by each location entered going forward. NavigateLocation reads the entry before
        /// last as the parent.
        /// </summary>
        List<LocationItem> _locationsPath;
        LocationItem _currentLocation;
        LocationItem _selectedLocationItem;
        LocationItem _parentLocation;
        bool _parentBarVisibility;
        bool _goToParentVisibility;

        public SiteDetails SiteDetails
        {
            get => _siteDetails;
            set => SetProperty(ref _siteDetails, value);
        }

        SiteDetails _siteDetails;

        InfiniteScrollCollection<ProductInternal> _productsPerSiteInternal = new InfiniteScrollCollection<ProductInternal>();

        public InfiniteScrollCollection<LocationItem> ProductsAndLocPerSiteInternal
        {
            get => _productsAndLocPerSiteInternal;
            set => SetProperty(ref _productsAndLocPerSiteInternal, value);
        }

        InfiniteScrollCollection<LocationItem> _productsAndLocPerSiteInternal;

        public InfiniteScrollCollection<SearchProductInternalOutput.SearchProductInternal> FoundProductsInternal
        {
            get => _foundProductsInternal;
            set => SetProperty(ref _foundProductsInternal, value);
        }

        InfiniteScrollCollection<SearchProductInternalOutput.SearchProductInternal> _foundProductsInternal;

        /// <summary>
        /// Selecting an internal product opens its details by ServisId and then clears the
        /// selection, so the same row can be picked again. The inner assignment to null re-enters
        /// this setter and stops at the null check.
        /// </summary>
        public ProductInternalOutput.ProductInternal ProductItemInternalSelected
        {
            get => _productItemInternalSelected;
            set
            {
                SetProperty(ref _productItemInternalSelected, value);

                if (value == null)
                    return;

                _ = NavigationService.NavigateTo<ProductDetailsViewModel>(_productItemInternalSelected.ServisId);

                ProductItemInternalSelected = null;
            }
        }

        bool _noLocationsVisibility;
        int _numberOfLocations;

        /// <summary>
        /// Flat location list filled by InitLocations. The more-locations popup shows it, and it is
        /// stored in the external site draft when a product is downloaded.
        /// </summary>
        List<LocationsOutput.Location> _locations;

        ProductInternalOutput.ProductInternal _productItemInternalSelected;

        public ObservableCollection<Contact> Contacts
        {
            get => _contacts;
            set => SetProperty(ref _contacts, value);
        }

        public ObservableCollection<Agreement> Agreements
        {
            get => _agreements;
            set => SetProperty(ref _agreements, value);
        }

        public ObservableCollection<DocumentOutput.Document> Documents
        {
            get => _documents;
            set => SetProperty(ref _documents, value);
        }

        ObservableCollection<Contact> _contacts;
        ObservableCollection<Agreement> _agreements;
        ObservableCollection<DocumentOutput.Document> _documents;

        public bool NoContactsVisibility
        {
            get => _noContactsVisibility;
            set => SetProperty(ref _noContactsVisibility, value);
        }

        public bool NoLocationsVisibility
        {
            get => _noLocationsVisibility;
            set => SetProperty(ref _noLocationsVisibility, value);
        }

        public bool NoContractsVisibility
        {
            get => _noContractsVisibility;
            set => SetProperty(ref _noContractsVisibility, value);
        }

        public bool NoDocumentsVisibility
        {
            get => _noDocumentsVisibility;
            set => SetProperty(ref _noDocumentsVisibility, value);
        }

        public bool NoProductsVisibility
        {
            get => _noProductsVisibility;
            set => SetProperty(ref _noProductsVisibility, value);
        }

        public bool NoMapVisibility
        {
            get => _noMapVisibility;
            set => SetProperty(ref _noMapVisibility, value);
        }

        public bool NoStatisticsVisibility
        {
            get => _noStatisticsVisibility;
            set => SetProperty(ref _noStatisticsVisibility, value);
        }

        public bool ClearFiltersVisibility
        {
            get => _clearFiltersVisibility;
            set => SetProperty(ref _clearFiltersVisibility, value);
        }

        public bool FiltersVisibility
        {
            get => _filtersVisibility;
            set => SetProperty(ref _filtersVisibility, value);
        }

        public int NumberOfLocations
        {
            get => _numberOfLocations;
            set => SetProperty(ref _numberOfLocations, value);
        }

        public string SearchProductQuery
        {
            get { return _searchProductQuery; }
            set
            {
                SetProperty(ref _searchProductQuery, value);

                // Only clearing to an empty string reloads the full external list, and only when
                // no page load is running. Null does not trigger this, and typed text searches
                // only through SearchProductCommand. SiteDetails must already be set when the box
                // is cleared.
                if (value == string.Empty && !IsLoading)
                {
                    _ = InitProducts(SiteDetails.ServisID);
                }
            }
        }

        public bool IsSwipeViewOpen
        {
            get { return _isSwipeViewOpen; }
            set { SetProperty(ref _isSwipeViewOpen, value); }
        }

        /// <summary>
        /// True while a product page request is in flight. SearchProduct and the query setter skip
        /// their work while it is set.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        public bool IsLoadingLoc
        {
            get { return _isLoadingLoc; }
            set { SetProperty(ref _isLoadingLoc, value); }
        }

        public bool IsNotApproved
        {
            get { return _isNotApproved; }
            set { SetProperty(ref _isNotApproved, value); }
        }

        public bool IsDownloadVisible => IsOnline;

        public bool NoWarrantyStatisticsVisibility
        {
            get => _noWarrantyStatisticsVisibility;
            set => SetProperty(ref _noWarrantyStatisticsVisibility, value);
        }

        public bool NoContractStatisticsVisibility
        {
            get => _noContractStatisticsVisibility;
            set => SetProperty(ref _noContractStatisticsVisibility, value);
        }

        public bool NoNextServicesStatisticsVisibility
        {
            get => _noNextServicesStatisticsVisibility;
            set => SetProperty(ref _noNextServicesStatisticsVisibility, value);
        }

        public bool NoLastServicesStatisticsVisibility
        {
            get => _noLastServicesStatisticsVisibility;
            set => SetProperty(ref _noLastServicesStatisticsVisibility, value);
        }

        public bool NoLifecyclesStatisticsVisibility
        {
            get => _noLifecyclesStatisticsVisibility;
            set => SetProperty(ref _noLifecyclesStatisticsVisibility, value);
        }

        public bool IsSearchProductForInternalVisible
        {
            get => _isSearchProductForInternalVisible;
            set => SetProperty(ref _isSearchProductForInternalVisible, value);
        }

        private bool _noLocationsFound;

        /// <summary>
        /// The empty-state flags start true, so empty views show until a loader has data. Loaders
        /// set them false on success; InitStatistics sets each one from whether its statistic is
        /// null.
        /// </summary>
        private bool _noContactsVisibility = true, _noContractsVisibility = true, _noDocumentsVisibility = true, _noProductsVisibility = true, _noMapVisibility = true,
                     _noStatisticsVisibility = true, _noWarrantyStatisticsVisibility = true, _noContractStatisticsVisibility = true,
                     _noNextServicesStatisticsVisibility = true, _noLastServicesStatisticsVisibility = true, _noLifecyclesStatisticsVisibility = true;

        #endregion Properties

        private bool _childrenVisibility;
        private string _searchProductQuery;
        private bool _isLoading;
        private bool _isLoadingLoc;
        private bool _isSwipeViewOpen;
        /// <summary>
        /// Total reported by the last successful server page, shared by InitProductsInternal,
        /// InitProducts and SearchProduct. Each collection's OnCanLoadMore stops once its count
        /// reaches it. Example: a Total of 40 with 15 per page loads 15, then 30, then 40, and
        /// stops.
        /// </summary>
        private int _totalItems;
        private bool _isSearchProductForInternalVisible;
        private bool _clearFiltersVisibility;
        private bool _filtersVisibility;
        private bool _isNotApproved;

        public SiteDetailsViewModel(INavigationService navigationService,
                                    ISettingsService settingsService,
                                    IUserDialogs userDialogs,
                                    IProductService productService,
                                    ISiteService siteService,
                                    IDocumentService documentService,
                                    IUserService userService,
                                    IDownloadService downloadService,
                                    IPermissionService permissionService,
                                    IReportProductIssueService reportProductIssueService,
                                    ILocationService locationService) : base(navigationService,
                                                                             settingsService,
                                                                             userDialogs,
                                                                             documentService,
                                                                             userService,
                                                                             downloadService,
                                                                             permissionService)
        {
            // These services serve this class's own calls. The base class receives navigation,
            // settings, dialogs, documents, users, downloads and permissions through its
            // constructor.
            _userDialogs = userDialogs;
            _siteService = siteService;
            _productService = productService;
            _settingsService = settingsService;
            _reportIssueService = reportProductIssueService;
            _locationService = locationService;

            AddNewProductCommand = new Command(() => ExecuteAddNewProductCommand());

            MoreLocationsCommand = new Command(ExecuteMoreLocationsCommand);

            SearchProductCommand = new Command(async () => await ExecuteSearchProductCommand());

            ChangeFiltersInternalCommand = new Command(() => ExecuteChangeFiltersInternalCommand());

            ClearFiltersInternalCommand = new Command(async () => await ExecuteClearFiltersInternalCommand());

            AddDeleteProductToFavoritesInternalCommand = new Command<ProductInternal>(async (productInternal) => await ExecuteAddDeleteProductToFavoritesInternalCommand(productInternal));

            ClearFiltersVisibility = false;

            AddDeleteProductToFavoritesCommand = new Command<ProductListItem>((product) => ExecuteAddDeleteProductToFavorites(product));

            // The string argument from the view is not used; the child is always added under
            // CurrentLocation.
            AddChildCommand = new Command<string>((child) => ExecuteAddChildCommand());

            // GoToParent and GoToRoot start their async work without awaiting it, so the command
            // returns before the tree has changed.
            GoToParentCommand = new Command(() => ExecuteGoToParentCommand());

            GoToRootCommand = new Command(() => ExecuteGoToRootCommand());

            MoreDetailsLocationCommand = new Command<LocationItem>((item) => ExecuteMoreDetailsLocationCommand(item));

            ScreenNameAnalytics = "Site details";

            AppBarText = AppResources.SiteDetailsText;

            // The breadcrumb must exist before any location navigation. InitLocationsTree clears
            // and refills it.
            _locationsPath = new List<LocationItem>();
        }

        #region Methods

        /// <summary>
        /// Picks a load path from the runtime type of the navigation data; any other type shows an
        /// error toast. The two draft types load on a background task. IsNotApproved is cleared
        /// first and set again only for a SiteModel.
        /// </summary>
        public override void Init(object data)
        {
            base.Init(data);
            IsNotApproved = false;
            // A string is a site id, and the user type decides between the internal and external
            // site calls.
            if (data is string)
            {
                if (UserIsInternal)
                {
                    LoadApprovedSiteInternal(data.ToString());
                }
                else
                {
                    LoadApprovedSite(data.ToString());
                }
                return;
            }

            if (data is SiteModel)
            {
                IsNotApproved = true;
                _ = LoadNotApprovedSite(data);
                return;
            }

            if (data is SiteDraftDetails)
            {
                _ = Task.Run(async () => await LoadDraftSiteDetails(data));
                return;
            }

            if (data is SiteDraftExternalDetails)
            {
                _ = Task.Run(async () => await LoadExternalDraftSiteDetails(data));
                return;
            }

            ShowToast(AppResources.SmthWentWrongText, ToastType.Error);
        }

        public override void ReverseInit(object data)
        {
            base.ReverseInit(data);
            // Whenever the tree has a current node, its children are refreshed first, whatever
            // data came back.
            if (CurrentLocation != null)
            {
                _ = RefreshSubItems(CurrentLocation.IsProduct, CurrentLocation.Id);
            }

            // A null result from a returning page, while online, reloads the product list (for
            // internal users also the statistics, with the current filters).
            if (data == null && IsOnline)
            {
                if (UserIsInternal)
                {
                    _ = InitProductsInternal(SiteDetails.ServisID);
                    _ = InitStatisticsInternal();
                }
                else
                {
                    _ = InitProducts(SiteDetails.ServisID);
                }
                return;
            }

            // A returned filter with no criterion set clears the stored filter: favorites off, and
            // no category, CID, product group or serial number. The list then reloads unfiltered
            // and the clear-filters button hides. Any other message becomes the new filter before
            // the reload.
            if (data is ProductFiltersMessage)
            {
                ProductFiltersMessage message = (ProductFiltersMessage)data;
                if (!message.FavoritesOnly && message.ChoosedCategoryCode == null && message.ChoosedCID == null && message.ChoosedProductGroup == null && string.IsNullOrEmpty(message.SerialNumber))
                    _productFiltersMessageInternal = null;
                else
                    _productFiltersMessageInternal = message;
                _ = InitProductsInternal(SiteDetails.ServisID);
            }
        }

        public override void OnAppearing()
        {
            // Whenever documents exist, the saved download paths are applied again, so a document
            // downloaded while another page was on top shows its local path on return.
            base.OnAppearing();
            if (Documents != null)
                SetDocumentsPath();
        }

        /// <summary>
        /// Runs on the main thread under a loading dialog. A null response shows an error toast. A
        /// response with no item returns quietly and leaves the screen without tabs. Otherwise the
        /// internal site fields are copied into a SiteDetails, so the shared views bind to one
        /// shape for both user types.
        /// </summary>
        void LoadApprovedSiteInternal(string servisId)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                using (_userDialogs.Loading(AppResources.LoadingText))
                {
                    _servIsId = servisId;

                    var siteDetailsInternalOut = await _siteService.GetSiteDetailsInternal(servisId, UserEmail);
                    if (siteDetailsInternalOut == null)
                    {
                        ShowToast(AppResources.SmthWentWrongText, ToastType.Error);
                        return;
                    }
                    var siteDetailsInternal = siteDetailsInternalOut.Item;

                    if (siteDetailsInternal == null)
                        return;

                    SiteDetails = new SiteDetails
                    {
                        SiteName = siteDetailsInternal.Name,
                        Longitude = siteDetailsInternal.Longitude,
                        Latitude = siteDetailsInternal.Latitude,
                        City = siteDetailsInternal.CityName,
                        SiteAddress = siteDetailsInternal.Address,
                        OperatorAdress = siteDetailsInternal.OperatorAddress,
                        OperatorName = siteDetailsInternal.OperatorName,
                        OperatorGuid = siteDetailsInternal.OperatorGuid,
                        OperatorHeadquarterGuid = siteDetailsInternal.OperatorHeadquaterGuid,
                        OwnerName = siteDetailsInternal.OwnerName,
                        OwnerGuid = siteDetailsInternal.OwnerGuid,
                        OwnerHeadquarterGuid = siteDetailsInternal.OwnerHeadquaterGuid,
                        OwnerAdress = siteDetailsInternal.OwnerAddress,
                        ServisID = siteDetailsInternal.ServisSiteId,
                        Region = siteDetailsInternal.Region,
                        CountryCode = siteDetailsInternal.CountryCode,
                        Country = siteDetailsInternal.CountryName,
                        ZipCode = siteDetailsInternal.ZipCode
                    };

                    if (SiteDetails == null)
                        return;

                    // The map shows only when both coordinates are non-empty strings; otherwise
                    // NoMapVisibility keeps its default of true.
                    if (!string.IsNullOrEmpty(SiteDetails.Longitude) && !string.IsNullOrEmpty(SiteDetails.Latitude))
                        NoMapVisibility = false;

                    // SiteDetails must be set before these calls, because statistics and the tree
                    // read its ServisID. The tabs are built only after all three have finished.
                    // The internal statistics also supply the filter popup's option lists.
                    await InitProductsInternal(servisId);
                    await InitStatisticsInternal();
                    await InitLocationsTree(servisId);

                    CreateTabs(SiteDetails);
                }
            });
        }
        /// <summary>
        /// Resets the tree to the site root. The breadcrumb holds one root entry, the parent bar
        /// and back button hide, and CurrentLocation becomes the root. The children are
        /// sublocations followed by product subinstallations. If either fetch fails,
        /// NoLocationsFound is set and the previous children stay shown.
        /// </summary>
        private async Task InitLocationsTree(string servisId)
        {
            _locationsPath.Clear();
            // The root entry uses the site id and name and reports both kinds of children, so its
            // HasChildren is true.
            _locationsPath.Add(new LocationItem("", SiteDetails.ServisID, false, SiteDetails.SiteName, "", true, true));
            ParentBarVisibility = false;
            GoToParentVisibility = false;
            CurrentLocation = new LocationItem("", SiteDetails.ServisID, false, SiteDetails.SiteName, string.Empty, true, true);

            using (_userDialogs.Loading(AppResources.LoadingText))
            {
                List<LocationItem> sublocations = await GetSublocations(servisId);

                if (sublocations == null)
                {
                    NoLocationsFound = true;
                    return;
                }

                var subinstallations = await GetSubinstallations(servisId);

                if (subinstallations == null)
                {
                    NoLocationsFound = true;
                    return;
                }
                
                sublocations.AddRange(subinstallations);

                LocationChildren = new ObservableCollection<LocationItem>(sublocations);
                NoLocationsFound = false;
            }
        }

        /// <summary>
        /// Makes two calls. A first page of 10 is fetched only to read Total. Then page 1 is
        /// fetched with the page size set to that Total, so every sublocation arrives in one list.
        /// Example: a Total of 37 leads to a second request for page 1 with size 37. Either call
        /// returning null gives null, and the items become non-product nodes with no serial number
        /// or category.
        /// </summary>
        private async Task<List<LocationItem>> GetSublocations(string parentId)
        {
            var sublocationSizeData = await _locationService.GetSublocations(parentId, UserEmail, 1, 10);

            if (sublocationSizeData == null)
                return null;

            int size = sublocationSizeData.Total;

            var locationData = await _locationService.GetSublocations(parentId, UserEmail, 1, size);

            if (locationData == null)
                return null;

            return locationData.Items.Select(x => new LocationItem("", x.Id.ToString(), false, x.Name, string.Empty, x.HasSubInstallations, x.HasSubLocations)).ToList();
            
        }

        /// <summary>
        /// Fetches at most two pages of 200, so at most 400 items. Page 2 is requested only when
        /// Total exceeds 200, and a failed page 2 is skipped. Example: a Total of 250 loads 200,
        /// then 50 more. Items become product nodes that never report sublocations.
        /// </summary>
        private async Task<List<LocationItem>> GetSubinstallations(string parentId)
        {
            var firstPage = await _productService.GetSubinstallations(parentId, UserEmail, 1, 200);

            if (firstPage == null)
                return null;

            List<GetSubinstallationsOutput.SubInstallation> items = firstPage.Items;
            if (firstPage.Total > 200)
            {
                GetSubinstallationsOutput rest = await _productService.GetSubinstallations(parentId, UserEmail, 2, 200);
                if (rest != null && rest.Items != null)
                    items.AddRange(rest.Items);
            }

            return items.Select(x => new LocationItem(x.SerialNumber, x.Id, true, x.ProductName, x.CategoryName, x.HasSubInstallations, false)).ToList();
        }

        /// <summary>
        /// Opens the add-subproduct page for the current tree node, passing its name and id and
        /// marking it as not top level.
        /// </summary>
        void ExecuteAddChildCommand()
        {
            var addProduct = new SubProducts.SubProductsAddViewModel.AddProductToSubproductNavigationModel()
            { ParentName = CurrentLocation.Name, ParentId = CurrentLocation.Id, IsTopLevel = false };
            NavigationService.NavigateTo<SubProducts.SubProductsAddViewModel>(addProduct);
        }

        /// <summary>
        /// Moves the tree to current. Reaching the site id resets to the root through
        /// InitLocationsTree. Going forward appends current; going back removes the entry whose id
        /// matches CurrentLocation, the node being left. Example: from Site/A, entering B gives
        /// Site/A/B with parent A. Going back from B removes B, leaving Site/A with parent Site.
        /// </summary>
        async Task NavigateLocation(LocationItem current, bool isForward)
        {
            if (SiteDetails.ServisID == current.Id)
            {
                await InitLocationsTree(current.Id);
                return;
            }

            if (isForward)
            {
                _locationsPath.Add(current);
                Path = string.Join("/", _locationsPath.Select(x => x.Name));
            }
            else
            {
                var myItem = _locationsPath.FirstOrDefault(x => x.Id == CurrentLocation.Id);
                _locationsPath.Remove(myItem);
                Path = string.Join("/", _locationsPath.Select(x => x.Name));
            }
            Console.WriteLine(Path);

            // Below the root, both the parent bar and the back button show; only InitLocationsTree
            // hides them again.
            GoToParentVisibility = true;
            ParentBarVisibility = true;

            bool isProduct = current.IsProduct;
            // Count - 2 is the breadcrumb entry just before current. ParentLocation and
            // CurrentLocation receive new copies built from those entries.
            var par = _locationsPath[_locationsPath.Count - 2];

            ParentLocation = new LocationItem(par.SerialNumber, par.Id, par.IsProduct, par.Name, par.CategoryName, par.HasSubinstallations, par.HasSublocations);
            CurrentLocation = new LocationItem(current.SerialNumber, current.Id, current.IsProduct, current.Name, current.CategoryName, current.HasSubinstallations, current.HasSublocations);
            await RefreshSubItems(isProduct, current.Id);
        }

        /// <summary>
        /// Reloads one node's children under a loading dialog. A product node lists only its
        /// subinstallations; a location node lists its sublocations followed by its
        /// subinstallations. Any failed fetch shows a warning toast and keeps the current children.
        /// </summary>
        async Task RefreshSubItems(bool isProduct, string id)
        {
            using (_userDialogs.Loading(AppResources.LoadingText))
            {

                if (isProduct)
                {
                    var child = await GetSubinstallations(id);
                    if (child == null)
                    {
                        ShowToast(AppResources.SmthWentWrongText, ToastType.Warning);
                        return;
                    }
                    LocationChildren = new ObservableCollection<LocationItem>(child);
                    return;
                }

                var subLocs = await GetSublocations(id);
                if (subLocs == null)
                {
                    ShowToast(AppResources.SmthWentWrongText, ToastType.Warning);
                    return;
                }
                var subInstalls = await GetSubinstallations(id);
                if (subInstalls == null)
                {
                    ShowToast(AppResources.SmthWentWrongText, ToastType.Warning);
                    return;
                }
                subLocs.AddRange(subInstalls);
                LocationChildren = new ObservableCollection<LocationItem>(subLocs);
            }
        }

        #endregion Methods

        async Task ExecuteGoToRootCommand()
        {
            await InitLocationsTree(SiteDetails.ServisID);
        }

        /// <summary>
        /// Navigates back to ParentLocation. When that is the site root, NavigateLocation resets
        /// the whole tree instead.
        /// </summary>
        async Task ExecuteGoToParentCommand()
        {
            await NavigateLocation(ParentLocation, false);
        }

        /// <summary>
        /// Product nodes open product details and location nodes open location details; both pages
        /// receive the node id.
        /// </summary>
        void ExecuteMoreDetailsLocationCommand(LocationItem item)
        {
            if (item.IsProduct)
                NavigationService.NavigateTo<ProductDetailsViewModel>(item.Id);
            else NavigationService.NavigateTo<Sites.Internal.LocationDetailsViewModel>(item.Id);
        }

        /// <summary>
        /// External path. Fetches the site on the main thread under a loading dialog and stops
        /// quietly if it is null. Contacts and contracts are shown only when non-empty. Locations,
        /// products, documents and statistics load one after another, each reading the site id, and
        /// the tabs are built last.
        /// </summary>
        void LoadApprovedSite(string servisId)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                using (_userDialogs.Loading(AppResources.LoadingText))
                {
                    _servIsId = servisId;

                    var siteDetails = await _siteService.GetSiteDetails(servisId);
                    SiteDetails = siteDetails;

                    if (SiteDetails == null)
                        return;

                    if (SiteDetails.Contacts.Count > 0)
                    {
                        Contacts = new ObservableCollection<Contact>(SiteDetails.Contacts);
                        NoContactsVisibility = false;
                    }
                    if (SiteDetails.Agreements.Count > 0)
                    {
                        Agreements = new ObservableCollection<Agreement>(SiteDetails.Agreements);
                        NoContractsVisibility = false;
                    }

                    if (!string.IsNullOrEmpty(SiteDetails.Longitude) && !string.IsNullOrEmpty(SiteDetails.Latitude))
                        NoMapVisibility = false;

                    await InitLocations();
                    await InitProducts(servisId);
                    await InitDocuments(servisId);
                    await InitStatistics();

                    CreateTabs(SiteDetails);
                }
            });
        }

        /// <summary>
        /// Builds the screen only from the passed site model, with no server call. The id comes
        /// from SreId. No products, documents or statistics are loaded, so those tabs keep their
        /// empty states.
        /// </summary>
        async Task LoadNotApprovedSite(object data)
        {
            SiteModel site = (SiteModel)data;

            SiteDetails = new SiteDetails
            {
                SiteName = site.Name,
                Longitude = site.Longitude,
                Latitude = site.Latitude,
                City = site.City,
                SiteAddress = site.SiteAddress,
                Country = site.Country,
                ZipCode = site.ZipCode,
                CountryCode = site.CountryCode,
                ServisID = site.SreId
            };

            if (!string.IsNullOrEmpty(SiteDetails.Longitude) && !string.IsNullOrEmpty(SiteDetails.Latitude))
                NoMapVisibility = false;

            CreateTabs(SiteDetails);
        }

        /// <summary>
        /// Offline internal path. Stored internal product drafts are filtered to this site's id.
        /// Statistics come from the draft and are fetched only when the draft has none. When no
        /// products are stored at all, InitDraftProductsInternal returns and the list stays as
        /// created.
        /// </summary>
        async Task LoadDraftSiteDetails(object site)
        {
            SiteDraftDetails siteDraftDetails = (SiteDraftDetails)site;
            _servIsId = siteDraftDetails.SiteDetails.ServisID;

            List<ProductDraftDetails> downloadedProducts = SettingsService.GetData<List<ProductDraftDetails>>(PrefNames.ProductInternalOffline, UserEmail);

            if (downloadedProducts != null)
                downloadedProducts = downloadedProducts.Where(x => x.SiteServisId == _servIsId).ToList();

            SiteDetails = siteDraftDetails.SiteDetails;

            await InitStatisticsInternal(statisticsSite: siteDraftDetails.StatisticsDraftSite);
            await InitDraftProductsInternal(downloadedProducts);

            if (!string.IsNullOrEmpty(SiteDetails.Longitude) && !string.IsNullOrEmpty(SiteDetails.Latitude))
                NoMapVisibility = false;

            CreateTabs(SiteDetails);
        }

        /// <summary>
        /// Offline external path. A draft with an empty site id gets only the tabs. Otherwise
        /// contacts, contracts, products, locations, documents and statistics come from the draft.
        /// Locations and documents fall back to server calls only when the draft field is null, and
        /// documents then request an empty site id.
        /// </summary>
        async Task LoadExternalDraftSiteDetails(object data)
        {
            SiteDraftExternalDetails siteDraftExternal = (SiteDraftExternalDetails)data;
            _servIsId = siteDraftExternal.SiteDetails.ServisID;

            List<ProductDraftExternalDetails> downloadedProducts = SettingsService.GetData<List<ProductDraftExternalDetails>>(PrefNames.ProductOffline, UserEmail);

            if (downloadedProducts != null)
                downloadedProducts = downloadedProducts.Where(x => x.SiteServisId == _servIsId).ToList();

            SiteDetails = siteDraftExternal.SiteDetails;

            if (string.IsNullOrEmpty(_servIsId))
            {
                CreateTabs(SiteDetails);
                return;
            }

            if (SiteDetails.Contacts.Count > 0)
            {
                Contacts = new ObservableCollection<Contact>(SiteDetails.Contacts);
                NoContactsVisibility = false;
            }

            if (SiteDetails.Agreements.Count > 0)
            {
                Agreements = new ObservableCollection<Agreement>(SiteDetails.Agreements);
                NoContractsVisibility = false;
            }

            if (!string.IsNullOrEmpty(SiteDetails.Longitude) && !string.IsNullOrEmpty(SiteDetails.Latitude))
                NoMapVisibility = false;


            await InitExternalDraftProducts(downloadedProducts);
            await InitLocations(siteDraftExternal.Location);
            await InitDocuments(string.Empty, siteDraftExternal.Document);
            await InitStatistics(siteDraftExternal.SiteExternalStats);
            CreateTabs(SiteDetails);
        }

        /// <summary>
        /// Builds every tab model but adds only those for the user type. The details tab always
        /// comes first and is active. External users then get documents, contracts, products and
        /// statistics. Internal users get internal products, locations only while online, and
        /// internal statistics. Example: an internal user offline gets three tabs. ListOfViews is
        /// replaced as a whole.
        /// </summary>
        public void CreateTabs(SiteDetails sitedetails)
        {
            var _views = new List<TabbedMenuModel>();

            var sitedetailsModel = new TabbedMenuModel()
            {
                ViewContent = new SiteDetailsView(sitedetails) { BindingContext = this },
                ActiveIconSource = StaticImageManager.Site,
                InActiveIconSource = StaticImageManager.Site_white,
                Name = "Site details",
                IsActive = true
            };

            var siteDocumentsModel = new TabbedMenuModel()
            {
                ViewContent = new SiteDocumentsView() { BindingContext = this },
                ActiveIconSource = StaticImageManager.ActiveDocumentIcon,
                InActiveIconSource = StaticImageManager.InActiveDocumentIcon,
                Name = "Documents"
            };

            var siteProductsModel = new TabbedMenuModel()
            {
                ViewContent = new SiteProductsView() { BindingContext = this },
                ActiveIconSource = StaticImageManager.ActiveProductsIcon,
                InActiveIconSource = StaticImageManager.InActiveProductsIcon,
                Name = "Products"
            };

            var siteProductsInternalModel = new TabbedMenuModel()
            {
                ViewContent = new SiteProductsInternalView() { BindingContext = this },
                ActiveIconSource = StaticImageManager.ActiveProductsIcon,
                InActiveIconSource = StaticImageManager.InActiveProductsIcon,
                Name = "Products"
            };

            var siteContractsModel = new TabbedMenuModel()
            {
                ViewContent = new SiteContractsView() { BindingContext = this },
                ActiveIconSource = StaticImageManager.ActiveContractsIcon,
                InActiveIconSource = StaticImageManager.InActiveContractsIcon,
                Name = "Contracts"
            };

            var siteStatisticsModel = new TabbedMenuModel()
            {
                ViewContent = new SiteStatisticsView() { BindingContext = this },
                ActiveIconSource = StaticImageManager.ActiveStatisticsIcon,
                InActiveIconSource = StaticImageManager.InActiveStatisticsIcon,
                Name = "Statistics"
            };

            var siteInternalStatisticsModel = new TabbedMenuModel()
            {
                ViewContent = new SiteStatisticsInternalView() { BindingContext = this },
                ActiveIconSource = StaticImageManager.ActiveStatisticsIcon,
                InActiveIconSource = StaticImageManager.InActiveStatisticsIcon,
                Name = "Statistics"
            };

            var locationsInternalModel = new TabbedMenuModel()
            {
                ViewContent = new SiteLocationsInternalView() { BindingContext = this },
                ActiveIconSource = StaticImageManager.DravevioFactoryIcon,
                InActiveIconSource = StaticImageManager.InActiveDravevioFactoryIcon,
                Name = "Locations"
            };

            _views.Add(sitedetailsModel);

            if (!UserIsInternal)
                _views.Add(siteDocumentsModel);

            if (!UserIsInternal)
                _views.Add(siteContractsModel);

            if (UserIsInternal)
            {
                _views.Add(siteProductsInternalModel);
                if (IsOnline)
                    _views.Add(locationsInternalModel);
                _views.Add(siteInternalStatisticsModel);
            }
            else
            {
                _views.Add(siteProductsModel);
                _views.Add(siteStatisticsModel);
            }

            ListOfViews = _views;
        }

        /// <summary>
        /// Replaces the internal list with a new infinite-scroll collection and awaits its first
        /// page. The filter is copied into a local when the collection is created, so a later
        /// filter change applies only after this method runs again. Products already stored offline
        /// are marked downloaded by matching Cid. Only Replace changes from the attached handler
        /// trigger a reload.
        /// </summary>
        public async Task InitProductsInternal(string servisId)
        {
            ProductFiltersMessage filters = _productFiltersMessageInternal;

            ProductsPerSiteInternal = new InfiniteScrollCollection<ProductInternal>
            {
                OnLoadMore = async () =>
                {
                    IsLoading = true;

                    // The internal route takes a 1-based start row, not a page number, so the next
                    // request starts at the count of loaded items + 1; after 15 items, at row 16.
                    var loadedCount = ProductsPerSiteInternal.Count;
                    ProductInternalOutput productsObj = new ProductInternalOutput();
                    if (filters != null)
                    {
                        ClearFiltersVisibility = true;
                        // Filter ids are sent as each chosen item's Id, or null when nothing is
                        // chosen. Without a filter the call sends empty strings and false, and the
                        // clear-filters button hides.
                        productsObj = await _productService.FindProductsPerSiteInternal(UserEmail, servisId, loadedCount + 1, PageSize, filters.SerialNumber, filters.ChoosedCategoryCode?.Id, filters.ChoosedCID?.Id, filters.ChoosedProductGroup?.Id, filters.FavoritesOnly);
                    }
                    else
                    {
                        ClearFiltersVisibility = false;
                        productsObj = await _productService.FindProductsPerSiteInternal(UserEmail, servisId, loadedCount + 1, PageSize, "", "", "", "", false);
                    }
                    var downloadedProducts = SettingsService.GetData<List<ProductDraftDetails>>(PrefNames.ProductInternalOffline, UserEmail);

                    if (downloadedProducts != null && productsObj?.Items != null)
                    {
                        foreach (var product in downloadedProducts)
                        {
                            var internalpro = productsObj.Items.FirstOrDefault(productItem => productItem.Cid == product.ProductDetails.Item.Cid);

                            if (internalpro != null)
                                internalpro.IsDownloaded = true;
                        }
                    }

                    // An empty or failed page resets IsLoading and returns an empty batch.
                    if (productsObj == null || productsObj.Items == null || productsObj.Items.Count == 0)
                    {
                        NoProductsVisibility = true;
                        IsLoading = false;
                        return new List<ProductInternal>();
                    }

                    NoProductsVisibility = false;
                    // _totalItems changes only on a non-empty page, so an empty page keeps the
                    // previous total.
                    _totalItems = productsObj.Total;
                    IsLoading = false;
                    return productsObj.Items;
                },
                OnCanLoadMore = () =>
                {
                    return ProductsPerSiteInternal.Count < _totalItems;
                }
            };

            await ProductsPerSiteInternal.LoadMoreAsync();

            ProductsPerSiteInternal.CollectionChanged += ProductsPerSiteInternal_CollectionChanged;

            // When the first page is empty, NoProductsVisibility stays as the loader set it.
            if (ProductsPerSiteInternal == null || ProductsPerSiteInternal.Count == 0)
                return;

            NoProductsVisibility = false;
        }

        /// <summary>
        /// Replace changes come from the download and delete commands assigning an item back to its
        /// own index. Each one reloads the whole list for the current user type and connection.
        /// </summary>
        private void ProductsPerSiteInternal_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                _ = ExecuteRefreshCommand();
            }
        }

        private void ProductsPerSite_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                _ = ExecuteRefreshCommand();
            }
        }

        /// <summary>
        /// Online, reloads from the server with _servIsId. Offline, rebuilds the list from the
        /// stored drafts of this site only. With nothing stored, the draft loaders return and the
        /// list is left as it was.
        /// </summary>
        private async Task ExecuteRefreshCommand()
        {
            if (IsOnline)
            {
                if (UserIsInternal)
                {
                    await InitProductsInternal(_servIsId);
                }
                else
                {
                    await InitProducts(_servIsId);
                }
            }
            else
            {

                if (UserIsInternal)
                {
                    var downloadedProducts = SettingsService.GetData<List<ProductDraftDetails>>(PrefNames.ProductInternalOffline, UserEmail);

                    if (downloadedProducts != null)
                        downloadedProducts = downloadedProducts.Where(x => x.SiteServisId == _servIsId).ToList();

                    await InitDraftProductsInternal(downloadedProducts);
                }
                else
                {
                    var downloadedProducts = SettingsService.GetData<List<ProductDraftExternalDetails>>(PrefNames.ProductOffline, UserEmail);

                    if (downloadedProducts != null)
                        downloadedProducts = downloadedProducts.Where(x => x.SiteServisId == _servIsId).ToList();

                    await InitExternalDraftProducts(downloadedProducts);
                }
            }
        }

        /// <summary>
        /// Builds the internal list from stored drafts; null input leaves the list unchanged. Each
        /// load converts every draft in one batch and also uses the Cid as ServisId. After the
        /// first load, Count equals itemCount and OnCanLoadMore stops. Example: 3 drafts give one
        /// batch of 3 and no further loads.
        /// </summary>
        async Task InitDraftProductsInternal(List<ProductDraftDetails> productInternals)
        {
            if (productInternals == null)
                return;

            var itemCount = productInternals.Count();

            ProductsPerSiteInternal = new InfiniteScrollCollection<ProductInternal>
            {
                OnLoadMore = async () =>
                {
                    var downloadedProducts = SettingsService.GetData<List<ProductDraftDetails>>(PrefNames.ProductInternalOffline, UserEmail);

                    var listProductsInt = new List<ProductInternalOutput.ProductInternal>();
                    foreach (var prod in productInternals)
                    {
                        var productInt = new ProductInternalOutput.ProductInternal
                        {
                            ProductName = prod.ProductDetails.Item.ProductName,
                            CategoryName = prod.ProductDetails.Item.CategoryName,
                            SerialNumber = prod.ProductDetails.Item.SerialNumber,
                            Cid = prod.ProductDetails.Item.Cid,
                            ServisId = prod.ProductDetails.Item.Cid
                        };

                        listProductsInt.Add(productInt);
                    }

                    // Drafts are read from settings again at load time, and any product whose Cid
                    // matches a stored internal draft is marked downloaded.
                    if (downloadedProducts != null)
                    {
                        foreach (var product in downloadedProducts)
                        {
                            var internalpro = listProductsInt.FirstOrDefault(productItem => productItem.Cid == product.ProductDetails.Item.Cid);

                            if (internalpro != null)
                                internalpro.IsDownloaded = true;
                        }
                    }

                    if (listProductsInt.Count == 0)
                    {
                        NoProductsVisibility = true;
                        return new List<ProductInternalOutput.ProductInternal>();
                    }

                    NoProductsVisibility = false;
                    return listProductsInt;
                },
                OnCanLoadMore = () =>
                {
                    return ProductsPerSiteInternal.Count < itemCount;
                }
            };

            await ProductsPerSiteInternal.LoadMoreAsync();

            ProductsPerSiteInternal.CollectionChanged += ProductsPerSiteInternal_CollectionChanged;
        }

        /// <summary>
        /// Uses the same one-batch scheme for external drafts: every stored product comes in the
        /// first load, and OnCanLoadMore turns false once all are in. Rows are created with
        /// IsFavorite false and IsDownloaded true. The matching loop sets the flag only on the
        /// Product objects.
        /// </summary>
        public async Task InitExternalDraftProducts(List<ProductDraftExternalDetails> productExternals)
        {
            if (productExternals == null)
                return;

            var itemCount = productExternals.Count();

            ProductsPerSite = new InfiniteScrollCollection<ProductListItem>
            {
                OnLoadMore = async () =>
                {
                    var downloadedProducts = SettingsService.GetData<List<ProductDraftExternalDetails>>(PrefNames.ProductOffline, UserEmail);

                    var listProducts = new List<Product>();
                    foreach (var prod in productExternals)
                    {
                        var product = new Product
                        {
                            ProductName = prod.ProductDetails.ProductName,
                            MatSerialNumber = prod.ProductDetails.SerialNumber,
                            MatServisId = prod.ProductDetails.ServisId,
                            CID = prod.ProductDetails.CID
                        };

                        listProducts.Add(product);
                    }

                    if (downloadedProducts != null)
                    {
                        foreach (var product in downloadedProducts)
                        {
                            var external = listProducts.FirstOrDefault(productItem => productItem.CID == product.ProductDetails.CID);

                            if (external != null)
                                external.IsDownloaded = true;
                        }
                    }

                    if (listProducts.Count == 0)
                    {
                        NoProductsVisibility = true;
                        return new List<ProductListItem>();
                    }

                    NoProductsVisibility = false;
                    return listProducts.Select(x => new ProductListItem(x, false, true));
                },
                OnCanLoadMore = () => ProductsPerSite.Count < itemCount
            };

            await ProductsPerSite.LoadMoreAsync();
            ProductsPerSite.CollectionChanged += ProductsPerSite_CollectionChanged;
        }

        /// <summary>
        /// Current internal filter, or null for none. ReverseInit sets it from a returned message
        /// that has a criterion, and ClearFiltersInternalCommand clears it.
        /// ExecuteChangeFiltersInternalCommand hands it back to the popup as the initial choices.
        /// </summary>
        private ProductFiltersMessage _productFiltersMessageInternal = null;

        /// <summary>
        /// Needs a connection. Option lists come from InternalStatistics: categories, product
        /// groups and products. The current choices are copied from the stored filter, with
        /// favorites off and nothing chosen when none is stored. ReverseInit handles the reply when
        /// it comes back as a ProductFiltersMessage.
        /// </summary>
        void ExecuteChangeFiltersInternalCommand()
        {
            if (!IsOnline)
            {
                ShowToast(AppResources.CheckInternetText, ToastType.Warning);
                return;
            }

            var filters = new ProductFiltersMessage
            {
                CategoryCodes = InternalStatistics.Categories,
                ProductGroups = InternalStatistics.Pgs,
                CIDs = InternalStatistics.Products,
                FavoritesOnly = _productFiltersMessageInternal != null && _productFiltersMessageInternal.FavoritesOnly,
                SerialNumber = _productFiltersMessageInternal?.SerialNumber,
                ChoosedCategoryCode = _productFiltersMessageInternal?.ChoosedCategoryCode,
                ChoosedCID = _productFiltersMessageInternal?.ChoosedCID,
                ChoosedProductGroup = _productFiltersMessageInternal?.ChoosedProductGroup
            };

            NavigationService.PushPopup<Sites.Internal.Popups.ProductsFiltersInternalPopupViewModel>(filters);

        }

        /// <summary>
        /// Needs a connection. Drops the filter and reloads, which also hides the clear-filters
        /// button.
        /// </summary>
        private async Task ExecuteClearFiltersInternalCommand()
        {
            if (!IsOnline)
            {
                ShowToast(AppResources.CheckInternetText, ToastType.Warning);
                return;
            }

            _productFiltersMessageInternal = null;
            await InitProductsInternal(SiteDetails.ServisID);
        }

        /// <summary>
        /// IsFavorite is read as the state to reach: false removes the product from favorites, true
        /// adds it. A null response ends quietly. Any code other than "2" shows the response's
        /// description as a warning. The event is sent whenever a response arrived.
        /// </summary>
        async Task ExecuteAddDeleteProductToFavoritesInternalCommand(ProductInternal productInternal)
        {
            var response = new Response();

            if (!productInternal.IsFavorite)
                response = await _productService.DeleteProductFromFavoritesInternal(productInternal.ServisId, UserEmail);
            else
                response = await _productService.AddProductToFavoritesInternal(productInternal.ServisId, UserEmail);

            if (response == null)
                return;

            if (response.Code != "2")
            {
                ShowToast(response.Description, ToastType.Warning);
            }

            SendEvent("ExecuteAddDeleteProductToFavoritesInternalCommand");
        }

        /// <summary>
        /// Loads the external list from the server. The page number comes from the loaded count:
        /// Count / PageSize + 1, sent as a string. Example: after 30 items the next request is for
        /// page 3. Products already stored offline are marked by MatServisId. When favorites are
        /// stored, each item's IsFavorite is overwritten from them; with none stored, the server's
        /// flag stays.
        /// </summary>
        public async Task InitProducts(string servisId)
        {
            ProductsPerSite = new InfiniteScrollCollection<ProductListItem>
            {
                OnLoadMore = async () =>
                {
                    IsLoading = true;
                    var page = ProductsPerSite.Count / PageSize;
                    var productsObj = await _productService.GetProductsPerSite(servisId, UserEmail, (page + 1).ToString(), PageSize.ToString());
                    // A null response resets IsLoading and returns an empty batch without
                    // updating _totalItems, so OnCanLoadMore keeps the previous total.
                    if (productsObj == null)
                    {
                        IsLoading = false;
                        return new List<ProductListItem>();
                    }

                    var downloadedProducts = SettingsService.GetData<List<ProductDraftExternalDetails>>(PrefNames.ProductOffline, UserEmail);
                    if (downloadedProducts != null)
                    {
                        foreach (var product in downloadedProducts)
                        {
                            var external = productsObj.Items.FirstOrDefault(productItem => productItem.MatServisId == product.ProductDetails.ServisId);

                            if (external != null)
                                external.IsDownloaded = true;
                        }
                    }

                    // External favorites are read from local settings, not from the server
                    // response.
                    var favProds = _settingsService.GetData<List<Product>>(PrefNames.FavoritesProducts, UserEmail);

                    if (favProds != null)
                    {

                        foreach (var item in productsObj.Items)
                        {
                            var isFav = false;
                            if (favProds != null)
                                isFav = favProds.FirstOrDefault(y => y.MatServisId == item.MatServisId) != null;

                            item.IsFavorite = isFav;
                        }
                    }

                    _totalItems = productsObj.Total;
                    IsLoading = false;
                    return productsObj.Items.Select(x => new ProductListItem(x, x.IsFavorite, x.IsDownloaded));
                },
                OnCanLoadMore = () => ProductsPerSite.Count < _totalItems
            };

            await ProductsPerSite.LoadMoreAsync();
            ProductsPerSite.CollectionChanged += ProductsPerSite_CollectionChanged;

            if (ProductsPerSite == null || ProductsPerSite.Count == 0)
                return;

            NoProductsVisibility = false;
        }


        /// <summary>
        /// Uses the passed list, or fetches one when none is passed. A null or empty result returns
        /// early and leaves Documents and NoDocumentsVisibility as they were.
        /// </summary>
        public async Task InitDocuments(string servisId, IList<DocumentOutput.Document> documentsPerSite = null)
        {
            if (documentsPerSite == null)
                documentsPerSite = await _siteService.GetDocumentsPerSite(servisId);

            if (documentsPerSite == null || documentsPerSite.Count == 0)
                return;

            Documents = new ObservableCollection<DocumentOutput.Document>(documentsPerSite);

            SetDocumentsPath();

            NoDocumentsVisibility = false;
        }

        /// <summary>
        /// Looks up each document id in the stored map of downloaded files and sets its local path.
        /// With no stored downloads nothing changes. Afterwards Documents is replaced by a new
        /// collection with the same items, which raises a property change for Documents.
        /// </summary>
        void SetDocumentsPath()
        {
            var viewDocuments = _settingsService.GetData<Dictionary<string, string>>(PrefNames.DownloadedFiles, UserEmail);
            if (viewDocuments == null)
            {
                return;
            }

            // Documents must be non-null here; both callers ensure this before calling.
            foreach (var document in Documents)
            {
                if (viewDocuments.ContainsKey(document.Id))
                {
                    document.Path = viewDocuments[document.Id];
                }
            }
            Documents = new ObservableCollection<DocumentOutput.Document>(Documents);
        }

        /// <summary>
        /// Uses the passed draft location, or fetches the site's locations by SiteDetails.ServisID;
        /// on null nothing changes. The count drives the empty-state flag, and _locations keeps a
        /// list copy for the popup and the site draft.
        /// </summary>
        async Task InitLocations(LocationsOutput.Location location = null)
        {
            if (location == null)
                location = await _siteService.GetLocationsPerSite(SiteDetails.ServisID);

            if (location == null)
                return;

            NumberOfLocations = location.Locations.Count;
            _locations = new List<LocationsOutput.Location>(location.Locations);
            if (NumberOfLocations > 0)
                NoLocationsVisibility = false;
            else NoLocationsVisibility = true;
        }

        /// <summary>
        /// Draft statistics are used as given. Otherwise they are fetched, and a null fetch keeps
        /// the previous InternalStatistics.
        /// </summary>
        async Task InitStatisticsInternal(StatisticsSiteInternalOutput statisticsSite = null)
        {
            if (statisticsSite == null)
            {
                statisticsSite = await _siteService.GetSiteStatsInternal(SiteDetails.ServisID, UserEmail);
            }

            if (statisticsSite != null)
            {
                InternalStatistics = statisticsSite;
            }
        }

        /// <summary>
        /// Either fetches the five external statistics one after another, with the arguments shown,
        /// or takes all five from a stored draft. Each empty-state flag then depends only on its
        /// own statistic, so a missing one shows its empty view even when the others loaded.
        /// </summary>
        async Task InitStatistics(SiteExternalStats siteExternalStats = null)
        {
            if (siteExternalStats == null)
            {
                WarrantyStatistics = await _siteService.GetWarrantyStatistics(SiteDetails.ServisID, 9);
                LifecyclesStatistics = await _siteService.GetLifecyclesStatistics(SiteDetails.ServisID, 0);
                NextServicesStatistics = await _siteService.GetNextServicesStatistics(SiteDetails.ServisID, 3);
                LastServicesStatistics = await _siteService.GetLastServicesStatistics(SiteDetails.ServisID, 3);
                ContractStatistics = await _siteService.GetContractStatistics(SiteDetails.ServisID);
            }
            else
            {
                WarrantyStatistics = siteExternalStats.WarrantyStatisticsOutput;
                LifecyclesStatistics = siteExternalStats.LifecyclesStatisticsOutput;
                NextServicesStatistics = siteExternalStats.NextServicesStatisticsOutput;
                LastServicesStatistics = siteExternalStats.LastServicesStatisticsOutput;
                ContractStatistics = siteExternalStats.ContractStatisticsOutput;
            }

            NoWarrantyStatisticsVisibility = WarrantyStatistics == null;
            NoLifecyclesStatisticsVisibility = LifecyclesStatistics == null;
            NoNextServicesStatisticsVisibility = NextServicesStatistics == null;
            NoLastServicesStatisticsVisibility = LastServicesStatistics == null;
            NoContractStatisticsVisibility = ContractStatistics == null;
        }

        /// <summary>
        /// Passes SiteDetails to the new-product page that matches the user type.
        /// </summary>
        void ExecuteAddNewProductCommand()
        {
            if (UserIsInternal)
                NavigationService.NavigateTo<Products.Internal.NewProductInternalViewModel>(SiteDetails);
            else NavigationService.NavigateTo<NewProductViewModel>(SiteDetails);
        }

        /// <summary>
        /// Opens the locations popup with the list from InitLocations; it is null until a location
        /// list has loaded.
        /// </summary>
        void ExecuteMoreLocationsCommand()
        {
            NavigationService.PushPopup<Sites.Popups.LocationsPopupViewModel>(_locations);
        }

        async Task ExecuteSearchProductCommand()
        {
            await SearchProduct();
        }

        /// <summary>
        /// Does nothing for an empty query or while a page loads. The query is copied, so later
        /// pages keep using the searched text after the box changes. Paging, download marks and
        /// favorites work as in InitProducts, and a null response or null Items returns an empty
        /// batch. A toast reports an empty first page.
        /// </summary>
        async Task SearchProduct()
        {
            if (string.IsNullOrEmpty(SearchProductQuery) || IsLoading)
                return;

            var query = SearchProductQuery;
            using (_userDialogs.Loading(AppResources.SearchingText))
            {
                ProductsPerSite = new InfiniteScrollCollection<ProductListItem>
                {
                    OnLoadMore = async () =>
                    {
                        IsLoading = true;
                        var page = ProductsPerSite.Count / PageSize;
                        // The request uses the captured query with the same page arithmetic as
                        // InitProducts.
                        var productsObj = await _productService.SearchProductsPerSite(SiteDetails.ServisID, UserEmail, query, (page + 1).ToString(), PageSize.ToString());

                        if (productsObj == null || productsObj.Items == null)
                        {
                            IsLoading = false;
                            return new List<ProductListItem>();
                        }
                        var downloadedProducts = SettingsService.GetData<List<ProductDraftExternalDetails>>(PrefNames.ProductOffline, UserEmail);
                        if (downloadedProducts != null)
                        {
                            foreach (var product in downloadedProducts)
                            {
                                var external = productsObj.Items.FirstOrDefault(productItem => productItem.MatServisId == product.ProductDetails.ServisId);

                                if (external != null)
                                    external.IsDownloaded = true;
                            }
                        }

                        var favProds = _settingsService.GetData<List<Product>>(PrefNames.FavoritesProducts, UserEmail);


                        if (favProds != null)
                        {
                            foreach (var item in productsObj.Items)
                            {
                                var isFav = false;
                                if (favProds != null)
                                    isFav = favProds.FirstOrDefault(y => y.MatServisId == item.MatServisId) != null;

                                item.IsFavorite = isFav;
                            }
                        }

                        _totalItems = productsObj.Total;
                        IsLoading = false;
                        return productsObj.Items.Select(x => new ProductListItem(x, x.IsFavorite, x.IsDownloaded));
                    },
                    OnCanLoadMore = () => ProductsPerSite.Count < _totalItems
                };
            }
            

            await ProductsPerSite.LoadMoreAsync();


            if (ProductsPerSite == null || ProductsPerSite.Count == 0)
                ShowToast(AppResources.ProductNotFoundText, ToastType.Warning);
        }

        public async Task ExecuteProductItemInternalSelectedCommand(ProductInternal productInfo)
        {
            await SelectedProductItem(productInfo);
        }

        /// <summary>
        /// When a swipe row is open, the tap only closes it and does not open the product.
        /// </summary>
        public async Task ExecuteProductItemExternalSelectedCommand(ProductListItem productInfo)
        {
            if (IsSwipeViewOpen)
            {
                IsSwipeViewOpen = false;
                return;
            }

            await SelectedProductItem(productInfo);
        }

        /// <summary>
        /// Offline, finds the stored draft by serial number and opens details with it, or stops
        /// when nothing is stored at all. Online, internal products open by ServisId and external
        /// ones pass their Product object.
        /// </summary>
        async Task SelectedProductItem(object productData)
        {
            if (!IsOnline)
            {
                if (productData is ProductInternal)
                {
                    ProductInternal productItemInternal = productData as ProductInternal;

                    var downloadedProducts = SettingsService.GetData<List<ProductDraftDetails>>(PrefNames.ProductInternalOffline, UserEmail);
                    if (downloadedProducts == null)
                        return;

                    var productOffline = downloadedProducts.Where(x => x.ProductDetails.Item.SerialNumber == productItemInternal.SerialNumber).FirstOrDefault();

                    await NavigationService.NavigateTo<ProductDetailsViewModel>(productOffline);
                }
                else
                {
                    ProductListItem productItemExternal = productData as ProductListItem;

                    var downloadedProducts = SettingsService.GetData<List<ProductDraftExternalDetails>>(PrefNames.ProductOffline, UserEmail);
                    if (downloadedProducts == null)
                        return;

                    var productOffline = downloadedProducts.Where(x => x.ProductDetails.SerialNumber == productItemExternal.Product.MatSerialNumber).FirstOrDefault();

                    await NavigationService.NavigateTo<ProductDetailsViewModel>(productOffline);
                }
            }
            else
            {
                if (productData is ProductInternal)
                {
                    ProductInternal productItemInternal = productData as ProductInternal;

                    productData = productItemInternal.ServisId;
                    await NavigationService.NavigateTo<ProductDetailsViewModel>(productData);
                }

                else if (productData is ProductListItem)
                {
                    ProductListItem productItemExternal = productData as ProductListItem;

                    await NavigationService.NavigateTo<ProductDetailsViewModel>(productItemExternal.Product);
                }
            }
        }

        /// <summary>
        /// Collects details, comments, technical details and issues, fetching each issue's details
        /// one call at a time. It stores them as one draft tied to this site. A null details
        /// response stops with a warning before anything is stored.
        /// </summary>
        async Task ExecuteDownloadProductInternalCommand(ProductInternal productItem)
        {
            using (_userDialogs.Loading(AppResources.DownloadingProductDetailsText))
            {
                var product = await _productService.GetProductDetailsInternal(productItem.ServisId, UserEmail);
                if (product == null)
                {
                    ShowToast(AppResources.ProductDetailsNotAvailableText, ToastType.Warning);
                    return;
                }
                product.Item.StatusName = StatusHelpers.GetStatusFullname(product.Item.Status);

                var productComment = await _productService.GetCommentsInternal(UserEmail, productItem.ServisId);

                var technicalDetailsList = await _productService.GetTechnicalDetails(productItem.ServisId);

                var productIssues = await _reportIssueService.GetProductIssuesInternal(UserEmail, productItem.ServisId);

                if (productIssues != null)
                foreach (var issue in productIssues.Items)
                {
                    var issueDetails = await _reportIssueService.GetIssueDetailsInternal(UserEmail, issue.Id);
                    issue.IssueDetails = issueDetails;
                }

                var productDraftDetails = new ProductDraftDetails
                {
                    SiteServisId = _servIsId,
                    ProductDetails = product,
                    ProductComments = productComment,
                    TechnicalDetails = technicalDetailsList,
                    ProductIssues = productIssues
                };
                // Settings writes are queued on the main thread, so they can complete after the
                // rest of this method.
                Device.BeginInvokeOnMainThread(() =>
                {
                    SettingsService.UpdateOfflineProductsArrayInternal(productDraftDetails, UserEmail, PrefNames.ProductInternalOffline);
                });

                // Assigning the item back to its own index raises a Replace change, and the
                // collection handler turns that into a full reload.
                productItem.IsDownloaded = true;

                var prod = ProductsPerSiteInternal.FirstOrDefault(prod => prod == productItem);
                int index = ProductsPerSiteInternal.IndexOf(prod);
                ProductsPerSiteInternal[index] = productItem;

                // Site drafts are stored with the site id as key. When none exists yet, the site
                // is saved with its internal statistics, along with a site list entry, so Init can
                // later load it as a SiteDraftDetails.
                var currSite = SettingsService.GetData<List<SiteDraftDetails>>(_servIsId, UserEmail);

                if (currSite == null || currSite.Count == 0)
                {
                    var siteModel = new NearbySitesInternalOutput.SiteModelInternal
                    {
                        SiteAddress = SiteDetails.SiteAddress,
                        SiteName = SiteDetails.SiteName,
                        IsApproved = true,
                        ServisID = _servIsId
                    };

                    var drSite = new SiteDraftDetails
                    {
                        SiteDetails = SiteDetails,
                        StatisticsDraftSite = InternalStatistics
                    };

                    var siteListItem = new SitesListViewModel.SiteListItemInternal(siteModel, false, true);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SettingsService.UpdateArray(drSite, UserEmail, _servIsId);
                    });
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SettingsService.UpdateArray(siteListItem, UserEmail, PrefNames.SiteInternalOffline);
                    });
                }

                ShowToast(AppResources.ProductHasBeenSavedText, ToastType.Info);
            }
        }

        /// <summary>
        /// Asks for confirmation first. The draft is found by Cid and removed after a 500 ms wait.
        /// The row is then reassigned to its index, which triggers the reload. The site draft is
        /// kept.
        /// </summary>
        public async Task ExecuteDeleteDownloadedInternalProductCommand(ProductInternal productInfo)
        {
            if (await _userDialogs.ConfirmAsync($"{AppResources.AreYouSureYouWantToRemoveText} {productInfo.ProductName} {AppResources.FromTheSavedListText}", AppResources.ConfirmText, AppResources.YesText, AppResources.NoText))
            {
                using (_userDialogs.Loading(AppResources.DeletingProductFromDeviceText))
                {
                    var userDownloadedProducts = SettingsService.GetData<List<ProductDraftDetails>>(PrefNames.ProductInternalOffline, UserEmail);

                    var draftItem = userDownloadedProducts.Where(item => item.ProductDetails.Item.Cid == productInfo.Cid).FirstOrDefault();

                    await Task.Delay(500);

                    SettingsService.DeleteProductDraftFromArray(draftItem, UserEmail, PrefNames.ProductInternalOffline);

                    productInfo.IsDownloaded = false;
                    var prod = ProductsPerSiteInternal.FirstOrDefault(prod => prod == productInfo);
                    int index = ProductsPerSiteInternal.IndexOf(prod);
                    ProductsPerSiteInternal[index] = productInfo;

                    ShowToast(AppResources.ProductHasBeenDeletedText, ToastType.Info);
                }
            }
        }

        /// <summary>
        /// Gathers details, running status, recommended services, service events, documents,
        /// technical details and issues with their details into one external draft. A null details
        /// response stops with an error toast before anything is stored.
        /// </summary>
        async Task ExecuteDownloadProductExternalCommand(ProductListItem productItem)
        {
            using (_userDialogs.Loading(AppResources.DownloadingProductDetailsText))
            {
                var product = await _productService.GetProductDetails(productItem.Product.MatServisId);
                if (product == null)
                {
                    ShowToast(AppResources.ProductDetailsNotAvailableText, ToastType.Error);
                    return;
                }

                string RunningProductStatus = await _productService.GetStatusPerProduct(productItem.Product.MatServisId, UserEmail);

                var recommendedServices = await _productService.GetRecommendedServicesPerProduct(productItem.Product.MatServisId);

                var serviceEvents = await _productService.GetServiceEventsPerProduct(productItem.Product.MatServisId);

                var documents = await _productService.GetDocumentsPerProduct(productItem.Product.MatServisId);


                var technicalDetailsList = await _productService.GetTechnicalDetails(productItem.Product.MatServisId);

                var productIssues = await _reportIssueService.GetProductIssues(UserEmail, productItem.Product.MatServisId);

                if (productIssues != null)
                foreach (var issue in productIssues.Items)
                {
                    var issueDetails = await _reportIssueService.GetIssueDetails(UserEmail, issue.Id);
                    issue.IssueDetails = issueDetails;
                }

                var productExternalDraftDetails = new ProductDraftExternalDetails
                {
                    SiteServisId = _servIsId,
                    ProductDetails = product,
                    ProductStatus = RunningProductStatus,
                    ServiceEvent = serviceEvents,
                    RecommendedService = recommendedServices,
                    Documents = documents,
                    TechnicalDetails = technicalDetailsList,
                    ProductIssues = productIssues
                };
                Device.BeginInvokeOnMainThread(() => {
                    SettingsService.UpdateOfflineProductsArrayExternal(productExternalDraftDetails, UserEmail, PrefNames.ProductOffline);
                });

                productItem.IsDownloaded = true;


                // This sets a property on the list item, not the collection slot, so no Replace
                // change is raised; the reload at the end is called directly instead.
                var prod = ProductsPerSite.FirstOrDefault(prod => prod.Product == productItem.Product);
                int index = ProductsPerSite.IndexOf(prod);
                ProductsPerSite[index].Product = productItem.Product;

                // When no external site draft exists under the site id, one is saved with the
                // current statistics, locations and documents and no product list, along with a
                // site list entry.
                var currSite = SettingsService.GetData<List<SiteDraftExternalDetails>>(_servIsId, UserEmail);

                if (currSite == null || currSite.Count == 0)
                {
                    var siteModel = new SiteModel
                    {
                        SiteAddress = SiteDetails.SiteAddress,
                        Name = SiteDetails.SiteName,
                        IsApproved = true,
                        ServisID = _servIsId
                    };

                    var siteExternalStats = new SiteExternalStats
                    {
                        ContractStatisticsOutput = ContractStatistics,
                        LastServicesStatisticsOutput = LastServicesStatistics,
                        LifecyclesStatisticsOutput = LifecyclesStatistics,
                        NextServicesStatisticsOutput = NextServicesStatistics,
                        WarrantyStatisticsOutput = WarrantyStatistics

                    };

                    var drSite = new SiteDraftExternalDetails
                    {
                        SiteDetails = SiteDetails,
                        SiteExternalStats = siteExternalStats,
                        Location = new LocationsOutput.Location { Locations = _locations },
                        Document = Documents,
                        ProductsDraftExternalList = null
                    };

                    var siteListItem = new SitesListViewModel.SiteListItem(siteModel, false, true);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SettingsService.UpdateArray(drSite, UserEmail, _servIsId);
                    });
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SettingsService.UpdateArray(siteListItem, UserEmail, PrefNames.SiteExternalOffline);
                    });
                }

                await ExecuteRefreshCommand();

                ShowToast(AppResources.ProductHasBeenSavedText, ToastType.Info);
            }
        }

        /// <summary>
        /// Follows the same steps as the internal removal, but matches drafts by ServisId against
        /// MatServisId and reloads directly.
        /// </summary>
        public async Task ExecuteDeleteDownloadedExternalProductCommand(ProductListItem productInfo)
        {
            if (await _userDialogs.ConfirmAsync($"{AppResources.AreYouSureYouWantToRemoveText} {productInfo.Product.ProductName} {AppResources.FromTheSavedListText}", AppResources.ConfirmText, AppResources.YesText, AppResources.NoText))
            {
                using (_userDialogs.Loading(AppResources.DeletingProductFromDeviceText))
                {
                    var userDownloadedProducts = SettingsService.GetData<List<ProductDraftExternalDetails>>(PrefNames.ProductOffline, UserEmail);

                    var draftItem = userDownloadedProducts.Where(item => item.ProductDetails.ServisId == productInfo.Product.MatServisId).FirstOrDefault();

                    await Task.Delay(500);

                    SettingsService.DeleteProductDraftFromArray(draftItem, UserEmail, PrefNames.ProductOffline);

                    productInfo.IsDownloaded = false;

                    var prod = ProductsPerSite.FirstOrDefault(prod => prod.Product == productInfo.Product);
                    int index = ProductsPerSite.IndexOf(prod);
                    ProductsPerSite[index].Product = productInfo.Product;

                    await ExecuteRefreshCommand();

                    ShowToast(AppResources.ProductHasBeenDeletedText, ToastType.Info);
                }
            }
        }

        void ExecuteAddDeleteProductToFavorites(ProductListItem productItem)
        {
            // External favorites are updated in local settings only, then a named event is sent.
            _settingsService.UpdateFavoriteProduct(productItem.Product, UserEmail);

            SendEvent("ExecuteAddDeleteProductToFavorites");
        }

        #region properties

        /// <summary>
        /// Set by InitStatisticsInternal. It supplies the filter popup's option lists and is stored
        /// with new internal site drafts.
        /// </summary>
        public StatisticsSiteInternalOutput InternalStatistics
        {
            get { return _internalStatistics; }
            set { SetProperty(ref _internalStatistics, value); }
        }

        /// <summary>
        /// External statistics, each null when missing. InitStatistics sets them together with
        /// their empty flags, and a new external site draft stores them.
        /// </summary>
        public WarrantyStatisticsOutput WarrantyStatistics
        {
            get { return _warrantyStatistics; }
            set { SetProperty(ref _warrantyStatistics, value); }
        }

        public LifecyclesStatisticsOutput LifecyclesStatistics
        {
            get { return _lifecyclesStatistics; }
            set { SetProperty(ref _lifecyclesStatistics, value); }
        }

        public NextServicesStatisticsOutput NextServicesStatistics
        {
            get { return _nextServicesStatistics; }
            set { SetProperty(ref _nextServicesStatistics, value); }
        }

        public LastServicesStatisticsOutput LastServicesStatistics
        {
            get { return _lastServicesStatistics; }
            set { SetProperty(ref _lastServicesStatistics, value); }
        }

        public ContractStatisticsOutput ContractStatistics
        {
            get { return _contractStatistics; }
            set { SetProperty(ref _contractStatistics, value); }
        }

        StatisticsSiteInternalOutput _internalStatistics;
        WarrantyStatisticsOutput _warrantyStatistics;
        LifecyclesStatisticsOutput _lifecyclesStatistics;
        NextServicesStatisticsOutput _nextServicesStatistics;
        LastServicesStatisticsOutput _lastServicesStatistics;
        ContractStatisticsOutput _contractStatistics;

        public ICommand RefreshCommand { get; private set; }

        public ImageSource SmallProductIcon => StaticImageManager.SmallProductIcon;
        public Command AddNewProductCommand { get; private set; }
        public Command MoreLocationsCommand { get; private set; }
        public Command SearchProductCommand { get; private set; }

        /// <summary>
        /// Each read of these command properties creates a new Command, unlike the commands created
        /// once in the constructor.
        /// </summary>
        public Command<ProductInternalOutput.ProductInternal> ProductItemInternalSelectedCommand
        {
            get
            {
                return new Command<ProductInternalOutput.ProductInternal>(async (productInfo) =>
                {
                    await ExecuteProductItemInternalSelectedCommand(productInfo);
                });
            }
        }

        public Command<ProductInternalOutput.ProductInternal> DownloadProductInternalCommand
        {
            get
            {
                return new Command<ProductInternalOutput.ProductInternal>(async (productInfo) =>
                {
                    await ExecuteDownloadProductInternalCommand(productInfo);
                });
            }
        }

        public Command<ProductInternalOutput.ProductInternal> DeleteDownloadedInternalProductCommand
        {
            get
            {
                return new Command<ProductInternalOutput.ProductInternal>(async (productInfo) =>
                {
                    await ExecuteDeleteDownloadedInternalProductCommand(productInfo);
                });
            }
        }

        public Command<ProductListItem> ProductItemExternalSelectedCommand
        {
            get
            {
                return new Command<ProductListItem>(async (productInfo) =>
                {
                    await ExecuteProductItemExternalSelectedCommand(productInfo);
                });
            }
        }

        public Command<ProductListItem> DownloadProductExternalCommand
        {
            get
            {
                return new Command<ProductListItem>(async (productInfo) =>
                {
                    await ExecuteDownloadProductExternalCommand(productInfo);
                });
            }
        }

        public Command<ProductListItem> DeleteDownloadedExternalProductCommand
        {
            get
            {
                return new Command<ProductListItem>(async (productInfo) =>
                {
                    await ExecuteDeleteDownloadedExternalProductCommand(productInfo);
                });
            }
        }

        public Command ChangeFiltersInternalCommand { get; private set; }
        public Command ClearFiltersInternalCommand { get; private set; }
        public Command<ProductInternal> AddDeleteProductToFavoritesInternalCommand { get; private set; }
        public Command<ProductListItem> AddDeleteProductToFavoritesCommand { get; private set; }

        /// <summary>
        /// ChildrenVisibility follows this list: it is true only when the list is non-null and has
        /// items.
        /// </summary>
        public ObservableCollection<LocationItem> LocationChildren
        {
            get { return _locationChildren; }
            set
            {
                SetProperty(ref _locationChildren, value);
                ChildrenVisibility = value != null && value.Count > 0;
            }
        }

        public LocationItem ParentLocation
        {
            get { return _parentLocation; }
            set { SetProperty(ref _parentLocation, value); }
        }

        public LocationItem CurrentLocation
        {
            get { return _currentLocation; }
            set { SetProperty(ref _currentLocation, value); }
        }

        /// <summary>
        /// Every assignment starts forward navigation into the item without awaiting it.
        /// </summary>
        public LocationItem SelectedLocationItem
        {
            get { return _selectedLocationItem; }
            set
            {
                SetProperty(ref _selectedLocationItem, value);
                _ = NavigateLocation(SelectedLocationItem, true);
            }
        }

        public bool ParentBarVisibility
        {
            get { return _parentBarVisibility; }
            set { SetProperty(ref _parentBarVisibility, value); }
        }

        public bool GoToParentVisibility
        {
            get { return _goToParentVisibility; }
            set { SetProperty(ref _goToParentVisibility, value); }
        }
        public string Path
        {
            get { return _path; }
            set
            {
                SetProperty(ref _path, value);
            }
        }
        /// <summary>
        /// Set true when a fetch in InitLocationsTree fails and false after a successful one.
        /// </summary>
        public bool NoLocationsFound
        {
            get { return _noLocationsFound; }
            set { SetProperty(ref _noLocationsFound, value); }
        }
        public bool ChildrenVisibility
        {
            get { return _childrenVisibility; }
            set { SetProperty(ref _childrenVisibility, value); }
        }

        public Command<string> ChildMoreDetailsCommand { get; set; }
        public Command AddChildCommand { get; set; }
        public Command GoToParentCommand { get; private set; }
        public Command GoToRootCommand { get; private set; }
        public Command<LocationItem> MoreDetailsLocationCommand { get; private set; }

        #endregion properties

        /// <summary>
        /// Row model for external product lists. Its IsFavorite and IsDownloaded are set when the
        /// row is built and are separate from the flags on Product.
        /// </summary>
        public class ProductListItem
        {
            public ProductListItem(Product product, bool isFavorite, bool isDownloaded)
            {
                IsFavorite = isFavorite;
                Product = product;
                IsDownloaded = isDownloaded;
            }

            public bool IsFavorite { get; set; }
            public Product Product { get; set; }
            public bool IsDownloaded { get; set; }
        }
        /// <summary>
        /// Tree node for either a location or a product. Type, HasChildren and Icon are derived
        /// once in the constructor from isProduct and the two child flags. Example: a location with
        /// sublocations but no subinstallations has HasChildren true.
        /// </summary>
        public class LocationItem
        {
            public LocationItem(string serialNumber, string id, bool isProduct, string name, string categoryName, bool hasSubinstallations, bool hasSublocations)
            {
                Type = isProduct ? "Product" : "Location";
                SerialNumber = serialNumber;
                IsProduct = isProduct;
                Name = name;
                CategoryName = categoryName;
                Id = id;
                HasSubinstallations = hasSubinstallations;
                HasSublocations = hasSublocations;
                HasChildren = hasSubinstallations || hasSublocations;

                // The icon is an embedded resource path chosen by IsProduct.
                Icon = IsProduct ?
                "resource://altavel.Resources.svg.dravevio_object_32.svg" :
                "resource://altavel.Resources.svg.dravevio_factory.svg";
            }
            public string Type { get; set; }
            public string SerialNumber { get; set; }
            public string CategoryName { get; set; }
            public string Name { get; set; }
            public bool IsProduct { get; set; }
            public string Id { get; set; }
            public bool HasSubinstallations { get; set; }
            public bool HasSublocations { get; set; }
            public bool HasChildren { get; set; }
            public string Icon { get; set; }
        }

    }
}
