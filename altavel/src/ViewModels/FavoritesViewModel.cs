/*
 * Builds the favorites screen from two per-user lists kept in settings: favorite sites and
 * favorite products. On each appearance LoadData reads both lists, treating a missing one as
 * empty. SetFavorites groups products under the site whose ServisID equals their SitServisId into
 * SiteFavorite objects, which are wrapped as SiteViewModels in Items; products matching no site go
 * to OtherProducts. _sites holds those SiteFavorite objects and is shared by RefreshData and the
 * delete commands, so it and Items are changed together. Delete commands confirm with an alert,
 * update the collections and settings, and recompute the empty-state flags; the other commands
 * navigate to detail or list pages.
 */
using altavel.Data;
using altavel.Models;
using static altavel.Models.Api.Product.Output.ProductOutput;
using altavel.Models.Drafts;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using altavel.ViewModels.FavoritesViewModels;
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace altavel.ViewModels
{
    public class FavoritesViewModel : BasePageViewModel
    {
        private readonly ISettingsService _settingsService;
        private readonly IUserDialogs _userDialogs;
        private bool _noOtherProductsVisibility;
        private bool _noItemsVisibility;
        private bool _floatingButtonIsVisible;
        private string _scrollDirection;
        private ObservableCollection<ProductViewModel> _otherProducts;
        private ObservableCollection<SiteViewModel> _items;
        /// <summary>
        /// Last SiteViewModel toggled, so that expanding another site can collapse it; RefreshData
        /// builds new view models, so this may then point to one no longer in Items.
        /// </summary>
        private SiteViewModel _oldSite;
        /// <summary>
        /// One SiteFavorite per stored favorite site, in stored order; rebuilt on every load.
        /// </summary>
        private List<SiteFavorite> _sites;

        public FavoritesViewModel(INavigationService navigationService, ISettingsService settingsService, IUserDialogs userDialogs)
            : base(navigationService, settingsService)
        {
            _settingsService = settingsService;
            _userDialogs = userDialogs;
            ScreenNameAnalytics = "Favorites";

            AppBarText = AppResources.FavoritesText;

            Items = new ObservableCollection<SiteViewModel>();
            RefreshItemsCommand = new Command<SiteViewModel>((item) => ExecuteRefreshItemsCommand(item));
            DeleteSiteCommand = new Command<SiteViewModel>(site => ExecuteDeletePlaceCommand(site));
            DeleteProductCommand = new Command<Product>(product => ExecuteDeleteProductCommand(product));
            ProductDetailsCommand = new Command<Product>(product => ExecuteProductDetailsCommand(product));
            SiteDetailsCommand = new Command<SiteFavorite>(site => ExecuteSiteDetailsCommand(site));
            AddProductToFavoritesCommand = new Command(() => ExecuteAddProductToSiteCommand());
            AddSiteToFavoritesCommand = new Command(() => ExecuteAddSiteToFavoritesCommand());
            OtherProductDetailsCommand = new Command<ProductViewModel>(productVm => ExecuteOtherProductDetailsCommand(productVm));
            DeleteOtherProductCommand = new Command<ProductViewModel>(productVm => ExecuteDeleteOtherProductCommand(productVm));

            // Floating button starts visible until a scroll direction arrives.
            FloatingButtonIsVisible = true;
        }

        /// <summary>
        /// LoadData contains no await, so its whole body runs before OnAppearing returns even
        /// though the returned Task is not awaited.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            LoadData();
        }

        private async Task LoadData()
        {
            // Cleared first so that reappearing rebuilds the list instead of appending duplicates.
            Items.Clear();

            using (_userDialogs.Loading(AppResources.LoadingText))
            {
                // Both lists are keyed by a pref name plus UserEmail, so each user sees only their
                // own favorites.
                var siteModels = _settingsService.GetData<List<SiteModel>>(Services.Implementations.PrefNames.FavoritesSites, UserEmail);

                if (siteModels == null)
                {
                    siteModels = new List<SiteModel>();
                }

                var productModels = _settingsService.GetData<List<Product>>(Services.Implementations.PrefNames.FavoritesProducts, UserEmail);

                if (productModels == null)
                {
                    productModels = new List<Product>();
                }

                SetFavorites(siteModels, productModels);
            }
        }

        /// <summary>
        /// Example: sites A (ServisID "1") and B ("2") with products p1 (SitServisId "1") and p2
        /// ("3") give A holding [p1], B holding [], and p2 passed on as an other product.
        /// </summary>
        private void SetFavorites(List<SiteModel> favSites, List<Product> favProducts)
        {
            var addedProducts = new List<Product>();
            _sites = new List<SiteFavorite>();

            foreach (var site in favSites)
            {
                var selectedProducts = favProducts.Where(y => y.SitServisId == site.ServisID).ToList();

                _sites.Add(new SiteFavorite(site, selectedProducts));

                addedProducts.AddRange(selectedProducts);
            }

            // One SiteViewModel per SiteFavorite, in the same order as _sites, all collapsed.
            if (_sites != null && _sites.Count > 0)
            {
                foreach (var site in _sites)
                {
                    Items.Add(new SiteViewModel(site));
                }

            }
            SetOtherProducts(favProducts, addedProducts);
        }

        private void SetOtherProducts(List<Product> favProducts, List<Product> addedProducts)
        {
            // Products are excluded by Contains against addedProducts, whose entries are the same
            // instances taken from favProducts, so each grouped product is filtered out.
            var productsVm = favProducts.Where(x => !addedProducts.Contains(x)).Select(x => new ProductViewModel(x)).ToList();

            OtherProducts = new ObservableCollection<ProductViewModel>(productsVm);

            // True when at least one product is not tied to a site.
            NoOtherProductsVisibility = OtherProducts.Count != 0;
            // True only when both lists are empty, which shows the empty state.
            NoItemsVisibility = OtherProducts.Count == 0 && Items.Count == 0;
        }

        /// <summary>
        /// Rebuilds every SiteViewModel from _sites with only siteExpanded open, so the site whose
        /// product was just removed stays expanded.
        /// </summary>
        private void RefreshData(SiteFavorite siteExpanded)
        {
            Items.Clear();

            foreach (var site in _sites)
            {
                Items.Add(new SiteViewModel(site, site == siteExpanded));
            }
        }

        /// <summary>
        /// Accordion toggle: tapping the same site flips it open or closed, and tapping another
        /// closes the previous one and opens the new one; for example A open, tap B, then A closes
        /// and B opens.
        /// </summary>
        private void ExecuteRefreshItemsCommand(SiteViewModel item)
        {
            if (_oldSite == item)
            {
                item.Expanded = !item.Expanded;
            }
            else
            {
                if (_oldSite != null)
                {
                    _oldSite.Expanded = false;
                }

                item.Expanded = true;
            }

            _oldSite = item;
        }

        /// <summary>
        /// On confirmation the site leaves both Items and _sites, then the site and each of its
        /// products are passed to the settings update methods; the event is sent whether or not the
        /// user confirmed.
        /// </summary>
        private async Task ExecuteDeletePlaceCommand(SiteViewModel site)
        {
            var answer = await Application.Current.MainPage.DisplayAlert(AppResources.ConfirmText, AppResources.AreYouSureToDeleteText + " " + site.Name + " " + AppResources.FromFavoritesText, AppResources.YesText, AppResources.NoText);

            if (answer)
            {
                Items.Remove(site);
                _sites.Remove(site.Site);

                _settingsService.UpdateFavoriteSite(site.Site.Site, UserEmail);

                foreach (var product in site.SiteProducts)
                {
                    _settingsService.UpdateFavoriteProduct(product.Product, UserEmail);
                }

                // Only the combined empty flag needs recomputing, since OtherProducts is untouched
                // here.
                NoItemsVisibility = OtherProducts.Count == 0 && Items.Count == 0;
            }

            SendEvent("ExecuteDeletePlaceCommand");
        }

        /// <summary>
        /// Removes the product from the first site whose list holds it (matched with ==), rebuilds
        /// Items with that site expanded and updates settings, then returns, so SendEvent runs only
        /// when no site held the product.
        /// </summary>
        private async Task ExecuteDeleteProductCommand(Product productToDelete)
        {
            var answerRemove = await Application.Current.MainPage.DisplayAlert(AppResources.ConfirmText, AppResources.AreYouSureYouWantToRemoveText + " " + productToDelete.DBUName + " " + AppResources.FromFavoritesText, AppResources.YesText, AppResources.NoText);

            if (!answerRemove)
            {
                return;
            }

            foreach (var site in _sites)
            {
                var product = site.Products.FirstOrDefault(x => x == productToDelete);

                if (product != null)
                {
                    site.Products.Remove(product);
                    RefreshData(site);

                    _settingsService.UpdateFavoriteProduct(product, UserEmail);

                    return;
                }
            }

            SendEvent("ExecuteDeleteProductCommand");
        }

        /// <summary>
        /// Other products live only in OtherProducts, so removing one needs no rebuild of Items;
        /// both empty-state flags are recomputed.
        /// </summary>
        private async Task ExecuteDeleteOtherProductCommand(ProductViewModel productVm)
        {
            var answerRemove = await Application.Current.MainPage.DisplayAlert(AppResources.ConfirmText, AppResources.AreYouSureYouWantToRemoveText + " " + productVm.Product.DBUName + " " + AppResources.FromFavoritesText, AppResources.YesText, AppResources.NoText);

            if (!answerRemove)
            {
                return;
            }

            OtherProducts.Remove(productVm);
            _settingsService.UpdateFavoriteProduct(productVm.Product, UserEmail);

            NoOtherProductsVisibility = OtherProducts.Count != 0;
            NoItemsVisibility = OtherProducts.Count == 0 && Items.Count == 0;

            SendEvent("ExecuteDeleteOtherProductCommand");
        }

        /// <summary>
        /// Online, details load by ServisID. Offline, stored details are read under the site's Name
        /// when ServisID is empty, or under ServisID otherwise. If nothing is stored, nothing
        /// happens; otherwise the first entry is passed, which is null for an empty list.
        /// </summary>
        private async Task ExecuteSiteDetailsCommand(SiteFavorite site)
        {
            if (IsOnline)
            {
                await NavigationService.NavigateTo<SiteDetailsViewModel>(site.Site.ServisID);
            }
            else
            {
                var sites = new List<SiteDraftExternalDetails>();

                if (string.IsNullOrEmpty(site.Site.ServisID))
                {
                    //drafts ucun
                    sites = SettingsService.GetData<List<SiteDraftExternalDetails>>(site.Site.Name, UserEmail);
                }
                else
                {
                    //cached
                    sites = SettingsService.GetData<List<SiteDraftExternalDetails>>(site.Site.ServisID, UserEmail);
                }

                if (sites == null)
                {
                    return;
                }

                await NavigationService.NavigateTo<SiteDetailsViewModel>(sites.FirstOrDefault());
            }
        }

        private async Task ExecuteAddSiteToFavoritesCommand()
        {
            await NavigationService.NavigateTo<SitesListViewModel>();
        }

        private async Task ExecuteProductDetailsCommand(Product product)
        {
            await NavigationService.NavigateTo<ProductDetailsViewModel>(product);
        }

        private async Task ExecuteOtherProductDetailsCommand(ProductViewModel productVm)
        {
            await NavigationService.NavigateTo<ProductDetailsViewModel>(productVm.Product);
        }

        private async Task ExecuteAddProductToSiteCommand()
        {
            await NavigationService.NavigateTo<UserProductsListViewModel>();
        }

        public bool NoOtherProductsVisibility
        {
            get { return _noOtherProductsVisibility; }
            set { SetProperty(ref _noOtherProductsVisibility, value); }
        }

        public bool NoItemsVisibility
        {
            get { return _noItemsVisibility; }
            set { SetProperty(ref _noItemsVisibility, value); }
        }

        public ObservableCollection<ProductViewModel> OtherProducts
        {
            get { return _otherProducts; }
            set { SetProperty(ref _otherProducts, value); }
        }

        public ObservableCollection<SiteViewModel> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        /// <summary>
        /// Scrolling towards the end hides the floating button and any other direction shows it;
        /// the flag is set before the direction value is stored.
        /// </summary>
        public string ScrollDirection
        {
            get { return _scrollDirection; }
            set
            {
                FloatingButtonIsVisible = value != Controls.ListViewScrollEvents.TowardsEnd;
                SetProperty(ref _scrollDirection, value);
            }
        }

        public bool FloatingButtonIsVisible
        {
            get { return _floatingButtonIsVisible; }
            set { SetProperty(ref _floatingButtonIsVisible, value); }
        }

        public Command DeleteSiteCommand { get; set; }

        public Command<Product> DeleteProductCommand { get; set; }

        public Command<SiteViewModel> RefreshItemsCommand { get; set; }

        public Command<Product> ProductDetailsCommand { get; set; }

        public Command<SiteFavorite> SiteDetailsCommand { get; set; }

        public Command AddSiteToFavoritesCommand { get; set; }

        public Command AddProductToFavoritesCommand { get; set; }

        public Command<ProductViewModel> OtherProductDetailsCommand { get; set; }

        public Command<ProductViewModel> DeleteOtherProductCommand { get; set; }

        public ImageSource ArrowExpandIcon
        {
            get
            {
                return StaticImageManager.ArrowExpand;
            }
        }

        public ImageSource SitePointerIcon
        {
            get
            {
                return StaticImageManager.SitePointerGray;
            }
        }
    }


    /// <summary>
    /// Pairs a favorite site with its favorite products. Products is the same list that
    /// ExecuteDeleteProductCommand removes from, so RefreshData reflects those removals.
    /// </summary>
    public class SiteFavorite
    {
        public SiteFavorite(SiteModel site, List<Product> products)
        {
            Site = site;
            Products = products;
        }

        public SiteModel Site { get; set; }

        public List<Product> Products { get; set; }

        public bool IsVisible { get; set; }

        public ImageSource SiteIconSource
        {
            get { return StaticImageManager.ActiveSiteIcon; }
        }

        public ImageSource ProductIconSource
        {
            get { return StaticImageManager.ActiveProductsIcon; }
        }
    }
}
