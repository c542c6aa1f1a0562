/*
 * Backs the product detail screen and loads one installation in one of four ways. When online, an
 * internal user gets ProductDetailsInternal with paged service events and recommended services,
 * comments, documents and issues. An external user gets ProductDetails, flat lists and add rights
 * read from site privileges. When offline, the screen is filled from a stored draft. Every path
 * fills the bound collections and visibility flags, then calls CreateTabs, which builds the tab
 * list with this object as every tab's binding context. _installationId, set while loading, is the
 * key that later commands, popups and ReverseInit pass to the product and issue services.
 * ReverseInit takes what pushed pages and popups send back (a chosen status, added items, a map
 * location, text or a date) and updates local state only when the service returns Code "2".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using altavel.Controls;
using altavel.Controls.TabbedProductMenu;
using altavel.Controls.TabbedProductMenu.Internal;
using altavel.Custom;
using altavel.Data;
using altavel.Helpers;
using altavel.Models;
using altavel.Models.Api.Base;
using altavel.Models.Api.Dictionary.Output;
using altavel.Models.Api.Product.Output;
using altavel.Models.Api.Product.Output.Internal;
using static altavel.Models.Api.Dictionary.Output.DictionaryOutput;
using static altavel.Models.Api.Product.Output.ProductOutput;
using static altavel.Models.Api.Product.Output.ProductDetailsOutput;
using static altavel.Models.Api.Product.Output.TechnicalDetailsOutput;
using static altavel.Models.Api.Product.Output.Internal.CommentsInternalOutput;
using static altavel.Models.Api.Product.Output.Internal.ProductDetailsInternalOutput;
using static altavel.Models.Api.Product.Output.Internal.RecommendedServiceInternalOutput;
using static altavel.Models.Api.Product.Output.Internal.ServiceEventInternalOutput;
using static altavel.Models.Api.Product.Output.RecommendedServiceOutput;
using static altavel.Models.Api.Product.Output.ServiceEventOutput;
using altavel.Models.Api.ReportIssue.Output;
using static altavel.Models.Api.ReportIssue.Output.IssueOutput;
using altavel.Models.Api.Site.Output;
using static altavel.Models.Api.Site.Output.DocumentInternalOutput;
using static altavel.Models.Api.Site.Output.DocumentOutput;
using static altavel.Models.Api.Site.Output.UserPrivilegesForSiteOutput;
using altavel.Models.Drafts;
using altavel.Resources;
using altavel.Services.Implementations;
using altavel.Services.Implementations.Api;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.Views.TabbedProduct;
using altavel.Views.TabbedProduct.Internal;
using altavel.ViewModels.Popups;
using altavel.ViewModels.Products.Popups;
using altavel.ViewModels.RecommendedServices;
using altavel.ViewModels.RecommendedServices.Internal;
using altavel.ViewModels.ReportProductIssue;
using altavel.ViewModels.ReportProductIssue.Internal;
using altavel.ViewModels.ServiceEvents.Internal;
using altavel.ViewModels.SubProducts;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Extended;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Bindings;

namespace altavel.ViewModels
{
    /// <summary>
    /// Almost every step branches on UserIsInternal. Internal users see editable details, comments
    /// and paged lists. External users see read-only details and whole lists fetched in one call.
    /// </summary>
    public class ProductDetailsViewModel : TabbedViewModel
    {
        private readonly IUserDialogs _userDialogs;

        private readonly IProductService _productService;
        private readonly ISettingsService _settingsService;
        private readonly IDictionaryService _dictionaryService;
        private readonly IReportProductIssueService _reportIssueService;
        private readonly ISiteService _siteService;
        private readonly IDocumentService _documentService;
        
        /// <summary>
        /// Page size for the internal infinite-scroll loaders. Offsets are computed as Count + 1,
        /// so with 15 items per page the first request starts at 1 and the second at 16.
        /// </summary>
        private const int PageSize = 15;

        /// <summary>
        /// Filled one page at a time by InitServiceEventsInternal. It is replaced with a new
        /// instance on every reload, so earlier pages are dropped.
        /// </summary>
        private InfiniteScrollCollection<ServiceEventInternal> _serviceEventsInternal;
        /// <summary>
        /// Filled one page at a time by InitRecommendedServicesInternal. It is replaced on every
        /// reload, like the service events collection.
        /// </summary>
        private InfiniteScrollCollection<RecommendedServiceInternal> _recommendedServicesInternal;

        /// <summary>
        /// Set on the external path and from external drafts. The internal path fills
        /// ProductDetailsInternal instead, so on any one load usually only one of the two is set.
        /// </summary>
        private ProductDetails _productDetails;
        private ProductDetailsInternal _productDetailsInternal;

        private ObservableCollection<Document> _documentsListByProduct;
        private ObservableCollection<Comment> _comments;
        private ObservableCollection<ServiceEvent> _serviceEvents;
        private ObservableCollection<RecommendedService> _recommendedServices;
        private ObservableCollection<string> _carouselProductImages;
        private ObservableCollection<IssueItem> _issues;

        private List<ImageThumbnail> _productImages;

        /// <summary>
        /// INSTALL_STATUS dictionary entries, loaded once per instance on the internal path. While
        /// this is null, ExecuteChangeStatusCommand refuses to open the picker. ReverseInit maps
        /// the picked display Value back to its Key.
        /// </summary>
        private List<DictionaryItem> _statuses;
        
        /// <summary>
        /// Get-only, so the map binding keeps the same request object. RefreshPin calls
        /// MoveToRegion on it to recentre the map.
        /// </summary>
        public MoveToRegionRequest Request { get; } = new MoveToRegionRequest();

        private bool _locationAddedVisibility;
        private ObservableCollection<Pin> _pins;
        private MapSpan _region;

        private bool _addCommentVisibility;

        private IssueItem _selectedIssue;

        /// <summary>
        /// The four "no items" flags start true, so placeholders show until a load finds items. The
        /// document, comment, service event and service loaders only ever set them to false.
        /// </summary>
        private bool _noDocumentsVisibility = true;
        private bool _noCommentsVisibility = true;

        private bool _noServiceEventsVisibility = true;

        private bool _noServicesVisibility = true;

        /// <summary>
        /// The External add flags are set from site privileges on the external path. The plain ones
        /// come from the internal item's access flags. Init seeds both recommended-service flags
        /// with IsOnline; the service event flags start false.
        /// </summary>
        private bool _addRSVisibilityExternal;
        private bool _addSEVisibilityExternal;
        private bool _addRSVisibility;
        private bool _addSEVisibility;
        
        /// <summary>
        /// Starts true, and Init then overwrites it with IsOnline. It is set to false when the page
        /// is opened from a report-issue navigation model.
        /// </summary>
        private bool _addIssueVisibility = true;
        private bool _noProductIssuesVisibility = true;

        private int _photosAddedCount;

        private object _serviceEventItemSelected;
        private object _serviceEventInternalItemSelected;
        private object _recommendedItemSelected;
        private object _recommendedItemInternalSelected;

        /// <summary>
        /// Key for all later service calls. It holds ProductId on the internal path,
        /// Product.MatServisId on the external path, and Item.InstallationId for internal drafts.
        /// The external draft path does not assign it and loads its lists by SiteServisId instead.
        /// </summary>
        private string _installationId;
        private string _runningStatus;

        private bool _isLoading;

        /// <summary>
        /// Totals reported by the last page response. The OnCanLoadMore checks compare the loaded
        /// Count against them, so scrolling stops once Count reaches the server's total.
        /// </summary>
        private int _totalRs;
        private int _totalServiceEvents;
        
        private bool _editRunningStatusVisibility;

        public Product Product { get; set; }
        public string ProductId { get; set; }

        public IList<TechnicalDetails> TechnicalDetailsList { get; set; }

        /// <summary>
        /// Values sent back to ReverseInit to say which list to reload. ReportIssueAdded reloads
        /// both issues and recommended services.
        /// </summary>
        public enum AddedEvent
        {
            RecommendedServiceAdded,
            ServiceEventAdded,
            CommentAdded,
            ReportIssueAdded
        }

        /// <summary>
        /// Computed from Comments, so it changes only when someone raises it. InitCommentsInternal
        /// raises it explicitly after replacing the list.
        /// </summary>
        public bool IsEmptyCommentsListByProductVisible => !Comments.Any();

        public bool IsPhotoGalleryVisible => CarouselProductImages.Any();

        public Command ViewTechnicalDetailsCommand { get; set; }

        public Command AddRecommendedServiceCommand { get; set; }

        public Command AddNewServiceEventCommand { get; set; }

        public Command PickPhotoCommand { get; set; }

        public Command AddNewCommentCommand { get; set; }

        public Command ChangeStatusCommand { get; set; }

        public Command AddProductLocationCommand { get; set; }
        public Command ChangeProductLocationCommand { get; set; }
        public Command ClearProductLocationCommand { get; set; }

        public Command AddIssueCommand { get; set; }

        public Command ViewSubProductsCommand { get; set; }
        
        public Command ChangeDescriptionCommand { get; set; }
        
        public Command ChangeCustomerTagCommand { get; set; }
        
        public Command ChangeManufacturingDateCommand { get; set; }
        
        public Command GoToRootCommand { get; set; }
        
        public Command OpenLibraryCommand { get; set; }

        public string RunningProductStatus
        {
            get => _runningStatus;
            set => SetProperty(ref _runningStatus, value);
        }

        /// <summary>
        /// The setter navigates to the selected item's page and then resets the selection to null.
        /// This lets tapping the same item again fire again. The nested set re-enters with null and
        /// stops at the null check.
        /// </summary>
        public object RecommendedItemSelected
        {
            get => _recommendedItemSelected;
            set
            {
                SetProperty(ref _recommendedItemSelected, value);

                if (value == null) return;
                NavigationService.NavigateTo<RecommendedServiceViewModel>(_recommendedItemSelected);
                RecommendedItemSelected = null;
            }
        }

        /// <summary>
        /// Same select, navigate and reset pattern as RecommendedItemSelected, used for the
        /// internal list's items.
        /// </summary>
        public object RecommendedItemInternalSelected
        {
            get => _recommendedItemInternalSelected;
            set
            {
                SetProperty(ref _recommendedItemInternalSelected, value);

                if (value == null) return;
                NavigationService.NavigateTo<RecommendedServiceViewModel>(_recommendedItemInternalSelected);
                RecommendedItemInternalSelected = null;
            }
        }

        /// <summary>
        /// Opens ServiceEventViewModel with the tapped item. It then clears the selection so the
        /// list can select the same row again.
        /// </summary>
        public object ServiceEventItemSelected
        {
            get => _serviceEventItemSelected;
            set
            {
                SetProperty(ref _serviceEventItemSelected, value);

                if (value == null) return;
                NavigationService.NavigateTo<ServiceEventViewModel>(_serviceEventItemSelected);
                ServiceEventItemSelected = null;
            }
        }

        /// <summary>
        /// Same navigate and reset pattern for the internal service event list. Each of the two
        /// lists binds its own property.
        /// </summary>
        public object ServiceEventInternalItemSelected
        {
            get => _serviceEventInternalItemSelected;
            set
            {
                SetProperty(ref _serviceEventInternalItemSelected, value);

                if (value == null) return;
                NavigationService.NavigateTo<ServiceEventViewModel>(_serviceEventInternalItemSelected);
                ServiceEventInternalItemSelected = null;
            }
        }

        public InfiniteScrollCollection<ServiceEventInternal> ServiceEventsInternal
        {
            get => _serviceEventsInternal;
            set => SetProperty(ref _serviceEventsInternal, value);
        }

        public InfiniteScrollCollection<RecommendedServiceInternal> RecommendedServicesInternal
        {
            get => _recommendedServicesInternal;
            set => SetProperty(ref _recommendedServicesInternal, value);
        }

        public ProductDetails ProductDetails
        {
            get => _productDetails;
            set => SetProperty(ref _productDetails, value);
        }

        public ProductDetailsInternal ProductDetailsInternal
        {
            get => _productDetailsInternal;
            set => SetProperty(ref _productDetailsInternal, value);
        }

        /// <summary>
        /// Passes the property value, which equals the field just set, to IssueDetailsViewModel. It
        /// then clears it so the same issue can be reopened.
        /// </summary>
        public IssueItem SelectedIssue
        {
            get => _selectedIssue;
            set
            {
                SetProperty(ref _selectedIssue, value);

                if (value == null) return;
                NavigationService.NavigateTo<IssueDetailsViewModel>(SelectedIssue);
                SelectedIssue = null;
            }
        }

        public ObservableCollection<Document> Documents
        {
            get => _documentsListByProduct;
            set
            {
                SetProperty(ref _documentsListByProduct, value);
            }
        }
        public ObservableCollection<IssueItem> Issues
        {
            get => _issues;
            set => SetProperty(ref _issues, value);
        }
        
        
        public ObservableCollection<RecommendedService> RecommendedServices
        {
            get => _recommendedServices;
            set => SetProperty(ref _recommendedServices, value);
        }

        
        public ObservableCollection<ServiceEvent> ServiceEvents
        {
            get => _serviceEvents;
            set => SetProperty(ref _serviceEvents, value);
        }

        public ObservableCollection<Comment> Comments
        {
            get => _comments;
            set => SetProperty(ref _comments, value);
        }

        public List<ImageThumbnail> ProductImages
        {
            get => _productImages;
            set => SetProperty(ref _productImages, value);
        }

        public ObservableCollection<string> CarouselProductImages
        {
            get => _carouselProductImages;
            set => SetProperty(ref _carouselProductImages, value);
        }

        public int PhotosAddedCount
        {
            get => _photosAddedCount;
            set => SetProperty(ref _photosAddedCount, value);
        }

        public bool NoDocumentsVisibility
        {
            get => _noDocumentsVisibility;
            set => SetProperty(ref _noDocumentsVisibility, value);
        }

        public bool NoCommentsVisibility
        {
            get => _noCommentsVisibility;
            set => SetProperty(ref _noCommentsVisibility, value);
        }

        public bool EditRunningStatusVisibility
        {
            get => _editRunningStatusVisibility;
            set => SetProperty(ref _editRunningStatusVisibility, value);
        }

        public bool NoServiceEventsVisibility
        {
            get => _noServiceEventsVisibility;
            set => SetProperty(ref _noServiceEventsVisibility, value);
        }

        public bool NoServicesVisibility
        {
            get => _noServicesVisibility;
            set => SetProperty(ref _noServicesVisibility, value);
        }
        
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public bool LocationAddedVisibility
        {
            get => _locationAddedVisibility;
            set => SetProperty(ref _locationAddedVisibility, value);
        }

        public ObservableCollection<Pin> Pins
        {
            get => _pins;
            set => SetProperty(ref _pins, value);
        }

        public MapSpan Region
        {
            get => _region;
            set => SetProperty(ref _region, value);
        }

        public bool AddRSVisibility
        {
            get => _addRSVisibility;
            set => SetProperty(ref _addRSVisibility, value);
        }

        public bool AddSEVisibility
        {
            get => _addSEVisibility;
            set => SetProperty(ref _addSEVisibility, value);
        }

        public bool AddRSVisibilityExternal
        {
            get => _addRSVisibilityExternal;
            set => SetProperty(ref _addRSVisibilityExternal, value);
        }

        public bool AddSEVisibilityExternal
        {
            get => _addSEVisibilityExternal;
            set => SetProperty(ref _addSEVisibilityExternal, value);
        }

        public bool AddCommentVisibility
        {
            get => _addCommentVisibility;
            set => SetProperty(ref _addCommentVisibility, value);
        }

        public bool NoProductIssuesVisibility
        {
            get => _noProductIssuesVisibility;
            set => SetProperty(ref _noProductIssuesVisibility, value);
        }

        public bool AddIssueVisibility
        {
            get => _addIssueVisibility;
            set => SetProperty(ref _addIssueVisibility, value);
        }

        /// <summary>
        /// Each async command wraps its handler in a lambda. ClearProductLocation and GoToRoot are
        /// bound directly because their handlers return void and do their own main-thread work.
        /// </summary>
        public ProductDetailsViewModel(
            INavigationService navigationService,
            ISettingsService settingsService,
            IUserDialogs userDialogs,
            IProductService productService,
            IDocumentService documentService,
            IUserService userService,
            IDownloadService downloadService,
            IDictionaryService dictionaryService,
            ISiteService siteService,
            IPermissionService permissionService,
            IReportProductIssueService reportProductIssueService) 
            : base(navigationService, settingsService, userDialogs, documentService, userService, downloadService, permissionService)
        {
            _userDialogs = userDialogs;

            _productService = productService;
            _settingsService = settingsService;
            _dictionaryService = dictionaryService;

            _reportIssueService = reportProductIssueService;

            _siteService = siteService;
            _documentService = documentService;

            // The carousel starts as an empty collection, so IsPhotoGalleryVisible reads false
            // rather than failing on null.
            CarouselProductImages = new ObservableCollection<string>();
            _productImages = new List<ImageThumbnail>();

            AddRecommendedServiceCommand = new Command(async () => { await AddNewRecommendedService(); });

            AddNewServiceEventCommand = new Command(async () => { await AddNewServiceEvent(); });

            AddNewCommentCommand = new Command(async () => { await AddNewComment(); });

            ViewTechnicalDetailsCommand = new Command(async () => { await ExecuteViewTechnicalDetailsCommand(); });

            ChangeStatusCommand = new Command(async () => { await ExecuteChangeStatusCommand(); });

            AddProductLocationCommand = new Command(async () => { await ExecuteAddProductLocationCommand(); });
            
            ChangeProductLocationCommand = new Command(async () => { await ExecuteChangeProductLocationCommand(); });

            ClearProductLocationCommand = new Command(ExecuteClearProductLocationCommand);

            AddIssueCommand = new Command(() => { ExecuteAddIssueCommand(); });

            ViewSubProductsCommand = new Command(() => { ExecuteViewSubProductsCommand(); });
            
            ChangeDescriptionCommand = new Command(async () => { await ExecuteChangeDescriptionCommand();});
            
            ChangeCustomerTagCommand = new Command(async () => { await ExecuteChangeCustomerTagCommand();});
            
            ChangeManufacturingDateCommand = new Command(async () => { await ExecuteChangeManufacturingDateCommand();});
            
            GoToRootCommand = new Command(ExecuteGoToRootCommand);
            
            OpenLibraryCommand = new Command(() => { ExecuteOpenLibraryCommand(); });

            ScreenNameAnalytics = "Product details";
            
            AppBarText = AppResources.ProductDetailsText;
        }

        /// <summary>
        /// Init sets the add flags from IsOnline before loading anything, so offline drafts never
        /// show add buttons. Non-null data while online always goes to the network loaders. The
        /// draft checks are reached only when offline or when data is null. Null data matches
        /// neither draft type and ends in the warning toast.
        /// </summary>
        public override async void Init(object data)
        {
            base.Init(data);

            AddIssueVisibility = IsOnline;
            AddCommentVisibility = IsOnline;
            AddRSVisibility = IsOnline;
            AddRSVisibilityExternal = IsOnline;
            
            // The network loaders post their work to the main thread and return at once, so Init
            // does not wait for the data.
            if (data != null && IsOnline)
            {
                if (UserIsInternal)
                {
                    InitProductDetailsInternal(data);
                }
                else
                {
                    InitProductDetailsExternal(data);
                }
            }
            else if (data is ProductDraftDetails)
            {
                LoadDraftProductDetails(data);
            }
            else if (data is ProductDraftExternalDetails)
            {
                LoadExternalDraftProductDetails(data);
            }
            else
            {
                ShowToast(AppResources.SmthWentWrongText, ToastDRAVEVIO.ToastType.Warning);
            }
        }
        
        /// <summary>
        /// Takes the id from whichever details object matches the user type. Only null is rejected;
        /// any other value, including an empty string, is appended to LibraryUrl and opened in the
        /// browser.
        /// </summary>
        private async Task ExecuteOpenLibraryCommand()
        {
            string cid;
            
            if (UserIsInternal)
            {
                cid = ProductDetailsInternal.Cid;
            }
            else
            {
                cid = ProductDetails.CID;
            }

            if (cid == null)
            {
                ShowToast(AppResources.CIDNotFoundText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            await Browser.OpenAsync(LibraryUrl + cid);
        }
        
        /// <summary>
        /// Everything runs inside a main-thread callback under one loading dialog, which closes
        /// when the using block ends after all loads. The details are fetched first because later
        /// steps need the item's flags and coordinates. CreateTabs must follow the assignment to
        /// ProductDetailsInternal because the internal details tab is constructed with it.
        /// </summary>
        private async Task InitProductDetailsInternal(object data)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                using (_userDialogs.Loading(AppResources.LoadingText))
                {
                    // Opened back from the report-issue page. The model carries the installation
                    // id, and the add-issue button is hidden for this visit.
                    if (data is ReportProductIssueInternalViewModel.ReportIssueInternalNavigationModel)
                    {
                        var itemForIssue = (ReportProductIssueInternalViewModel.ReportIssueInternalNavigationModel) data;
                        ProductId = itemForIssue.InstallationId;
                        AddIssueVisibility = false;
                    }
                    else
                    {
                        // Otherwise the data is expected to be the installation id itself. Any
                        // non-string data gives a null ProductId.
                        ProductId = data as string;
                    }

                    var productDetailsInternalOutput = await _productService.GetProductDetailsInternal(ProductId, UserEmail);

                    // A missing response or item stops the load after a toast. No tabs are built
                    // and no lists are filled.
                    if (productDetailsInternalOutput == null || productDetailsInternalOutput.Item == null)
                    {
                        ShowToast(AppResources.ProductDetailsNotAvailableText, ToastDRAVEVIO.ToastType.Warning);
                        return;
                    }

                    // The full status name is derived from the Status code before the item is
                    // published, so the bound status text already shows it.
                    productDetailsInternalOutput.Item.StatusName = 
                        StatusHelpers.GetStatusFullname(productDetailsInternalOutput.Item.Status);

                    // Add buttons for internal users follow per-item access flags from the
                    // response, replacing the IsOnline values Init set.
                    AddRSVisibility = productDetailsInternalOutput.Item.HasAddRecommendedServiceAccess;
                    AddSEVisibility = productDetailsInternalOutput.Item.HasAddServiceEventAccess;

                    ProductDetailsInternal = productDetailsInternalOutput.Item;
                    RunningProductStatus = productDetailsInternalOutput.Item.StatusName;

                    _installationId = ProductId;
                    
                    await InitRecommendedServicesInternal(_installationId);
                    await InitServiceEventsInternal(_installationId);
                    await InitCommentsInternal();
                    await InitDocumentsInternal(_installationId);
                    await InitIssuesInternal();

                    // Statuses are fetched once. Later reloads of the page data on this instance
                    // reuse the cached list.
                    if (_statuses == null)
                    {
                        await LoadStatuses();
                    }

                    // No product is passed, so CreateTabs skips geocoding on this path.
                    CreateTabs();

                    // The pin is shown only when both coordinates are present. One missing value
                    // hides the location section.
                    if (ProductDetailsInternal.Longitude.HasValue && ProductDetailsInternal.Latitude.HasValue)
                    {
                        RefreshPin(ProductDetailsInternal.Latitude, ProductDetailsInternal.Longitude);
                    }
                    else
                    {
                        LocationAddedVisibility = false;
                    }
                }
            });
        }


        /// <summary>
        /// Same main-thread and loading-dialog pattern as the internal path. Product comes from the
        /// report-issue navigation model or directly from data. The lists load one after another,
        /// and CreateTabs runs last.
        /// </summary>
        private async Task InitProductDetailsExternal(object data)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                using (_userDialogs.Loading(AppResources.LoadingText))
                {
                    if (data is ReportProductIssueViewModel.ReportIssueNavigationModel)
                    {
                        var itemForIssue = (ReportProductIssueViewModel.ReportIssueNavigationModel) data;
                        Product = itemForIssue.Product;
                        AddIssueVisibility = false;
                    }
                    else
                    {
                        Product = data as Product;
                    }

                    // Details are fetched by the product's MatServisId, which also becomes
                    // _installationId below.
                    var productDetails = await _productService.GetProductDetails(Product.MatServisId);

                    if (productDetails == null)
                    {
                        ShowToast(AppResources.ProductDetailsNotAvailableText, ToastDRAVEVIO.ToastType.Warning);
                        return;
                    }

                    ProductDetails = productDetails;

                    _installationId = Product.MatServisId;

                    // Add rights come from the user's privileges at the product's site. If the
                    // response is null, both External flags keep their earlier values: IsOnline
                    // for recommended services and false for service events.
                    var privileges = await _siteService.GetUserPrivilegesForSite(ProductDetails.SiteId);

                    if (privileges != null)
                    {
                        // Matching is by substring of PrivilegeName, so any privilege whose name
                        // contains this text grants the button.
                        var rs = privileges.FirstOrDefault(x => x.PrivilegeName.Contains("Add (New) Recommended Service"));
                        AddRSVisibilityExternal = rs != null;

                        var se = privileges.FirstOrDefault(x => x.PrivilegeName.Contains("Create New Service Event"));
                        AddSEVisibilityExternal = se != null;
                    }

                    // The running status comes from a separate call, not from ProductDetails.
                    var productStatus = await _productService.GetStatusPerProduct(_installationId, UserEmail);

                    RunningProductStatus = productStatus;
                    // Init only routes non-internal users here, so this evaluates to false on this
                    // path.
                    EditRunningStatusVisibility = UserIsInternal;

                    await InitRecommendedServices(_installationId);
                    await InitServicesEvents(_installationId);
                    await InitDocuments(_installationId);
                    await InitIssues();

                    // Passing Product makes CreateTabs geocode the site coordinates into
                    // SitFullAddress.
                    CreateTabs(Product);
                }
            });
        }

        /// <summary>
        /// Fills the internal view from a stored draft with no network calls. The technical details
        /// list is kept for the offline popup. Issues come from the stored IssueOutput, and the
        /// location section starts hidden, to be shown again only if RefreshPin finds both
        /// coordinates.
        /// </summary>
        private async Task LoadDraftProductDetails(object productDetails)
        {
            var productDraftDetails = (ProductDraftDetails) productDetails;

            if (productDraftDetails != null)
            {
                // The draft's ProductDetails wraps an Item, while the status text is stored beside
                // it rather than derived from Status.
                ProductDetailsInternal = productDraftDetails.ProductDetails.Item;
                RunningProductStatus = productDraftDetails.ProductDetails.StatusText;
                TechnicalDetailsList = productDraftDetails.TechnicalDetails;
                
                EditRunningStatusVisibility = UserIsInternal;

                await InitOfflineIssues(productDraftDetails.ProductIssues);
                
                _installationId = productDraftDetails.ProductDetails.Item.InstallationId;
                
                CreateTabs(Product);
                LocationAddedVisibility = false;

                if (ProductDetailsInternal.Longitude.HasValue && ProductDetailsInternal.Latitude.HasValue)
                {
                    RefreshPin(ProductDetailsInternal.Latitude, ProductDetailsInternal.Longitude);
                }
                else
                {
                    LocationAddedVisibility = false;
                }
            }
        }

        /// <summary>
        /// Fills the external view from a stored draft. Each list loader is given the stored list,
        /// so none of them calls the product service. The loaders are keyed by SiteServisId.
        /// </summary>
        private async Task LoadExternalDraftProductDetails(object productDetails)
        {
            var productExternalDraftDetails = (ProductDraftExternalDetails) productDetails;

            if (productExternalDraftDetails != null)
            {
                ProductDetails = productExternalDraftDetails.ProductDetails;
                RunningProductStatus = productExternalDraftDetails.ProductStatus;
                TechnicalDetailsList = productExternalDraftDetails.TechnicalDetails;
                
                EditRunningStatusVisibility = UserIsInternal;
                
                await InitRecommendedServices(productExternalDraftDetails.SiteServisId, productExternalDraftDetails.RecommendedService);
                await InitServicesEvents(productExternalDraftDetails.SiteServisId, productExternalDraftDetails.ServiceEvent);
                await InitDocuments(productExternalDraftDetails.SiteServisId, productExternalDraftDetails.Documents);

                await InitOfflineIssues(productExternalDraftDetails.ProductIssues);
                
                CreateTabs(Product);
                LocationAddedVisibility = false;
            }
        }

        /// <summary>
        /// Handles values sent back by pages and popups. Non-internal users handle only AddedEvent.
        /// Internal users handle a status choice, AddedEvent, a map location, text input or date
        /// input. Any other value on the internal side, including null, reloads issues and
        /// recommended services.
        /// </summary>
        public override async void ReverseInit(object data)
        {
            base.ReverseInit(data);
            
            if (!UserIsInternal)
            {
                if (data is AddedEvent)
                {
                    // For external users, any AddedEvent other than recommended service or service
                    // event added, including CommentAdded, takes the final branch.
                    var addedEvent = (AddedEvent) data;

                    if (addedEvent == AddedEvent.RecommendedServiceAdded)
                    {
                        await InitRecommendedServices(_installationId);
                    }
                    else if (addedEvent == AddedEvent.ServiceEventAdded)
                    {
                        await InitServicesEvents(_installationId);
                    }
                    else
                    {
                        //report issue
                        await InitIssues();
                        await InitRecommendedServices(_installationId);
                    }
                }
            }
            else
            {
                if (data is SelectListPopupViewModel.SelectListModel)
                {
                    var choosedStatus = (SelectListPopupViewModel.SelectListModel) data;

                    // Maps the chosen display text back to its dictionary key. The picker was
                    // filled from the same _statuses values in ExecuteChangeStatusCommand.
                    var statusKey = _statuses.FirstOrDefault(x => x.Value == choosedStatus.SelectedItem).Key;

                    // No second null check guards this call, because statuses come from the same
                    // cached list.
                    var prodStatusOutput = await _productService.ChangeStatusInternal(UserEmail, _installationId, statusKey);

                    if (prodStatusOutput == null)
                    {
                        ShowToast(AppResources.SmthWentWrongText, ToastDRAVEVIO.ToastType.Warning);
                        return;
                    }

                    // On "2" the displayed status is updated locally from the picked text, without
                    // refetching, and an analytics event is sent. Other codes show the server's
                    // Description.
                    if (prodStatusOutput.Code == "2")
                    {
                        ShowToast(AppResources.InstStatusChangedText, ToastDRAVEVIO.ToastType.Success);
                        RunningProductStatus = choosedStatus.SelectedItem;
                        
                        SendDetailedEvent("product_status", "CHANGED", "user_type", "INTERNAL");
                    }
                    else
                    {
                        ShowToast(prodStatusOutput.Description, ToastDRAVEVIO.ToastType.Warning);
                    }
                    
                }
                else if (data is AddedEvent)
                {
                    if ((AddedEvent) data == AddedEvent.CommentAdded)
                    {
                        await InitCommentsInternal();
                    }
                    else if ((AddedEvent) data == AddedEvent.RecommendedServiceAdded)
                    {
                        await InitRecommendedServicesInternal(_installationId);
                    }
                    else if ((AddedEvent) data == AddedEvent.ServiceEventAdded)
                    {
                        await InitServiceEventsInternal(_installationId);
                    }
                    else if ((AddedEvent) data == AddedEvent.ReportIssueAdded)
                    {
                        // A reported issue can affect recommended services too, so both lists are
                        // reloaded.
                        await InitIssuesInternal();
                        await InitRecommendedServicesInternal(_installationId);
                    }
                }
                else if (data is SelectFromMapViewModel.LocationInternalModel)
                {
                    var location = (SelectFromMapViewModel.LocationInternalModel) data;
                    // Confirmation, the service call and the pin update all happen inside
                    // ChangeHorizontalCoordinates.
                    ChangeHorizontalCoordinates(location);
                }
                else if (data is TextInputNavigationModel)
                {
                    var textInput = (data as TextInputNavigationModel);

                    // The input type set by the command that opened the popup decides which field
                    // is saved. Other input types are ignored.
                    if (textInput.TextInputType == TextInputType.CustomerTag)
                    {
                        ChangeCustomerTag(textInput.Text);
                    }
                    else if (textInput.TextInputType == TextInputType.Description)
                    {
                        ChangeDescription(textInput.Text);
                    }
                }
                else if (data is DateInputNavigationModel)
                {
                    var dateInput = (data as DateInputNavigationModel);
                    
                    // The popup's Date is passed on unchanged as the new manufacturing date.
                    ChangeManufacturingDate(dateInput.Date);
                }
                else
                {
                    await InitIssuesInternal();
                    await InitRecommendedServicesInternal(_installationId);
                }
            }
        }

        /// <summary>
        /// Opens a fresh details page for the top installation. Its id is a plain string, which the
        /// new page's internal loader reads as ProductId. A missing details object or an empty
        /// TopInstallationId shows a toast instead.
        /// </summary>
        private void ExecuteGoToRootCommand()
        {
            if (ProductDetailsInternal == null || string.IsNullOrEmpty(ProductDetailsInternal.TopInstallationId))
            {
                ShowToast(AppResources.SubprodDetailsNotFoundText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }
            
            NavigationService.NavigateTo<ProductDetailsViewModel>(ProductDetailsInternal.TopInstallationId, true);
        }

        /// <summary>
        /// On Code "2" the local copy is updated and a change is raised for the whole
        /// ProductDetailsInternal property. Bindings then re-read the edited field, because the
        /// object reference itself did not change. Other codes show the server's Description.
        /// </summary>
        private async Task ChangeManufacturingDate(string date)
        {
            ChangeProdDetailInternalOutput response = await _productService.ChangeManufacturingDateInternal(UserEmail, _installationId, date);

            if (response.Code == "2")
            {
                ShowToast(AppResources.ManufacturingDateHasBeenChangedText, ToastDRAVEVIO.ToastType.Success);
                ProductDetailsInternal.ManufacturingDate = date;
                RaisePropertyChanged(nameof(ProductDetailsInternal));
                
                SendDetailedEvent("product_manufacturing_date", "CHANGED", "user_type", "INTERNAL");
            }
            else
            {
                ShowToast(response.Description, ToastDRAVEVIO.ToastType.Warning);
            }
        }

        /// <summary>
        /// Same response handling as ChangeManufacturingDate, applied to the Description field and
        /// its analytics event.
        /// </summary>
        private async Task ChangeDescription(string text)
        {
            ChangeProdDetailInternalOutput response = await _productService.ChangeDescriptionInternal(UserEmail, _installationId, text);

            if (response.Code == "2")
            {
                ShowToast(AppResources.DescriptionHasBeenChangedText, ToastDRAVEVIO.ToastType.Success);
                ProductDetailsInternal.Description = text;
                RaisePropertyChanged(nameof(ProductDetailsInternal));
                
                SendDetailedEvent("product_description", "CHANGED", "user_type", "INTERNAL");
            }
            else
            {
                ShowToast(response.Description, ToastDRAVEVIO.ToastType.Warning);
            }
        }

        /// <summary>
        /// Same response handling as ChangeManufacturingDate, applied to CustomerTag. The popup
        /// that supplies the text limits it to 100 characters.
        /// </summary>
        private async Task ChangeCustomerTag(string text)
        {
            ChangeProdDetailInternalOutput response = await _productService.ChangeCustomerTagInternal(UserEmail, _installationId, text);

            if (response.Code == "2")
            {
                ShowToast(AppResources.CustomerTagHasBeenChangedText, ToastDRAVEVIO.ToastType.Success);
                ProductDetailsInternal.CustomerTag = text;
                RaisePropertyChanged(nameof(ProductDetailsInternal));
                
                SendDetailedEvent("product_customer_tag", "CHANGED", "user_type", "INTERNAL");
            }
            else
            {
                ShowToast(response.Description, ToastDRAVEVIO.ToastType.Warning);
            }
        }

        /// <summary>
        /// Asks for confirmation first; a declined dialog changes nothing. The loading dialog
        /// covers only the service call. Local coordinates are updated and the pin redrawn only on
        /// Code "2". A null response shows a generic warning.
        /// </summary>
        private async Task ChangeHorizontalCoordinates(SelectFromMapViewModel.LocationInternalModel location)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var answer = await _userDialogs.ConfirmAsync(AppResources.AreYouSureCoordinatesChangeText, AppResources.ConfirmText, AppResources.ChangeText, AppResources.CancelText);
                
                if (answer)
                {
                    // The placeholder Response is always replaced by the service result before it
                    // is read.
                    var response = new Response();
                    using (_userDialogs.Loading(AppResources.PleaseWaitText))
                    {
                        // Coordinates go to the service as strings using the invariant culture's
                        // number format.
                        response = await _productService.ChangeHorizontalCoordinatesInternal(UserEmail, location.Location.Latitude.ToString(CultureInfo.InvariantCulture), location.Location.Longitude.ToString(CultureInfo.InvariantCulture), _installationId);
                    }

                    if (response == null)
                    {
                        ShowToast(AppResources.SmthWentWrongText, ToastDRAVEVIO.ToastType.Warning);
                        return;
                    }
                    
                    if (response.Code == "2")
                    {
                        // Both coordinates are written before RefreshPin, which reads them as
                        // latitude then longitude to build the map position.
                        ProductDetailsInternal.Longitude = location.Location.Longitude;
                        ProductDetailsInternal.Latitude = location.Location.Latitude;
                        
                        RefreshPin(ProductDetailsInternal.Latitude, ProductDetailsInternal.Longitude);
                    }
                    else
                    {
                        ShowToast(response.Description, ToastDRAVEVIO.ToastType.Warning);
                    }
                }
            });
        }

        /// <summary>
        /// Same confirm, call and check flow as the coordinate change. On Code "2" both coordinates
        /// are nulled, and RefreshPin(null, null) empties the pins and hides the location section.
        /// </summary>
        private void ExecuteClearProductLocationCommand()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var answer = await _userDialogs.ConfirmAsync(AppResources.AreYouSureCoordinatesRemoveText, AppResources.ConfirmText, AppResources.ClearText, AppResources.CancelText);
                
                if (answer)
                {
                    var response = new Response();
                    using (_userDialogs.Loading(AppResources.PleaseWaitText))
                    {
                        response = await _productService.RemoveHorizontalCoordinatesInternal(UserEmail, _installationId);
                    }

                    if (response == null)
                    {
                        ShowToast(AppResources.SmthWentWrongText, ToastDRAVEVIO.ToastType.Warning);
                        return;
                    }
                    
                    if (response.Code == "2")
                    {
                        ProductDetailsInternal.Longitude = null;
                        ProductDetailsInternal.Latitude = null;
                        
                        RefreshPin(null, null);
                    }
                    else
                    {
                        ShowToast(response.Description, ToastDRAVEVIO.ToastType.Warning);
                    }
                }
            });
        }


        /// <summary>
        /// Re-reads the downloaded-files map each time the page appears, so Path on every loaded
        /// document reflects the latest stored entries. Before any documents are loaded, this is
        /// skipped.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            if (Documents != null)
            {
                SetDocumentsPath();
            }
        }

        /// <summary>
        /// Assigns a new pin collection on every call, so the map binding sees a replaced list. If
        /// either coordinate is missing, it hides the location section and leaves the pins empty.
        /// Otherwise it adds one pin labelled with the product name and recentres the map on a 2 km
        /// radius around it.
        /// </summary>
        private void RefreshPin(double? latitude, double? longitude)
        {
            Pins = new ObservableCollection<Pin>();
            Pins.Clear();

            if (!latitude.HasValue || !longitude.HasValue)
            {
                LocationAddedVisibility = false;
                return;
            }

            // Both values are known to be present here, so GetValueOrDefault returns the real
            // coordinates.
            var pos = new Position(latitude.GetValueOrDefault(), longitude.GetValueOrDefault());

            Pins.Add(new Pin()
            {
                Label = ProductDetailsInternal.ProductName,
                Position = pos,
                Type = PinType.Generic
            });
            
            Request.MoveToRegion(MapSpan.FromCenterAndRadius(pos, Distance.FromKilometers(2)), false);

            LocationAddedVisibility = true;
        }

        
        /// <summary>
        /// Builds all nine tab models, each bound to this view model, then adds only those that
        /// match the user type. Internal users get details, comments, both internal lists,
        /// documents only with HasAttachmentsAccess, and issues: 6 tabs, or 5 without access.
        /// External users get details, both lists, documents and issues: 5 tabs.
        /// </summary>
        private async void CreateTabs(Product product = null)
        {
            if (product != null)
            {
                // Geocoding runs before the site coordinate check, so a (0, 0) site still triggers
                // a lookup. If no placemark is found or the lookup fails, the address stays unset.
                try
                {
                    var locations = await Geocoding.GetPlacemarksAsync(new Location(product.SitLatitude, product.SitLongitude));

                    var placemark = locations?.FirstOrDefault();

                    // A placemark is used only when neither site coordinate is exactly 0. The
                    // address then reads as country code, locality, then street and number, for
                    // example "XX, Town, Street 12".
                    if (placemark != null && product.SitLatitude != 0 && product.SitLongitude != 0)
                        product.SitFullAddress =
                            string.Format("{0}, {1}, {2} {3}", placemark.CountryCode,
                                placemark.Locality, placemark.Thoroughfare, placemark.SubThoroughfare);
                }
                catch (Exception)
                {
                    // The address stays unset when geocoding is unavailable.
                }
            }

            var menuList = new List<TabbedMenuModel>();
            
            // Both details tabs are marked active, and only one of them is ever added, so the
            // first tab shown is always the details tab.
            var externalDetailsTab = new TabbedMenuModel
            {
                ViewContent = new ProductDetailsView
                {
                    BindingContext = this
                },
                ActiveIconSource = StaticImageManager.ActiveProductsIcon,
                InActiveIconSource = StaticImageManager.InActiveProductsIcon,
                Name = "Product details",
                IsActive = true,
            };
            
            var internalDetailsTab = new TabbedMenuModel
            {
                ViewContent = new ProductDetailsInternalView(ProductDetailsInternal)
                {
                    BindingContext = this
                },
                ActiveIconSource = StaticImageManager.ActiveProductsIcon,
                InActiveIconSource = StaticImageManager.InActiveProductsIcon,
                Name = "Product details",
                IsActive = true,
            };

            var documentsTab = new TabbedMenuModel
            {
                ViewContent = new ProductDocumentsView
                {
                    BindingContext = this
                },
                ActiveIconSource = StaticImageManager.ActiveDocumentIcon,
                InActiveIconSource = StaticImageManager.InActiveDocumentIcon,
                Name = "Documents"
            };

            var commentsTab = new TabbedMenuModel
            {
                ViewContent = new ProductCommentsInternalView
                {
                    BindingContext = this
                },
                ActiveIconSource = StaticImageManager.ActiveCommentsIcon,
                InActiveIconSource = StaticImageManager.InActiveCommentsIcon,
                Name = "Comments"
            };

            var rsTab = new TabbedMenuModel
            {
                ViewContent = new ProductRecommendedServicesView
                {
                    BindingContext = this
                },
                ActiveIconSource = StaticImageManager.ActiveServicesIcon,
                InActiveIconSource = StaticImageManager.InActiveServicesIcon,
                Name = "Recommended services list"
            };
            
            var rsTabInternal = new TabbedMenuModel
            {
                ViewContent = new ProductRecommendedServicesInternalView
                {
                    BindingContext = this
                },
                ActiveIconSource = StaticImageManager.ActiveServicesIcon,
                InActiveIconSource = StaticImageManager.InActiveServicesIcon,
                Name = "Recommended services list"
            };
            
            var seTabInternal = new TabbedMenuModel
            {
                ViewContent = new ProductServiceEventsInternalView
                {
                    BindingContext = this
                },
                ActiveIconSource = StaticImageManager.ActiveServiceEventsIcon,
                InActiveIconSource = StaticImageManager.InActiveServiceEventsIcon,
                Name = "Service events list"
            };

            var seTab = new TabbedMenuModel
            {
                ViewContent = new ProductServiceEventsView
                {
                    BindingContext = this
                },
                ActiveIconSource = StaticImageManager.ActiveServiceEventsIcon,
                InActiveIconSource = StaticImageManager.InActiveServiceEventsIcon,
                Name = "Service events list"
            };
            
            var reportedIssuesTab = new TabbedMenuModel
            {
                ViewContent = new ProductReportedIssues()
                {
                    BindingContext = this
                },
                ActiveIconSource = StaticImageManager.ActiveReportIcon,
                InActiveIconSource = StaticImageManager.InActiveReportIcon,
                Name = "Reported Issues"
            };

            if (UserIsInternal)
            {
                menuList.Add(internalDetailsTab);
                menuList.Add(commentsTab);
                menuList.Add(rsTabInternal);
                menuList.Add(seTabInternal);
                
                // The documents tab is hidden from internal users whose item lacks attachment
                // access, even though InitDocumentsInternal still loads the list.
                if (ProductDetailsInternal.HasAttachmentsAccess)
                {
                    menuList.Add(documentsTab);
                }
            }
            else
            {
                menuList.Add(externalDetailsTab);
                menuList.Add(rsTab);
                menuList.Add(seTab);
                menuList.Add(documentsTab);
            }
            
            // Reported issues is added last for both user types, so it is always the final tab.
            menuList.Add(reportedIssuesTab);

            // The finished list is assigned in one step, so the tab control receives all tabs at
            // once.
            ListOfViews = menuList;
        }
        /// <summary>
        /// Fetches the install status dictionary under a loading dialog. A null result shows a
        /// connection warning. Here the success code is compared as the number 2, while the other
        /// responses in this class use the string "2". On failure _statuses stays null, and the
        /// status picker stays unavailable.
        /// </summary>
        private async Task LoadStatuses()
        {
            var statusesOutput = new DictionaryOutput();

            using (_userDialogs.Loading(AppResources.LoadingText))
            {
                statusesOutput = await _dictionaryService.GetDictionary(DictionaryOutput.DictionaryType.INSTALL_STATUS);
            }

            if (statusesOutput == null)
            {
                ShowToast(AppResources.ServerConnectionProblemText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            if (statusesOutput.Code == 2)
            {
                _statuses = statusesOutput.Items;
            }

            else ShowToast(statusesOutput.Description, ToastDRAVEVIO.ToastType.Warning);
        }

        /// <summary>
        /// Opens the status picker only when online and once statuses are cached. Items lists the
        /// display values in dictionary order. The pick returns to ReverseInit as a
        /// SelectListModel.
        /// </summary>
        private async Task ExecuteChangeStatusCommand()
        {
            if (!IsOnline)
            {
                ShowToast(AppResources.CheckInternetText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            if (_statuses == null)
            {
                ShowToast(AppResources.StatusesNotFound, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            await NavigationService.PushPopup<SelectListPopupViewModel>(new SelectListPopupViewModel.SelectListModel
            {
                Items = _statuses.Select(x => x.Value).ToList(),
                Type = "STATUS",
                PopupTitle = "Choose status",
            });
        }

        /// <summary>
        /// Opens a date popup prefilled with the current manufacturing date. The result returns to
        /// ReverseInit as a DateInputNavigationModel and is saved by ChangeManufacturingDate.
        /// </summary>
        private async Task ExecuteChangeManufacturingDateCommand()
        {
            if (!IsOnline)
            {
                ShowToast(AppResources.CheckInternetText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            await NavigationService.PushPopup<DateInputPopupViewModel>(new DateInputNavigationModel
            {
                Title = AppResources.NewManufacturingDateText,
                DateInputType = DateInputType.ManufacturingDate,
                Date = ProductDetailsInternal.ManufacturingDate
            });
        }
        
        /// <summary>
        /// Opens a text popup prefilled with the current customer tag and limited to 100
        /// characters. The result returns to ReverseInit, where its TextInputType routes it to
        /// ChangeCustomerTag.
        /// </summary>
        private async Task ExecuteChangeCustomerTagCommand()
        {
            if (!IsOnline)
            {
                ShowToast(AppResources.CheckInternetText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            await NavigationService.PushPopup<TextInputPopupViewModel>(new TextInputNavigationModel
            {
                Title = AppResources.NewCustomerTagText,
                TextInputType = TextInputType.CustomerTag,
                Text = ProductDetailsInternal.CustomerTag,
                ValidationLength = 100
            });
        }
        
        /// <summary>
        /// Same as the customer tag popup, but for Description with a 250-character limit.
        /// ReverseInit routes the result to ChangeDescription.
        /// </summary>
        private async Task ExecuteChangeDescriptionCommand()
        {
            if (!IsOnline)
            {
                ShowToast(AppResources.CheckInternetText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }
            
            await NavigationService.PushPopup<TextInputPopupViewModel>(new TextInputNavigationModel
            {
                Title = AppResources.NewDescriptionText,
                TextInputType = TextInputType.Description,
                Text = ProductDetailsInternal.Description,
                ValidationLength = 250
            });
        }
        
        private async Task ExecuteViewTechnicalDetailsCommand()
        {
            // Offline, technical details come from TechnicalDetailsList, filled from the draft.
            // Online, the popup is given the installation id to fetch them.
            if (!IsOnline)
            {
                await NavigationService.PushPopup<TechnicalDetailsPopupViewModel>(TechnicalDetailsList);
                return;
            }

            // Online with no installation id loaded yet, the command does nothing.
            if (!string.IsNullOrEmpty(_installationId))
            {
                await NavigationService.PushPopup<TechnicalDetailsPopupViewModel>(_installationId);
            }
        }

        /// <summary>
        /// Internal users need a Cid before the page opens, and the whole internal details object
        /// is passed. External users open the external page with only the installation id.
        /// </summary>
        private async Task AddNewRecommendedService()
        {
            if (UserIsInternal)
            {
                if (string.IsNullOrEmpty(ProductDetailsInternal.Cid))
                {
                    ShowToast(AppResources.CidNotFoundAddingRsNotAvailable, ToastDRAVEVIO.ToastType.Warning);
                    return;
                }

                await NavigationService.NavigateTo<NewRecommendedServiceInternalViewModel>(ProductDetailsInternal);

            }
            else await NavigationService.NavigateTo<NewRecommendedServiceViewModel>(_installationId);
        }

        /// <summary>
        /// Same rule as AddNewRecommendedService: internal users need a Cid and pass the details
        /// object, while external users pass the installation id.
        /// </summary>
        private async Task AddNewServiceEvent()
        {
            if (UserIsInternal)
            {
                if (string.IsNullOrEmpty(ProductDetailsInternal.Cid))
                {
                    ShowToast(AppResources.CidNotFoundAddingSeNotAvailable, ToastDRAVEVIO.ToastType.Warning);
                    return;
                }

                await NavigationService.NavigateTo<NewServiceEventInternalViewModel>(ProductDetailsInternal);

            }
            else await NavigationService.NavigateTo<NewServiceEventViewModel>(_installationId);
        }

        /// <summary>
        /// Opens the comment popup only once an installation id is loaded. Whether the button is
        /// offered is governed by AddCommentVisibility.
        /// </summary>
        private async Task AddNewComment()
        {
            if (!string.IsNullOrEmpty(_installationId))
            {
                await NavigationService.PushPopup<AddCommentInternalPopupViewModel>(_installationId);
            }
        }

        /// <summary>
        /// Uses the given list when one is passed, as draft loading does. Otherwise it fetches the
        /// list by id. A null result keeps whatever Documents held before. Paths of already
        /// downloaded files are then applied from settings.
        /// </summary>
        public async Task InitDocuments(string servisId, IList<Document> documents = null)
        {
            if (documents == null)
            {
                documents = await _productService.GetDocumentsPerProduct(servisId);
            }
            
            if (documents == null) return;
            
            Documents = new ObservableCollection<Document>(documents);

            if (Documents.Count > 0)
            {
                NoDocumentsVisibility = false;
            }

            SetDocumentsPath();
            RaisePropertyChanged(nameof(Documents));
        }
        
        /// <summary>
        /// Fetches installation documents by id unless a list is given. Each DocumentInternal is
        /// copied into a Document with six fields. Path is not copied; SetDocumentsPath fills it
        /// from the downloaded-files map.
        /// </summary>
        public async Task InitDocumentsInternal(string servisId, IList<DocumentInternal> documents = null)
        {
            if (documents == null)
            {
                documents = await _documentService.GetDocumentsPerTypeInternal(servisId, DocumentService.DocumentTypeInternal.Installation);
            }
            
            
            if (documents == null) return;

            var documentsOutput = new List<Document>();

            foreach (var doc in documents)
            {
                documentsOutput.Add(new Document
                {
                    Id = doc.Id,
                    Name = doc.Name,
                    Size = doc.Size,
                    FileCategory = doc.FileCategory,
                    FileCreationDate = doc.FileCreationDate,
                    FileUpdateDate = doc.FileUpdateDate
                });
            }
            
            Documents = new ObservableCollection<Document>(documentsOutput);

            if (Documents.Count > 0)
            {
                NoDocumentsVisibility = false;
            }
            
            SetDocumentsPath();
            RaisePropertyChanged(nameof(Documents));
        }
        
        /// <summary>
        /// Reads the per-user map of downloaded files, keyed by document Id, from settings. It sets
        /// Path on matching documents; ids not in the map keep their current Path. A missing map
        /// leaves everything unchanged.
        /// </summary>
        private void SetDocumentsPath()
        {
            var dictionary = _settingsService.GetData<Dictionary<string, string>>(PrefNames.DownloadedFiles, UserEmail);
            
            if(dictionary == null) return;

            foreach (var document in Documents)
            {
                if (dictionary.ContainsKey(document.Id))
                {
                    document.Path = dictionary[document.Id];
                }
            }
            
            // Rewraps the same items in a new collection so the Documents setter raises a change
            // and bound views pick up the new paths.
            Documents = new ObservableCollection<Document>(Documents);
        }

        /// <summary>
        /// Creates a new paged collection and eagerly loads its first page. Each load requests
        /// PageSize items starting at Count + 1 and stores the reported total. A failed or empty
        /// response returns an empty page and clears IsLoading. For example, with a total of 40 and
        /// 30 loaded, one more page can load, and at 40 OnCanLoadMore turns false.
        /// </summary>
        public async Task InitServiceEventsInternal(string servisId)
        {
            ServiceEventsInternal = new InfiniteScrollCollection<ServiceEventInternal>
            {
                OnLoadMore = async () =>
                {
                    IsLoading = true;
                    
                    // Offset is read from the items already loaded, so it grows as pages are
                    // appended.
                    var offset = ServiceEventsInternal.Count;

                    // load the next page
                    var output = await _productService.GetServiceEventsInternal(UserEmail, servisId, offset + 1, PageSize, "", "");

                    if (output == null || output.Items == null)
                    {
                        IsLoading = false;
                        return new List<ServiceEventInternal>();
                    }

                    // The total is refreshed from every page, so OnCanLoadMore follows the
                    // server's latest count.
                    _totalServiceEvents = output.Total;
                    
                    IsLoading = false;
                    return output.Items;
                },
                OnCanLoadMore = () => ServiceEventsInternal.Count < _totalServiceEvents
            };

            await ServiceEventsInternal.LoadMoreAsync();
            
            if (ServiceEventsInternal != null && ServiceEventsInternal.Count > 0)
            {
                NoServiceEventsVisibility = false;
            }
        }

        /// <summary>
        /// Same paging scheme as InitServiceEventsInternal. It uses _totalRs and passes three empty
        /// filter strings instead of two.
        /// </summary>
        public async Task InitRecommendedServicesInternal(string servisId)
        {
            RecommendedServicesInternal = new InfiniteScrollCollection<RecommendedServiceInternal>
            {
                OnLoadMore = async () =>
                {
                    IsLoading = true;

                    var offset = RecommendedServicesInternal.Count;

                    // load the next page
                    var output = await _productService.GetRecommendedServicesInternal(UserEmail, servisId, offset + 1, PageSize, "", "", "");

                    if (output == null || output.Items == null)
                    {
                        IsLoading = false;
                        return new List<RecommendedServiceInternal>();
                    }

                    _totalRs = output.Total;
                    
                    IsLoading = false;
                    return output.Items;
                },
                OnCanLoadMore = () => RecommendedServicesInternal.Count < _totalRs
            };

            await RecommendedServicesInternal.LoadMoreAsync();
            
            if (RecommendedServicesInternal != null && RecommendedServicesInternal.Count > 0)
            {
                NoServicesVisibility = false;
            }
        }

        /// <summary>
        /// Uses the given list or fetches one. A null result keeps the previous list. The order is
        /// reversed before display, so a fetched list [a, b, c] shows c, b, a.
        /// </summary>
        public async Task InitRecommendedServices(string servisId, IList<RecommendedService> recommendedServices = null)
        {
            if (recommendedServices == null)
            {
                recommendedServices = await _productService.GetRecommendedServicesPerProduct(servisId);
            }

            if (recommendedServices == null) return;
            
            RecommendedServices = new ObservableCollection<RecommendedService>(recommendedServices.Reverse());
            
            if (RecommendedServices.Count > 0)
            {
                NoServicesVisibility = false;
            }
        }
        

        /// <summary>
        /// Uses the given list or fetches by id. A null result keeps the previous list. Unlike
        /// recommended services, the order is kept as received.
        /// </summary>
        private async Task InitServicesEvents(string servisId, IList<ServiceEvent> serviceEvents = null)
        {
            if (serviceEvents == null)
            {
                serviceEvents = await _productService.GetServiceEventsPerProduct(servisId);
            }
            
            if (serviceEvents == null) return;

            ServiceEvents = new ObservableCollection<ServiceEvent>(serviceEvents);
            
            if (ServiceEvents.Count > 0)
            {
                NoServiceEventsVisibility = false;
            }
        }

        /// <summary>
        /// Hides the add-comment button when the response is missing or its Code is not "2",
        /// leaving the previous comments in place. On success it replaces Comments, shows the
        /// button and raises the computed empty-list property.
        /// </summary>
        private async Task InitCommentsInternal()
        {
            var commentsInternalOutput = await _productService.GetCommentsInternal(UserEmail, _installationId);

            if (commentsInternalOutput == null)
            {
                AddCommentVisibility = false;
                return;
            }
            
            if (commentsInternalOutput.Code != "2")
            {
                AddCommentVisibility = false;
                return;
            }

            Comments = new ObservableCollection<Comment>(commentsInternalOutput.Items);

            if (Comments.Count > 0)
            {
                NoCommentsVisibility = false;
            }
            
            AddCommentVisibility = true;
            
            RaisePropertyChanged(nameof(IsEmptyCommentsListByProductVisible));
        }

        /// <summary>
        /// Issues are replaced only on Code "2". The empty-list flag is recomputed both ways, so it
        /// becomes true again if the new list is empty.
        /// </summary>
        private async Task InitIssuesInternal()
        {
            var reportedIssues = await _reportIssueService.GetProductIssuesInternal(UserEmail, _installationId);
            
            if (reportedIssues == null || reportedIssues.Code != "2") return;
            
            Issues = new ObservableCollection<IssueItem>(reportedIssues.Items);

            NoProductIssuesVisibility = Issues.Count == 0;
        }
        
        /// <summary>
        /// Applies a stored IssueOutput with the same Code "2" rule and empty-list flag as the
        /// online loaders, without calling any service.
        /// </summary>
        private async Task InitOfflineIssues(IssueOutput productIssues)
        {
            var reportedIssues = productIssues;

            if (reportedIssues == null || reportedIssues.Code != "2") return;
            
            Issues = new ObservableCollection<IssueItem>(reportedIssues.Items);

            NoProductIssuesVisibility = Issues.Count == 0;
        }

        /// <summary>
        /// External counterpart of InitIssuesInternal, with the same replace-on-"2" rule keyed by
        /// _installationId.
        /// </summary>
        private async Task InitIssues()
        {
            var reportedIssues = await _reportIssueService.GetProductIssues(UserEmail, _installationId);

            if (reportedIssues == null || reportedIssues.Code != "2") return;
            
            Issues = new ObservableCollection<IssueItem>(reportedIssues.Items);

            NoProductIssuesVisibility = Issues.Count == 0;
        }

        /// <summary>
        /// Opens the map picker with no data, as the add command does. The chosen point returns to
        /// ReverseInit, whose LocationInternalModel branch handles it.
        /// </summary>
        private async Task ExecuteChangeProductLocationCommand()
        {
            await NavigationService.NavigateTo<SelectFromMapViewModel>(null);
        }
        
        private async Task ExecuteAddProductLocationCommand()
        {
            await NavigationService.NavigateTo<SelectFromMapViewModel>(null);
        }

        /// <summary>
        /// Internal users open the report page with the internal details object, and external users
        /// with Product. The page sends its navigation model back through Init, which then hides
        /// the add-issue button.
        /// </summary>
        private async Task ExecuteAddIssueCommand()
        {
            if (UserIsInternal)
            {
                await NavigationService.NavigateTo<ReportProductIssueInternalViewModel>(ProductDetailsInternal);
            }
            else
            {
                await NavigationService.NavigateTo<ReportProductIssueViewModel>(Product);
            }
        }

        /// <summary>
        /// Passes the internal details object to the sub-products list, so this command expects the
        /// internal path to have loaded.
        /// </summary>
        private async Task ExecuteViewSubProductsCommand()
        {
            await NavigationService.NavigateTo<SubProductsListViewModel>(ProductDetailsInternal);
        }
    }
}
