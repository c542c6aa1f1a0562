/*
 * Lists product lookup results and passes the chosen one back to the page that opened the popup.
 * Init copies the incoming list into ProductsFound. Selecting an item closes the popup with that
 * item as the result, and the close command closes it with null.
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
    public class FoundProductsCidsPopupViewModel : BasePageViewModel
    {
        #region Filed
        private ObservableCollection<ProductLookupInternalOutput.ProductLookup> _productsFound;

        private ProductLookupInternalOutput.ProductLookup _selectedProduct;

        #endregion

        #region Constructor

        public FoundProductsCidsPopupViewModel(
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
            // data must be a non-null IList of ProductLookup. Another type fails the cast, and
            // null fails when the ObservableCollection is built.
            var products = (IList<ProductLookupInternalOutput.ProductLookup>)data;

            ProductsFound = new ObservableCollection<ProductLookupInternalOutput.ProductLookup>(products);
        }

        #endregion

        #region Properties
        public ProductLookupInternalOutput.ProductLookup SelectedProduct
        {
            get
            {
                return _selectedProduct;
            }
            set
            {
                SetProperty(ref _selectedProduct, value);
                // SetProperty's result is not checked, so the popup closes on every assignment,
                // even one that repeats the same item.
                NavigationService.PopPopup(value, true);

            }
        }

        public ObservableCollection<ProductLookupInternalOutput.ProductLookup> ProductsFound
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
            // A null result tells the opener that nothing was chosen.
            NavigationService.PopPopup(null, true);
        }

        #endregion

    }
}
