/*
 * Lists internal product search results for a serial and returns one of three things: the picked
 * product, the ADD_NEW_PRODUCT action, or null when closed. The caller must therefore check the
 * type of the popup result. Init accepts either a ProductBySerialPopupData, which also says
 * whether the add-new option is shown, or a bare list of results, in which case that option stays
 * hidden.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using altavel.Models.Api.Product.Output.Internal;
using altavel.Models.Api.Site.Output.Internal;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using Xamarin.Forms;

namespace altavel.ViewModels.Products.Popups
{
    public class FoundProductsBySerialPopupViewModel : BasePageViewModel
    {
        #region Filed
        private ObservableCollection<SearchProductInternalOutput.SearchProductInternal> _productsFound;

        private SearchProductInternalOutput.SearchProductInternal _selectedProduct;
        private bool _showAddNewProduct;

        #endregion

        #region Constructor

        public FoundProductsBySerialPopupViewModel(
            INavigationService navigationService,
            ISettingsService settingsService) : base(navigationService, settingsService)
        {
            ClosePopupCommand = new Command(() => ExecuteClosePopupCommand());
            AddNewProductCommand = new Command(() => ExecuteAddNewProductCommand());
        }

        #endregion

        #region Public

        public override void Init(object data)
        {
            base.Init(data);
            // The empty list is replaced in both branches below and only gives the variable its
            // type.
            var products = new List<SearchProductInternalOutput.SearchProductInternal>();

            if (data is ProductBySerialPopupData)
            {
                var popupData = (ProductBySerialPopupData)data;
                products = popupData.Products;
                ShowAddNewProduct = popupData.ShowAddNewProduct;
            }
            else
            {
                // A bare list must be exactly a List of SearchProductInternal; any other type
                // throws on the cast.
                products = (List<SearchProductInternalOutput.SearchProductInternal>)data;
            }

            ProductsFound = new ObservableCollection<SearchProductInternalOutput.SearchProductInternal>(products);
        }

        #endregion

        #region Properties
        public SearchProductInternalOutput.SearchProductInternal SelectedProduct
        {
            get
            {
                return _selectedProduct;
            }
            set
            {
                SetProperty(ref _selectedProduct, value);
                // Every set closes the popup with the value, even when that value is null.
                NavigationService.PopPopup(value, true);

            }
        }

        public ObservableCollection<SearchProductInternalOutput.SearchProductInternal> ProductsFound
        {
            get
            {
                return _productsFound;
            }
            set
            {
                SetProperty(ref _productsFound, value);
            }
        }

        /// <summary>
        /// Set only by Init from ProductBySerialPopupData; it stays false when Init gets a bare
        /// list.
        /// </summary>
        public bool ShowAddNewProduct
        {
            get
            {
                return _showAddNewProduct;
            }
            set
            {
                SetProperty(ref _showAddNewProduct, value);
            }
        }

        public Command ClosePopupCommand { get; set; }
        public Command AddNewProductCommand { get; set; }

        #endregion

        #region Methods

        private void ExecuteAddNewProductCommand()
        {
            // Returns the enum value instead of a product so the caller can tell an add-new
            // request apart from a selection.
            NavigationService.PopPopup(ProductBySerialPopupAction.ADD_NEW_PRODUCT, true);

        }

        private void ExecuteClosePopupCommand()
        {
            NavigationService.PopPopup(null, true);
        }

        #endregion

        #region Classes
        /// <summary>
        /// Lets the opener pass the search results together with the flag that controls the add-new
        /// option.
        /// </summary>
        public class ProductBySerialPopupData
        {
            public List<SearchProductInternalOutput.SearchProductInternal> Products { get; set; }
            public bool ShowAddNewProduct { get; set; }
        }

        public enum ProductBySerialPopupAction
        {
            ADD_NEW_PRODUCT
        }
        #endregion
    }
}
