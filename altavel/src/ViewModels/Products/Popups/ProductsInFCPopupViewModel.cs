/*
 * Lists the Product items from SearchProductInFCBySerialNumberOutput and returns the selected one
 * to whoever opened the popup, or null when it is closed. Init copies the passed list, and the
 * selection setter does the closing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using static altavel.Models.Api.Product.Output.SearchProductInFCBySerialNumberOutput;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using Xamarin.Forms;

namespace altavel.ViewModels.Products.Popups
{
    public class ProductsInFCPopupViewModel : BasePageViewModel
    {
        #region Filed

        private ObservableCollection<Product> _productsFound;

        private Product _selectedProduct;

        #endregion

        #region Constructor

        public ProductsInFCPopupViewModel(
            INavigationService navigationService,
            ISettingsService settingsService) : base(navigationService, settingsService)
        {
            ClosePopupCommand = new Command(() => ExecuteClosePopupCommand());
        }

        #endregion

        #region Public

        public override void Init(object data)
        {
            base.Init(data);
            // data must be a non-null IList of this Product type, otherwise the cast or the
            // collection constructor throws.
            var products = (IList<Product>)data;

            ProductsFound = new ObservableCollection<Product>(products);
        }

        #endregion

        #region Properties
        public Product SelectedProduct
        {
            get
            {
                return _selectedProduct;
            }
            set
            {
                SetProperty(ref _selectedProduct, value);
                // The popup closes on every assignment, changed or not, with the assigned product
                // as the result.
                NavigationService.PopPopup(value, true);

            }
        }

        public ObservableCollection<Product> ProductsFound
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

        public Command ClosePopupCommand { get; set; }

        #endregion

        #region Methods

        private void ExecuteClosePopupCommand()
        {
            // Returns null so the opener knows the popup was closed without a selection.
            NavigationService.PopPopup(null, true);
        }

        #endregion
    }
}
