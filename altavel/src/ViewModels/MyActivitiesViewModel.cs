/*
 * Shows the user's pending registrations in two tabs, registered sites and registered products.
 * The constructor schedules work on the main thread that builds the tab views and then loads
 * sites, then products, under one loading dialog. Sites are fetched in a single call, filtered,
 * sorted by status code and given readable status names. Products arrive in pages of 15 through an
 * InfiniteScrollCollection whose callbacks track the total reported by the server. Empty-state
 * flags tell each tab when it has nothing to show.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using altavel.Data;
using altavel.Models;
using altavel.Models.Api.Product.Output;
using altavel.Models.Api.Site.Output;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using altavel.Views.TabbedActivities;
using Xamarin.Forms;
using Xamarin.Forms.Extended;

namespace altavel.ViewModels
{
    public class MyActivitiesViewModel : BasePageViewModel
    {
        private readonly IProductService _productService;
        private readonly ISiteService _siteService;
        private readonly IUserDialogs _userDialogs;

        public List<SiteModel> SiteList;

        private InfiniteScrollCollection<RegisteredProductsOutput.RegisteredProduct> _registeredProducts;
        private ObservableCollection<RegisteredSitesOutput.RegisteredSite> _registeredSites;
        private List<TabbedMenuModel> _listOfViews;
        private bool _noSitesVisibility;
        private bool _noProductsVisiblity;
        /// <summary>
        /// Page size sent with each product request, and also used to work out which page to ask
        /// for next.
        /// </summary>
        private readonly int _pageSize = 15;
        /// <summary>
        /// Total product count reported by the last page that loaded; OnCanLoadMore compares the
        /// loaded count against it.
        /// </summary>
        private int _totalItems;

        private bool _isLoading;

        public MyActivitiesViewModel(INavigationService navigationService,
             ISettingsService settingsService,
             IProductService productService,
             ISiteService siteService,
             IUserDialogs userDialogs) : base(navigationService, settingsService)
        {
            _productService = productService;
            _siteService = siteService;
            _userDialogs = userDialogs;
            ScreenNameAnalytics = "Pending registrations";
            AppBarText = AppResources.PendingRegistrationsText;

            NoSitesVisibility = false;
            NoProductsVisibility = false;

            // Runs after the constructor returns. Sites finish loading before products start, and
            // the dialog stays up until both are done.
            Device.BeginInvokeOnMainThread(async () =>
            {
                GenerateViews();
                using (_userDialogs.Loading(AppResources.LoadingText))
                {
                    await InitSites();
                    await InitProducts();
                }
            });
        }
        /// <summary>
        /// Generate the views for the apge
        /// </summary>
        public void GenerateViews()
        {
            List<TabbedMenuModel> list = new List<TabbedMenuModel>();
            //Create the model to send into the view
            TabbedMenuModel siteType = new TabbedMenuModel()
            {
                ViewContent = new UserSitesActivity(),
                ActiveIconSource = StaticImageManager.ActiveSiteIcon,
                InActiveIconSource = StaticImageManager.InActiveSiteIcon,
                Name = "Sites",
                IsActive = true
            };

            TabbedMenuModel productType = new TabbedMenuModel()
            {
                ViewContent = new UserProductsActivity(),
                ActiveIconSource = StaticImageManager.ActiveProductsIcon,
                InActiveIconSource = StaticImageManager.InActiveProductsIcon,
                Name = "Products",
            };
            // The order of the list sets the tab order: sites first, marked active, then products.
            list.Add(siteType);
            list.Add(productType);

            ListOfViews = list;

        }

        /// <summary>
        /// Get user registered products page by page
        /// </summary>
        public async Task InitProducts()
        {
            RegisteredProducts = new InfiniteScrollCollection<RegisteredProductsOutput.RegisteredProduct>
            {
                OnLoadMore = async () =>
                {
                    IsLoading = true;
                    // Pages are numbered from 1, so with 30 items loaded, 30 / 15 = 2 and page 3
                    // is requested; with none loaded, page 1 is requested.
                    var page = RegisteredProducts.Count / _pageSize;
                    RegisteredProductsOutput data = await _productService.GetRegisteredProducts((page + 1).ToString(),_pageSize.ToString());
                    // A failed call adds no items and leaves _totalItems as it was.
                    if(data == null)
                    {
                        IsLoading = false;
                        return new List<RegisteredProductsOutput.RegisteredProduct>();
                    }
                    _totalItems = data.Total;
                    IsLoading = false;
                    return data.Items;
                },
                OnCanLoadMore = () => RegisteredProducts.Count < _totalItems
            };
            // The first page is requested here directly rather than waiting for the list to ask
            // for it.
            await RegisteredProducts.LoadMoreAsync();
            // The empty-state flag is checked only after this first page; later pages never change
            // it.
            if (RegisteredProducts==null || RegisteredProducts.Count == 0)
            {
                NoProductsVisibility = true;
            }
        }



        /// <summary>
        /// Get user registered sites
        /// </summary>
        public async Task InitSites()
        {
            IList<RegisteredSitesOutput.RegisteredSite> result = await _siteService.GetRegisteredSitesPerUser();
            if (result == null || result.Count == 0)
            {
                // An empty result means no connection when offline and no registered sites when
                // online. Either way, RegisteredSites keeps its previous value.
                if (!IsOnline)
                {
                    ShowToast(AppResources.CheckInternetText, Controls.ToastDRAVEVIO.ToastType.Warning);
                }
                else
                {
                    NoSitesVisibility = true;
                }
                return;
            }

            // Sites with no status are dropped. Sorting uses the raw codes before mapping, so for
            // example REJ, PEN, INV and APR come out in that order.
            var registeredSiteRequest = result.Where(x => x.Status != null)
                .OrderByDescending(x => x.Status)
                .ToList();

            foreach (var request in registeredSiteRequest)
            {
                // The readable name overwrites the code on the site object itself, so the raw code
                // is gone after this loop.
                request.Status = MapStatus(request.Status);
            }
            RegisteredSites = new ObservableCollection<RegisteredSitesOutput.RegisteredSite>(registeredSiteRequest);
        }

        /// <summary>
        /// Map status
        /// </summary>
        private string MapStatus(string status)
        {
            // Codes are matched exactly, and any other value, including lower case, becomes
            // Unknown.
            switch (status)
            {
                case "PEN":
                    return "Pending";
                case "INV":
                    return "Invalid";
                case "REJ":
                    return "Rejected";
                case "APR":
                    return "Approved";
                default:
                    return "Unknown";
            }
        }

        #region DataBinding Properties

        public List<TabbedMenuModel> ListOfViews
        {
            get { return _listOfViews; }
            set { SetProperty(ref _listOfViews, value); }
        }
        public bool NoSitesVisibility
        {
            get { return _noSitesVisibility; }
            set { SetProperty(ref _noSitesVisibility, value); }
        }

        public bool NoProductsVisibility
        {
            get { return _noProductsVisiblity; }
            set { SetProperty(ref _noProductsVisiblity, value); }
        }

        public InfiniteScrollCollection<RegisteredProductsOutput.RegisteredProduct> RegisteredProducts
        {
            get { return _registeredProducts; }
            set { SetProperty(ref _registeredProducts, value); }
        }
        public ObservableCollection<RegisteredSitesOutput.RegisteredSite> RegisteredSites
        {
            get { return _registeredSites; }
            set { SetProperty(ref _registeredSites, value); }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }
        #endregion
    }
}
