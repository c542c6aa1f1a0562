/*
 * Shows a list of categories and returns the one the user taps to whoever opened the popup. Init
 * copies the passed list into Categories. Setting SelectedCategory closes the popup with that
 * category, and the close command closes it with null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using altavel.Models.Api.Product.Output.Internal;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using Xamarin.Forms;

namespace altavel.ViewModels.Products.Popups
{
    public class CategoriesPopupViewModel : BasePageViewModel
    {
        #region Filed

        private ObservableCollection<CategoriesInternalOutput.Category> _categories;

        private CategoriesInternalOutput.Category _selectedCategory;

        #endregion

        #region Constructor

        public CategoriesPopupViewModel(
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
            // data must be a non-null IList of categories. Any other type throws on the cast, and
            // null throws when the ObservableCollection is built.
            var cateogries = (IList<CategoriesInternalOutput.Category>)data;
            Categories = new ObservableCollection<CategoriesInternalOutput.Category>(cateogries);
        }

        #endregion

        #region Properties
        public CategoriesInternalOutput.Category SelectedCategory
        {
            get
            {
                return _selectedCategory;
            }
            set
            {
                SetProperty(ref _selectedCategory, value);
                // SetProperty's result is ignored, so the popup closes on every set, whether or
                // not the value changed. A binding that writes null therefore also closes it,
                // returning null.
                NavigationService.PopPopup(value, true);

            }
        }

        public ObservableCollection<CategoriesInternalOutput.Category> Categories
        {
            get
            {
                return _categories;
            }
            set
            {
                SetProperty(ref _categories, value);
            }
        }

        public Command ClosePopupCommand { get; set; }

        #endregion

        #region Methods

        private void ExecuteClosePopupCommand()
        {
            NavigationService.PopPopup(null, true);
        }

        #endregion
    }
}
