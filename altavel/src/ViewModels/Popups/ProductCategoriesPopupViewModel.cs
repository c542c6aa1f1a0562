/*
 * Shows a searchable list of product category names and returns the chosen category object to the
 * caller. Init takes the full category list and keeps it twice: as objects in _allCategories and
 * as ProductType names in _allCategoriesNames. ProductCategories is rebuilt from the name list on
 * every search change. When a name is selected, the matching object is looked up again by name and
 * sent back in a SelectProductCategoryPopupMessage. Closing returns null.
 */
using altavel.Models.Api.Product.Output;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace altavel.ViewModels.Popups
{
    public class ProductCategoriesPopupViewModel : BasePageViewModel
    {
        private readonly IProductService _productService;
        private ObservableCollection<string> _productCategories;
        /// <summary>
        /// Kept so a selected name can be mapped back to the full category object when the popup
        /// closes.
        /// </summary>
        private List<ProductCategoriesOutput.ProductCategory> _allCategories;
        /// <summary>
        /// Unfiltered name list. Both search branches build their results from it, so filtering
        /// never narrows the source.
        /// </summary>
        private List<string> _allCategoriesNames;
        private bool _isLoading;
        private string _selectedCategory;
        private string _searchText;
        public ProductCategoriesPopupViewModel(INavigationService navigationService,
               ISettingsService settingsService,
               IProductService productService) : base(navigationService, settingsService)
        {
            _productService = productService;

            ClosePopupCommand = new Command(() => ExecuteClosePopupCommand());
        }

        public override void Init(object data)
        {
            base.Init(data);
            // With null data nothing is loaded, and ProductCategories stays null.
            if (data != null)
            {
                InitCategories((List<ProductCategoriesOutput.ProductCategory>)data);
            }
        }

        /// <summary>
        /// The method contains no await, so the lists are filled before Init returns.
        /// </summary>
        private async Task InitCategories(List<ProductCategoriesOutput.ProductCategory> categories)
        {
            _allCategories = categories;
            var tempCategories = categories.Select(x => x.ProductType).ToList();
            _allCategoriesNames = tempCategories;
            ProductCategories = new ObservableCollection<string>(tempCategories);
        }

        private void SearchCategory(string searchText)
        {
            // This is a case-insensitive substring match under the current culture. For example,
            // "ele" keeps any name containing "Ele" or "ELE" anywhere.
            var tempCategories = _allCategoriesNames.Where(c => c.IndexOf(searchText, System.StringComparison.CurrentCultureIgnoreCase) != -1).ToList();
            ProductCategories = new ObservableCollection<string>(tempCategories);
        }

        private void ExecuteClosePopupCommand()
        {
            NavigationService.PopPopup(null, true);
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                SetProperty(ref _searchText, value);

                // Clearing the search restores every name. Before categories are loaded there is
                // nothing to restore, so the list is left as it is.
                if (string.IsNullOrEmpty(SearchText))
                {
                    if (_allCategoriesNames == null)
                    {
                        return;
                    }

                    ProductCategories = new ObservableCollection<string>(_allCategoriesNames);
                }
                else
                {
                    SearchCategory(SearchText);
                }
            }
        }

        public string SelectedCategory
        {
            get { return _selectedCategory; }
            set
            {
                SetProperty(ref _selectedCategory, value);

                // A null selection, such as a cleared list selection, does not close the popup.
                if (SelectedCategory != null)
                {
                    // FirstOrDefault means that if two categories share a ProductType, the first
                    // one in the original list is returned.
                    NavigationService.PopPopup(new SelectProductCategoryPopupMessage { ProductCategory = _allCategories.FirstOrDefault(x => x.ProductType == SelectedCategory) }, true);
                }
            }
        }

        public ObservableCollection<string> ProductCategories
        {
            get { return _productCategories; }
            set { SetProperty(ref _productCategories, value); }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        public Command ClosePopupCommand { get; set; }
    }

    /// <summary>
    /// Result object for the selection case. A cancelled popup returns null rather than an instance
    /// of this class.
    /// </summary>
    public class SelectProductCategoryPopupMessage
    {
        public ProductCategoriesOutput.ProductCategory ProductCategory { get; set; }
    }
}
