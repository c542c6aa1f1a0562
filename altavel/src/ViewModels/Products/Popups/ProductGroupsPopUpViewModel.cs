/*
 * Lists product groups and returns the group the user picks to the opener, or null when the close
 * command is used. The members named _productsFound, ProductsFound and SelectedProduct hold
 * ProductGroup items.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using altavel.Models.Api.Product.Output.Internal;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using Xamarin.Forms;

namespace altavel.ViewModels.Products.Popups
{
    public class ProductGroupsPopupViewModel : BasePageViewModel
    {
        #region Filed

        private ObservableCollection<ProductGroupsInternalOutput.ProductGroup> _productsFound;

        private ProductGroupsInternalOutput.ProductGroup _selectedProduct;

        #endregion

        #region Constructor

        public ProductGroupsPopupViewModel(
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
            // data must be a non-null IList of ProductGroup; another type throws on the cast, and
            // null throws when the collection is built.
            var products = (IList<ProductGroupsInternalOutput.ProductGroup>)data;

            ProductsFound = new ObservableCollection<ProductGroupsInternalOutput.ProductGroup>(products);
        }

        #endregion

        #region Properties
        public ProductGroupsInternalOutput.ProductGroup SelectedProduct
        {
            get
            {
                return _selectedProduct;
            }
            set
            {
                SetProperty(ref _selectedProduct, value);
                // Choosing a group closes the popup right away with that group; there is no
                // separate confirm step.
                NavigationService.PopPopup(value, true);

            }
        }

        public ObservableCollection<ProductGroupsInternalOutput.ProductGroup> ProductsFound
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
            // Null is the result when the popup is dismissed without a choice.
            NavigationService.PopPopup(null, true);
        }

        #endregion

    }
}
