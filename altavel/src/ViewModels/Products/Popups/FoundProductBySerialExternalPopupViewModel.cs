/*
 * Lists products found by serial number and returns the one the user picks, or null when the popup
 * is closed. Product here is the nested ProductOutput type brought in by the static using.
 * Selecting an item closes the popup at once, with no separate confirm step.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using static altavel.Models.Api.Product.Output.ProductOutput;
using altavel.Models.Api.Site.Output.Internal;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using Xamarin.Forms;

namespace altavel.ViewModels.Products.Popups
{
    public class FoundProductBySerialExternalPopupViewModel : BasePageViewModel
    {
        #region Filed
        private ObservableCollection<Product> _productsFound;

        private Product _selectedProduct;

        #endregion

        #region Constructor

        public FoundProductBySerialExternalPopupViewModel(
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
            // data must be a non-null IList of Product. The items are copied into a new
            // ObservableCollection, so later changes to the passed list do not show up.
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
                // Closes the popup on every assignment and passes the picked product back as the
                // result.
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
            // A null result tells the opener that nothing was chosen.
            NavigationService.PopPopup(null, true);
        }

        #endregion

    }
}
