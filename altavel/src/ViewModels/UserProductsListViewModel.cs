/*
 * Shows the current user's products as an infinitely scrolling list, loaded 15 items per page from
 * the product service, either unfiltered or filtered by a search query. GetProducts and
 * ExecuteSearchProductCommand each replace Products with a new InfiniteScrollCollection. Its
 * loader works out the next page from the items already loaded and stops once the total reported
 * by the server is reached. Favorites are read from settings each time the list is rebuilt and
 * used to mark items. Toggling a favorite updates settings but leaves loaded items as they are.
 * Clearing the search text reloads the full list, and selecting an item opens its details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using altavel.Resources;
using altavel.Services.Implementations;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Extended;
using Product = altavel.Models.Api.Product.Output.ProductOutput.Product;

namespace altavel.ViewModels
{
    public class UserProductsListViewModel : BasePageViewModel
    {
        #region Fields

        private readonly IUserDialogs _userDialogsService;
        private readonly ISettingsService _settingsService;
        private readonly IProductService _productService;
        private InfiniteScrollCollection<UserProductListItem> _products;
        private UserProductListItem _userProductItemSelected;
        /// <summary>
        /// Favorites read from settings, refreshed only when a list is rebuilt; null when nothing
        /// is stored, in which case no item is marked.
        /// </summary>
        private List<Product> _favoritesProducts;
        private bool _floatingButtonIsVisible;
        private string _scrollDirection;
        private bool _noItemsVisibility;
        private bool _isLoading;
        /// <summary>
        /// Sent to the service as the page size and also used to turn the loaded count into a page
        /// index.
        /// </summary>
        private readonly int _pageSize = 15;
        /// <summary>
        /// Total item count from the latest successful page response; OnCanLoadMore compares the
        /// loaded count against it.
        /// </summary>
        private int _totalItems;
        private string _searchQuery;

        #endregion

        #region Constructors
        public UserProductsListViewModel(INavigationService navigationService,
                                         IUserDialogs userDialogsService,
                                         ISettingsService settingsService,
                                         IProductService productService) : base(navigationService, settingsService)
        {
            _userDialogsService = userDialogsService;
            _settingsService = settingsService;
            _productService = productService;
            IsSearchBarVisible = true;
            ScreenNameAnalytics = "Products list";
            AppBarText = AppResources.ProductListText;
            SearchCommand = new Command(async() => await ExecuteSearchProductCommand());
            // Started without awaiting, so the first page loads in the background after
            // construction.
            InitData();
        }

        private async Task InitData()
        {
            await GetProducts();
        }
        #endregion

        #region Private methods
        private async Task AddNewProductAsync()
        {
            await NavigationService.NavigateTo<NewProductViewModel>();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Loads all the data for all products assigned to a provider
        /// </summary>
        /// <returns></returns>
        public async Task GetProducts()
        {
            //We retrive the favorite products just once to avoid calling the prefs service everytime the user adds or deletes
            //a product to/from favorites
            _favoritesProducts = _settingsService.GetData<List<Product>>(PrefNames.FavoritesProducts, UserEmail);

            // A new collection replaces the old one, so the view rebinds and earlier pages are
            // dropped.
            Products = new InfiniteScrollCollection<UserProductListItem>
            {
                OnLoadMore = async () =>
                {
                    IsLoading = true;

                    //Caculates the pageIndex based on the amount of items we have already loaded
                    var pageIndex = Products.Count / _pageSize;

                    //Load the next page
                    var products = await _productService.GetProductsPerUser(UserEmail, (pageIndex + 1).ToString(), _pageSize.ToString());

                    // On a null response the loader returns an empty page and leaves _totalItems
                    // unchanged, so OnCanLoadMore still gives the answer based on the last known
                    // total.
                    if (products == null)
                    {
                        IsLoading = false;
                        return new List<UserProductListItem>();
                    }

                    _totalItems = products.Total;
                    IsLoading = false;
                    var list = new List<UserProductListItem>();
                    foreach (var item in products.Items)
                    {
                        var isFavorite = false;
                        if (_favoritesProducts != null)
                        {
                            // Favorites are matched by MatServisId only, so a stored product
                            // counts as a favorite even if its other fields are out of date.
                            isFavorite = _favoritesProducts.FirstOrDefault(Product => Product.MatServisId == item.MatServisId) != null;
                        }
                        list.Add(new UserProductListItem(item, isFavorite));
                    }
                    return list;
                },
                OnCanLoadMore = () => Products.Count < _totalItems
            };

            //Load the first page
            await Products.LoadMoreAsync();

            //Show or hide the No Items Found label
            NoItemsVisibility = Products.Count == 0;
        }

        /// <summary>
        /// Does nothing while a load is running or when the query is empty; clearing the query is
        /// handled in the SearchQuery setter instead.
        /// </summary>
        public async Task ExecuteSearchProductCommand()
       {
            if (string.IsNullOrEmpty(SearchQuery) || IsLoading)
            {
                return;
            }
            // Kept in a local so every later page of this collection uses the text that was
            // searched, even if SearchQuery changes afterwards.
            var query = SearchQuery;
            //We retrive the favorite products just once to avoid calling the prefs service everytime the user adds or deletes
            //a product to/from favorites
            _favoritesProducts = _settingsService.GetData<List<Product>>(PrefNames.FavoritesProducts, UserEmail);

            Products = new InfiniteScrollCollection<UserProductListItem>
            {
                OnLoadMore = async () =>
                {
                    IsLoading = true;

                    //Caculates the pageIndex based on the amount of items we have already loaded
                    var pageIndex = Products.Count / _pageSize;

                    //Load the next page
                    var products = await _productService.SearchProductsPerUser(UserEmail, query, (pageIndex + 1).ToString(), _pageSize.ToString());

                    if (products == null)
                    {
                        IsLoading = false;
                        return new List<UserProductListItem>();
                    }

                    _totalItems = products.Total;
                    IsLoading = false;
                    var list = new List<UserProductListItem>();
                    foreach (var item in products.Items)
                    {
                        var isFavorite = false;
                        if (_favoritesProducts != null)
                        {
                            isFavorite = _favoritesProducts.FirstOrDefault(Product => Product.MatServisId == item.MatServisId) != null;
                        }
                        list.Add(new UserProductListItem(item, isFavorite));
                    }
                    return list;
                },
                OnCanLoadMore = () => Products.Count < _totalItems
            };

            //Load the first page
            await Products.LoadMoreAsync();

            //Show or hide the No Items Found label
            NoItemsVisibility = Products.Count == 0;
        }

        private void ExecuteAddDeleteProductToFavorites(UserProductListItem productItem)
        {
            // Only the stored favorites change. _favoritesProducts and the item's IsFavorite stay
            // as they are until the list is next rebuilt.
            _settingsService.UpdateFavoriteProduct(productItem.Product, UserEmail);
            SendEvent("ExecuteAddDeleteProductToFavorites");
        }
        #endregion

        #region Properties

        public string SearchQuery
        {
            get { return _searchQuery; }
            set
            {
                SetProperty(ref _searchQuery , value);
                // Only an empty string reloads the full list; null does not, and neither does a
                // change made while a load is running. The reload is not awaited.
                if (value == string.Empty && !IsLoading)
                {
                    GetProducts();
                }
            }
        }

        public UserProductListItem UserProductItemSelected
        {
            get
            {
                return _userProductItemSelected;
            }
            set
            {
                SetProperty(ref _userProductItemSelected, value);
                if (value == null)
                {
                    return;
                }
                // Navigates with the product, then resets the selection to null so tapping the
                // same item again fires again. The nested set stops at the null check.
                NavigationService.NavigateTo<ProductDetailsViewModel>(_userProductItemSelected.Product);
                UserProductItemSelected = null;
            }
        }

        public InfiniteScrollCollection<UserProductListItem> Products
        {
            get { return _products; }
            set
            {
                SetProperty(ref _products, value);
            }
        }

        public bool NoItemsVisibility
        {
            get { return _noItemsVisibility; }
            set
            {
                SetProperty(ref _noItemsVisibility, value);
            }
        }

        public string ScrollDirection
        {
            get { return _scrollDirection; }
            set
            {
                // The button is hidden while scrolling toward the end and shown for any other
                // direction. This is computed before the new direction is stored.
                FloatingButtonIsVisible = value != Controls.ListViewScrollEvents.TowardsEnd;
                SetProperty(ref _scrollDirection, value);
            }
        }

        public bool FloatingButtonIsVisible
        {
            get { return _floatingButtonIsVisible; }
            set
            {
                SetProperty(ref _floatingButtonIsVisible, value);
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                SetProperty(ref _isLoading, value);
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// A new command is built on every get; it toggles the favorite through settings.
        /// </summary>
        public Command<UserProductListItem> AddDeleteProductToFavorites
        {
            get
            {
                return new Command<UserProductListItem>(productItem =>
                {
                    ExecuteAddDeleteProductToFavorites(productItem);
                });
            }
        }

        public Command AddNewProductCommand
        {
            get
            {
                return new Command(async () => await AddNewProductAsync());
            }
        }
        #endregion

        #region Helper Class
        /// <summary>
        /// Pairs a product with the favorite state worked out when its page loaded. Its properties
        /// raise no change notification.
        /// </summary>
        public class UserProductListItem
        {
            public UserProductListItem(Product product, bool isFavorite)
            {
                IsFavorite = isFavorite;
                Product = product;
            }

            public bool IsFavorite { get; set; }
            public Product Product { get; set; }
        }
        #endregion
    }
}
