/*
 * Shows an internal user's favorite sites and favorite products in two tabs, and lets the user
 * toggle favorites and save or remove offline copies of each item. Init builds the tabs and starts
 * both list loads. Each load fetches favorites from the server and marks items as downloaded by
 * matching them against lists kept in SettingsService under the user's email. The download
 * commands fetch details, store draft records through SettingsService, then reload the lists. The
 * delete commands remove those records after a confirmation prompt, then reload the lists.
 */
using Acr.UserDialogs;
using altavel.Data;
using altavel.Helpers;
using altavel.Models;
using altavel.Models.Api.Base;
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
using altavel.Views.Favorites.Internal.TabbedFavorites;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace altavel.ViewModels.Favorites.Internal
{
    /// <summary>
    /// Both tab views bind to this one instance, so the collections and flags below feed both tabs
    /// at once.
    /// </summary>
    public class FavoritesInternalViewModel : TabbedViewModel
    {
        private readonly ISiteService _siteService;
        private readonly IProductService _productService;
        private readonly IUserDialogs _userDialogs;
        private readonly IReportProductIssueService _reportIssueService;

        /// <summary>
        /// Each collection is replaced as a whole on every reload rather than edited in place, so
        /// bindings pick up the new instance through SetProperty.
        /// </summary>
        private ObservableCollection<FavoritesSiteListItemInternal> _favoriteSites;
        private ObservableCollection<ProductListItemInternal> _favoriteProducts;

        /// <summary>
        /// Bound flags that show the empty-list placeholder for each tab; they are set to true on
        /// an empty result and on a failed fetch.
        /// </summary>
        private bool _noSitesVisibility;
        private bool _noProductsVisibility;

        /// <summary>
        /// Bound to list selection; the setters below navigate away and clear the selection.
        /// </summary>
        private FavoritesSiteListItemInternal _selectedFavoriteSite;
        private ProductListItemInternal _selectedFavoriteProduct;

        public FavoritesInternalViewModel(INavigationService navigationService, ISettingsService settingsService, IUserDialogs userDialogs,
     IDocumentService documentService, IUserService userService, IDownloadService downloadService, ISiteService siteService,
     IProductService productService, IPermissionService permissionService, IReportProductIssueService reportProductIssueService)
             : base(navigationService, settingsService, userDialogs, documentService, userService, downloadService, permissionService)
        {
            _siteService = siteService;
            _productService = productService;
            _userDialogs = userDialogs;
            _reportIssueService = reportProductIssueService;
        }

        /// <summary>
        /// Tabs are created before the loads start. The two load tasks are not awaited, so both run
        /// at the same time and Init returns before either list is filled.
        /// </summary>
        public override void Init(object data)
        {
            base.Init(data);
            CreateTabs();
            InitFavoriteSites();
            InitFavoriteProducts();
        }

        /// <summary>
        /// Rebuilds FavoriteSites from the server's favorites, then flags the ones whose ServisId
        /// appears in the cached offline site list. A null response, or one with null Items, leaves
        /// the current collection untouched and shows the placeholder.
        /// </summary>
        private async Task InitFavoriteSites()
        {
            // This placeholder instance is always replaced by the awaited result below.
            FavoritesSitesInternalOutput favItems = new FavoritesSitesInternalOutput();

            // The loading dialog covers only the network call; the settings read and list building
            // happen after it closes.
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {

                favItems = await _siteService.GetFavoritesInternal(this.UserEmail);

            }

            // The offline site list is read even when the fetch fails, though it is only used on
            // success.
            var sites = SettingsService.GetData<List<SitesListViewModel.SiteListItem>>(PrefNames.SiteInternalOffline, this.UserEmail);

            if (favItems != null && favItems.Items != null)
            {
                var favSites = new ObservableCollection<FavoritesSiteListItemInternal>(favItems.Items.Select(x => new FavoritesSiteListItemInternal(x, true)));

                if (sites != null)
                {
                    foreach (var site in sites)
                    {
                        // Matching uses the favorite's ServisId against the cached item's
                        // ServisID. A cached site that is not among the favorites is skipped.
                        var favSite = favSites.FirstOrDefault(siteItem => siteItem.Site.ServisId == site.Site.ServisID);

                        if (favSite != null)
                        {
                            favSite.IsDownloaded = true;
                        }
                    }
                }

                // Only assigned when the response had Items, so an empty Items list gives an empty
                // collection and sets NoSitesVisibility to true.
                FavoriteSites = new ObservableCollection<FavoritesSiteListItemInternal>(favSites);

                if (FavoriteSites.Count != 0)
                {
                    NoSitesVisibility = false;
                }

                else
                {
                    NoSitesVisibility = true;
                }
            }

            else
            {
                // Any null result is reported as a connection problem, whatever the actual cause.
                ShowToast(AppResources.CheckInternetText, Controls.ToastDRAVEVIO.ToastType.Warning);
                NoSitesVisibility = true;
            }


        }

        /// <summary>
        /// Saves one favorite site for offline use. It fetches details and stats, stores them as a
        /// SiteDraftDetails under the site's ServisId, and adds an entry to the offline site list
        /// that InitFavoriteSites reads to set IsDownloaded.
        /// </summary>
        private async Task ExecuteDownloadInternalSiteCommand(FavoritesSiteListItemInternal siteItem)
        {
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                // Both requests run in sequence inside the loading dialog, and stats are fetched
                // even when details later turn out to be missing.
                var resultDetails = await _siteService.GetSiteDetailsInternal(siteItem.Site.ServisId, this.UserEmail);
                var sitestats = await _siteService.GetSiteStatsInternal(siteItem.Site.ServisId, this.UserEmail);

                if (resultDetails == null)
                {
                    ShowToast(AppResources.SiteDetailsNotAvailableText, Controls.ToastDRAVEVIO.ToastType.Error);
                    return;
                }

                // A response with a null Item ends the command silently, with no toast and no
                // state change.
                var siteDetails = resultDetails.Item;

                if (siteDetails == null)
                {
                    return;
                }

                // Copies the internal details onto the shared SiteDetails model field by field;
                // fields not listed keep their defaults.
                altavel.Models.Api.Site.Output.SiteDetailsOutput.SiteDetails siteDetailsModel = new Models.Api.Site.Output.SiteDetailsOutput.SiteDetails
                {
                    SiteName = siteDetails.Name,
                    Longitude = siteDetails.Longitude,
                    Latitude = siteDetails.Latitude,
                    City = siteDetails.CityName,
                    SiteAddress = siteDetails.Address,
                    OperatorAdress = siteDetails.OperatorAddress,
                    OperatorName = siteDetails.OperatorName,
                    OperatorGuid = siteDetails.OperatorGuid,
                    OperatorHeadquarterGuid = siteDetails.OperatorHeadquaterGuid,
                    OwnerName = siteDetails.OwnerName,
                    OwnerGuid = siteDetails.OwnerGuid,
                    OwnerHeadquarterGuid = siteDetails.OwnerHeadquaterGuid,
                    OwnerAdress = siteDetails.OwnerAddress,
                    ServisID = siteDetails.ServisSiteId,
                    Region = siteDetails.Region,
                    CountryCode = siteDetails.CountryCode,
                    Country = siteDetails.CountryName,
                    ZipCode = siteDetails.ZipCode
                };

                if (siteDetailsModel == null) return;

                var siteDetailsDraft = new SiteDraftDetails()
                {
                    SiteDetails = siteDetailsModel,
                    StatisticsDraftSite = sitestats
                };

                // Stored under the site's own ServisId as key.
                // ExecuteDeleteDownloadedInternalSiteCommand reads and deletes from the same key.
                SettingsService.UpdateArray(siteDetailsDraft, this.UserEmail, siteItem.Site.ServisId);

                siteItem.IsDownloaded = true;

                // siteItem must be a member of FavoriteSites, since the lookup is by reference.
                // Reassigning the slot raises a collection Replace so the row re-renders with the
                // new IsDownloaded value.
                var favSite = FavoriteSites.FirstOrDefault(site => site == siteItem);
                var indexOf = FavoriteSites.IndexOf(favSite);
                FavoriteSites[indexOf] = siteItem;

                // Only ServisID, name, city, address and IsApproved are filled in; this is the
                // record InitFavoriteSites matches on by ServisID.
                var siteListItem = new SitesListViewModel.SiteListItemInternal(new NearbySitesInternalOutput.SiteModelInternal { ServisID = siteItem.Site.ServisId, SiteName = siteItem.Site.Name, City = siteItem.Site.CityLocalName, SiteAddress = siteItem.Site.Address, IsApproved = true }, true, true);

                SettingsService.UpdateArray(siteListItem, this.UserEmail, PrefNames.SiteInternalOffline);
                                
                // Not awaited, so the toast below appears while the list is still reloading from
                // the server.
                InitFavoriteSites();

                ShowToast(AppResources.SiteHasBeenSavedText, Controls.ToastDRAVEVIO.ToastType.Info);
            }

        }

        /// <summary>
        /// After confirmation, removes both records written by ExecuteDownloadInternalSiteCommand:
        /// the per-site draft keyed by ServisId and the entry in the offline site list. It then
        /// clears the item's downloaded flag and reloads.
        /// </summary>
        public async Task ExecuteDeleteDownloadedInternalSiteCommand(FavoritesSiteListItemInternal siteInfo)
        {
            // The prompt text joins the localized phrases with the site name between them;
            // declining does nothing.
            if (await _userDialogs.ConfirmAsync(AppResources.AreYouSureYouWantToRemoveText + " " + siteInfo.Site.Name + " " + AppResources.FromTheSavedListText, AppResources.ConfirmText, AppResources.YesText, AppResources.NoText))
            {
                using (_userDialogs.Loading(AppResources.PleaseWaitText))
                {
                    // Takes the first draft stored under this site's key, which holds the
                    // SiteDraftDetails saved on download.
                    var draftItem = SettingsService.GetData<List<SiteDraftDetails>>(siteInfo.Site.ServisId, this.UserEmail).FirstOrDefault();

                    SettingsService.DeleteDraftFromArray(draftItem, this.UserEmail, siteInfo.Site.ServisId);
                    // Rebuilt from the favorite's fields to identify the entry in the offline site
                    // list. Unlike the download path, IsApproved is not set here.
                    var model = new NearbySitesInternalOutput.SiteModelInternal { ServisID = siteInfo.Site.ServisId, SiteName = siteInfo.Site.Name, City = siteInfo.Site.CityLocalName, SiteAddress = siteInfo.Site.Address };
                    var siteListItemInternal = new SitesListViewModel.SiteListItemInternal(model, true, true);
                    await Task.Delay(500);
                    SettingsService.DeleteDraftFromArray(siteListItemInternal, this.UserEmail, PrefNames.SiteInternalOffline);
                    // As in the download path, siteInfo must be in FavoriteSites for the index
                    // replacement to raise a Replace change.
                    siteInfo.IsDownloaded = false;
                    var site = FavoriteSites.FirstOrDefault(site => site == siteInfo);
                    var index = FavoriteSites.IndexOf(site);
                    FavoriteSites[index] = siteInfo;

                    // Not awaited; the list reloads from the server after the toast is shown.
                    InitFavoriteSites();

                    ShowToast(AppResources.SiteHasBeenDeletedFromTheSavedText, Controls.ToastDRAVEVIO.ToastType.Info);
                }
            }
        }

        /// <summary>
        /// Rebuilds FavoriteProducts from the server and flags the favorites that have a stored
        /// ProductDraftDetails. It is awaited by the product commands, so their toasts appear after
        /// the list is rebuilt.
        /// </summary>
        private async Task InitFavoriteProducts()
        {
            FavoritesProductsInternalOutput favItems = new FavoritesProductsInternalOutput();

            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {

                favItems = await _productService.GetFavoritesInternal(this.UserEmail);

            }

            if (favItems != null && favItems.Items != null)
            {

                // The projection is lazy and is enumerated once, when favProd is built below.
                var favProducts = favItems.Items.Select(x => new ProductListItemInternal(x, true));

                // Unlike the site load, the offline list is read only after a successful fetch.
                var products = SettingsService.GetData<List<ProductDraftDetails>>(PrefNames.ProductInternalOffline, this.UserEmail);

                var favProd = new ObservableCollection<ProductListItemInternal>(favProducts);
                if (products != null)
                {
                    foreach (var product in products)
                    {
                        // A favorite's ServisId is matched against the InstallationId of each
                        // stored product's details.
                        var favoriteProduct = favProd.FirstOrDefault(productItem => productItem.Product.ServisId == product.ProductDetails.Item.InstallationId);

                        if (favoriteProduct != null)
                        {
                            // The flag is set both on the wrapper and on the underlying product
                            // model, since bindings may read either.
                            favoriteProduct.Product.IsDownloaded = true;
                            favoriteProduct.IsDownloaded = true;
                        }
                    }
                }

                FavoriteProducts = new ObservableCollection<ProductListItemInternal>(favProd);

                if (FavoriteProducts.Count != 0)
                {
                    NoProductsVisibility = false;
                }

                else
                {
                    NoProductsVisibility = true;
                }
            }

            else
            {
                // A failed product fetch shows a generic error toast rather than the connection
                // warning used for sites.
                ShowToast(AppResources.SmthWentWrongText, Controls.ToastDRAVEVIO.ToastType.Warning);
                NoProductsVisibility = true;
            }
        }

        #region commands
        /// <summary>
        /// Treats the item's IsFavorite as the wanted state: false removes the site from favorites,
        /// true adds it. The flag must therefore already hold the new value when the command runs.
        /// </summary>
        async Task ExecuteAddDeleteSiteToFavoritesInternalCommand(FavoritesSiteListItemInternal favoriteSite)
        {
            Response response = new Response();

            if (!favoriteSite.IsFavorite)
            {
                response = await _siteService.DeleteSiteFromFavoritesInternal(favoriteSite.Site.ServisId, this.UserEmail);
            }

            else
            {
                response = await _siteService.AddSiteToFavoritesInternal(favoriteSite.Site.ServisId, this.UserEmail);
            }

            // Any code other than "2" shows the server's description as a warning. The event below
            // is sent in every case.
            if (response.Code != "2")
            {
                ShowToast(response.Description, Controls.ToastDRAVEVIO.ToastType.Warning);
            }

            SendEvent("ExecuteAddDeleteSiteToFavoritesInternalCommand");

        }

        /// <summary>
        /// Same toggle rule as for sites: IsFavorite false removes the product from favorites, true
        /// adds it.
        /// </summary>
        async Task ExecuteAddDeleteProductToFavoritesInternalCommand(ProductListItemInternal favoriteProduct)
        {
            Response response = new Response();

            if (!favoriteProduct.IsFavorite)
            {
                response = await _productService.DeleteProductFromFavoritesInternal(favoriteProduct.Product.ServisId, this.UserEmail);
            }

            else
            {
                response = await _productService.AddProductToFavoritesInternal(favoriteProduct.Product.ServisId, this.UserEmail);
            }

            if (response.Code != "2")
            {
                ShowToast(response.Description, Controls.ToastDRAVEVIO.ToastType.Warning);
            }

            SendEvent("ExecuteAddDeleteProductToFavoritesInternalCommand");
        }

        /// <summary>
        /// Builds one ProductDraftDetails from details, comments, technical details and issues with
        /// their details, and stores it in the offline product list. If the product's site has no
        /// stored draft yet, it also fetches and stores that site so the product has its site data
        /// too.
        /// </summary>
        private async Task ExecuteDownloadProductInternalCommand(ProductListItemInternal productItem)
        {
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                var product = await _productService.GetProductDetailsInternal(productItem.Product.ServisId, this.UserEmail);                

                // Only missing details abort with a toast; the later calls for comments, technical
                // details and issues are not checked for null.
                if (product == null || product.Item == null)
                {
                    ShowToast(AppResources.ProductDetailsNotAvailableText, Controls.ToastDRAVEVIO.ToastType.Error);
                    return;
                }

                // Fills the readable status name from the status code before the record is stored,
                // so the stored copy already carries it.
                product.Item.StatusName = StatusHelpers.GetStatusFullname(product.Item.Status);

                var productComment = await _productService.GetCommentsInternal(this.UserEmail, productItem.Product.ServisId);

                IList<TechnicalDetailsOutput.TechnicalDetails> technicalDetailsList = await _productService.GetTechnicalDetails(productItem.Product.ServisId);

                var productIssues = await _reportIssueService.GetProductIssuesInternal(this.UserEmail, productItem.Product.ServisId);

                // Fetches the details for each issue one request at a time and attaches them to
                // the issue, so the cost grows with the issue count.
                if (productIssues?.Items != null)
                {
                    foreach (var issueItem in productIssues.Items)
                    {
                        var details = await _reportIssueService.GetIssueDetailsInternal(this.UserEmail, issueItem.Id);
                        issueItem.IssueDetails = details;
                    }
                }

                var productDraftData = new ProductDraftDetails
                {
                    SiteServisId = product.Item.SiteId,
                    ProductDetails = product,
                    ProductComments = productComment,
                    TechnicalDetails = technicalDetailsList,
                    ProductIssues = productIssues
                };

                // Written before the site lookup, so the product stays saved even when the site
                // step below returns early.
                SettingsService.UpdateOfflineProductsArrayInternal(productDraftData, this.UserEmail, PrefNames.ProductInternalOffline, altavel.Services.Implementations.SettingsService.Action.ADD);

                productItem.IsDownloaded = true;
                productItem.Product.IsDownloaded = true;

                // Site drafts are keyed by the site's id, the same key
                // ExecuteDownloadInternalSiteCommand uses. A list that is present and non-empty
                // means the site is already saved, and the fetch is skipped.
                var siteDetailsDrafts = SettingsService.GetData<List<SiteDraftDetails>>(product.Item.SiteId, this.UserEmail);

                if (siteDetailsDrafts == null || siteDetailsDrafts.Count == 0)
                {
                    var resultDetails = await _siteService.GetSiteDetailsInternal(product.Item.SiteId, this.UserEmail);

                    var sitestats = await _siteService.GetSiteStatsInternal(product.Item.SiteId, this.UserEmail);

                    var siteDetails = resultDetails?.Item;
                    if (siteDetails == null)
                    {
                        // Returning here skips both the list reload and the saved toast, although
                        // the product draft and its flags are already stored.
                        return;
                    }

                    altavel.Models.Api.Site.Output.SiteDetailsOutput.SiteDetails siteDetailsModel = new Models.Api.Site.Output.SiteDetailsOutput.SiteDetails
                    {
                        SiteName = siteDetails.Name,
                        Longitude = siteDetails.Longitude,
                        Latitude = siteDetails.Latitude,
                        City = siteDetails.CityName,
                        SiteAddress = siteDetails.Address,
                        OperatorAdress = siteDetails.OperatorAddress,
                        OperatorName = siteDetails.OperatorName,
                        OperatorGuid = siteDetails.OperatorGuid,
                        OperatorHeadquarterGuid = siteDetails.OperatorHeadquaterGuid,
                        OwnerName = siteDetails.OwnerName,
                        OwnerGuid = siteDetails.OwnerGuid,
                        OwnerHeadquarterGuid = siteDetails.OwnerHeadquaterGuid,
                        OwnerAdress = siteDetails.OwnerAddress,
                        ServisID = siteDetails.ServisSiteId,
                        Region = siteDetails.Region,
                        CountryCode = siteDetails.CountryCode,
                        Country = siteDetails.CountryName,
                        ZipCode = siteDetails.ZipCode
                    };

                    if (siteDetailsModel == null) return;

                    var siteDetailsDraft = new SiteDraftDetails()
                    {
                        SiteDetails = siteDetailsModel,
                        StatisticsDraftSite = sitestats
                    };

                    // Fills only address, name, IsApproved and ServisID for the offline site list;
                    // city is left unset here.
                    var output = new NearbySitesInternalOutput.SiteModelInternal { SiteAddress = resultDetails.Item.Address, SiteName = resultDetails.Item.Name, IsApproved = true, ServisID = product.Item.SiteId };
                    var siteListItem = new SitesListViewModel.SiteListItemInternal(output, false, true);

                    // Both writes are posted to the main thread and run later, so the
                    // InitFavoriteProducts call below may start before they are stored.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SettingsService.UpdateArray(siteDetailsDraft, this.UserEmail, product.Item.SiteId);
                    });
                    
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SettingsService.UpdateArray(siteListItem, this.UserEmail, PrefNames.SiteInternalOffline);
                    });
                }

                // Awaited, so the saved toast follows the rebuilt list.
                await this.InitFavoriteProducts();

                ShowToast(AppResources.ProductHasBeenSavedText, Controls.ToastDRAVEVIO.ToastType.Info);
            }
        }

        /// <summary>
        /// After confirmation, removes the stored product draft that matches by Cid, clears both
        /// downloaded flags and reloads the list. The site draft saved alongside the product is
        /// left in place.
        /// </summary>
        public async Task ExecuteDeleteDownloadedInternalProductCommand(ProductListItemInternal productInfo)
        {
            if (await _userDialogs.ConfirmAsync(AppResources.AreYouSureYouWantToRemoveText + " " + productInfo.Product.ProductName + " " + AppResources.FromTheSavedListText, AppResources.ConfirmText, AppResources.YesText, AppResources.NoText))
            {
                using (_userDialogs.Loading(AppResources.DeletingProductFromDeviceText))
                {
                    // Assumes the offline product list already exists, because the Where below
                    // runs on it without a null check.
                    var products = SettingsService.GetData<List<ProductDraftDetails>>(PrefNames.ProductInternalOffline, this.UserEmail);

                    // Matching here is by Cid, while InitFavoriteProducts links drafts to
                    // favorites by ServisId and InstallationId.
                    var draftItem = products.Where(item => item.ProductDetails.Item.Cid == productInfo.Product.Cid).FirstOrDefault();
                    await Task.Delay(500);
                    SettingsService.DeleteProductDraftFromArray(draftItem, this.UserEmail, PrefNames.ProductInternalOffline);
                    productInfo.IsDownloaded = false;
                    productInfo.Product.IsDownloaded = false;
                    // productInfo must be in FavoriteProducts for the index replacement to raise a
                    // Replace change.
                    var product = FavoriteProducts.FirstOrDefault(prod => prod == productInfo);
                    var index = FavoriteProducts.IndexOf(product);
                    FavoriteProducts[index] = productInfo;

                    await this.InitFavoriteProducts();
                    
                    ShowToast(AppResources.ProductHasBeenDeletedText, Controls.ToastDRAVEVIO.ToastType.Info);
                }
            }
        }
        #endregion

        #region helpers
        /// <summary>
        /// Both tab views get this view model as BindingContext. The sites tab is listed first and
        /// is the only one marked active, matching the initial analytics screen name.
        /// </summary>
        public void CreateTabs()
        {
            var tabs = new List<TabbedMenuModel>();
            var favSites = new TabbedMenuModel
            {
                ViewContent = new FavoriteSitesInternalView
                {
                    BindingContext = this
                },
                ActiveIconSource = StaticImageManager.Site,
                InActiveIconSource = StaticImageManager.Site_white,
                Name = "Favorite sites",
                IsActive = true
            };
            var favProducts = new TabbedMenuModel
            {
                ViewContent = new FavoriteProductsInternalView
                {
                    BindingContext = this
                },
                ActiveIconSource = StaticImageManager.ActiveProductsIcon,
                InActiveIconSource = StaticImageManager.InActiveProductsIcon,
                Name = "Favorite products"
            };
            tabs.Add(favSites);
            tabs.Add(favProducts);
            ListOfViews = tabs;

            // The analytics screen name is set on the main thread, and it runs after CreateTabs
            // returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                ScreenNameAnalytics = "Favorite sites";
            });
        }
        #endregion

        #region getters and setters
        /// <summary>
        /// Selecting a site navigates to its details by ServisId and then resets the selection to
        /// null. The reset lets the same row be tapped again, and the nested set returns early on
        /// null.
        /// </summary>
        public FavoritesSiteListItemInternal SelectedFavoriteSite
        {
            get { return _selectedFavoriteSite; }
            set
            {
                SetProperty(ref _selectedFavoriteSite, value);

                if (value == null)
                {
                    return;
                }

                NavigationService.NavigateTo<SiteDetailsViewModel>(_selectedFavoriteSite.Site.ServisId, true);

                SelectedFavoriteSite = null;
            }
        }

        /// <summary>
        /// Works like SelectedFavoriteSite: it navigates to the product's details by ServisId, then
        /// clears the selection.
        /// </summary>
        public ProductListItemInternal FavoriteProductSelected
        {
            get { return _selectedFavoriteProduct; }
            set
            {
                SetProperty(ref _selectedFavoriteProduct, value);

                if (value == null)
                {
                    return;
                }

                NavigationService.NavigateTo<ProductDetailsViewModel>(_selectedFavoriteProduct.Product.ServisId, true);

                FavoriteProductSelected = null;
            }
        }

        /// <summary>
        /// Bound to the empty-state placeholder of the sites tab.
        /// </summary>
        public bool NoSitesVisibility
        {
            get { return _noSitesVisibility; }
            set
            {
                SetProperty(ref _noSitesVisibility, value);
            }
        }

        /// <summary>
        /// Bound to the empty-state placeholder of the products tab.
        /// </summary>
        public bool NoProductsVisibility
        {
            get { return _noProductsVisibility; }
            set
            {
                SetProperty(ref _noProductsVisibility, value);
            }
        }

        /// <summary>
        /// Replaced by InitFavoriteSites on each successful load; the row replacements in the site
        /// commands act on whichever instance is current.
        /// </summary>
        public ObservableCollection<FavoritesSiteListItemInternal> FavoriteSites
        {
            get
            {
                return _favoriteSites;
            }
            set
            {
                SetProperty(ref _favoriteSites, value);
            }
        }

        /// <summary>
        /// Replaced by InitFavoriteProducts on each successful load.
        /// </summary>
        public ObservableCollection<ProductListItemInternal> FavoriteProducts
        {
            get
            {
                return _favoriteProducts;
            }
            set
            {
                SetProperty(ref _favoriteProducts, value);
            }
        }

        /// <summary>
        /// Each of these getters returns a new Command wrapping an async lambda, so the caller does
        /// not await the work, and exceptions surface only inside that lambda.
        /// </summary>
        public Command<FavoritesSiteListItemInternal> AddDeleteSiteToFavoritesInternalCommand
        {
            get
            {
                return new Command<FavoritesSiteListItemInternal>(async siteItem => await ExecuteAddDeleteSiteToFavoritesInternalCommand(siteItem));
            }
        }

        public Command<ProductListItemInternal> AddDeleteProductToFavoritesInternalCommand
        {
            get
            {
                return new Command<ProductListItemInternal>(async productItem => await ExecuteAddDeleteProductToFavoritesInternalCommand(productItem));
            }
        }

        /// <summary>
        /// Passes the tapped row to the site download command; the row's IsDownloaded is updated in
        /// place.
        /// </summary>
        public Command<FavoritesSiteListItemInternal> DownloadInternalSiteCommand
        {
            get
            {
                return new Command<FavoritesSiteListItemInternal>(async siteInfo => await ExecuteDownloadInternalSiteCommand(siteInfo));
            }
        }
        /// <summary>
        /// Passes the tapped row to the product download command.
        /// </summary>
        public Command<ProductListItemInternal> DownloadProductInternalCommand
        {
            get
            {
                return new Command<ProductListItemInternal>(async productInfo => await ExecuteDownloadProductInternalCommand(productInfo));
            }
        }
        /// <summary>
        /// Passes the tapped row to the product removal command.
        /// </summary>
        public Command<ProductListItemInternal> DeleteDownloadedInternalProductCommand
        {
            get
            {
                return new Command<ProductListItemInternal>(async productInfo => await ExecuteDeleteDownloadedInternalProductCommand(productInfo));
            }
        }
        /// <summary>
        /// Passes the tapped row to the site removal command.
        /// </summary>
        public Command<FavoritesSiteListItemInternal> DeleteDownloadedInternalSiteCommand
        {
            get
            {
                return new Command<FavoritesSiteListItemInternal>(async siteInfo => await ExecuteDeleteDownloadedInternalSiteCommand(siteInfo));
            }
        }

        #endregion

        /// <summary>
        /// Wraps a favorite site from the API with the IsFavorite and IsDownloaded flags the list
        /// rows bind to. The properties raise no change notification, so a row re-renders only when
        /// the collection slot is replaced or rebuilt.
        /// </summary>
        public class FavoritesSiteListItemInternal
        {
            public FavoritesSiteListItemInternal(FavoritesSitesInternalOutput.FavoriteSiteInternal site, bool isFavorite, bool isDownloaded = false)
            {
                IsFavorite = isFavorite;
                Site = site;
                IsDownloaded = isDownloaded;
            }

            public bool IsFavorite { get; set; }
            public FavoritesSitesInternalOutput.FavoriteSiteInternal Site { get; set; }
            public bool IsDownloaded { get; set; }
        }

        /// <summary>
        /// Wraps a favorite product with list-row flags. IsDownloaded here is kept separate from
        /// Product.IsDownloaded, and the commands set both.
        /// </summary>
        public class ProductListItemInternal
        {
            public ProductListItemInternal(FavoritesProductsInternalOutput.FavoriteProductInternal product, bool isFavorite, bool isDownloaded = false)
            {
                IsFavorite = isFavorite;
                Product = product;
                IsDownloaded = isDownloaded;
            }

            public bool IsFavorite { get; set; }
            public FavoritesProductsInternalOutput.FavoriteProductInternal Product { get; set; }
            public bool IsDownloaded { get; set; }
        }
    }
}
