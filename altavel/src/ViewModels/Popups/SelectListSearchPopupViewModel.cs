/*
 * Shows a caller-supplied string list with search and returns the caller's SelectListSearchModel
 * once an item is picked. Init keeps the model and cleans its items. Null and empty entries are
 * removed, and the remaining list becomes _allItems. SearchText rebuilds Items from _allItems,
 * using a case-insensitive substring filter or the full list when the search is cleared. The
 * SelectedItem setter writes the choice into the stored model and pops it. Closing returns null.
 */
using Acr.UserDialogs;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace altavel.ViewModels.Popups
{
    public class SelectListSearchPopupViewModel : BasePageViewModel
    {
        private IList<string> _items;
        private IList<string> _allItems;

        private string _selectedItem;
        private string _searchText;

        private SelectListSearchModel _selectListSearchModel;

        /// <summary>
        /// The IUserDialogs argument is accepted but not stored.
        /// </summary>
        public SelectListSearchPopupViewModel(INavigationService navigationService,
               ISettingsService settingsService,
               IUserDialogs userDialogs) : base(navigationService, settingsService)
        {

            ClosePopupCommand = new Command(() => ExecuteClosePopupCommand());
        }

        public override void Init(object data)
        {
            base.Init(data);

            if (data is SelectListSearchModel)
            {
                var model = (SelectListSearchModel)data;
                _selectListSearchModel = model;
                // InitItems contains no await, so the items are ready when Init returns.
                InitItems(model.Items);
            }
        }

        private async Task InitItems(List<string> items)
        {
            // A null or empty list leaves both _allItems and Items null, and searches then return
            // early.
            if (items != null && items.Count > 0)
            {
                // Blank entries are removed before any display or search. For example, ["A", "",
                // null, "B"] becomes ["A", "B"], which also keeps IndexOf from running on a null
                // string.
                items = items.Where(m => !string.IsNullOrEmpty(m)).ToList();
                _allItems = items;
                Items = new ObservableCollection<string>(items);
            }
        }

        private void ExecuteClosePopupCommand()
        {
            NavigationService.PopPopup(null, true);
        }

        private void SearchItem(string searchText)
        {
            if (_allItems == null)
            {
                return;
            }

            // Matching is case-insensitive under the current culture. For example, "ro" matches
            // "Road" and "Euro".
            var tempContents = _allItems.Where(c => c.IndexOf(searchText, System.StringComparison.CurrentCultureIgnoreCase) != -1).ToList();
            Items = new ObservableCollection<string>(tempContents);
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                SetProperty(ref _searchText, value);

                if (string.IsNullOrEmpty(SearchText))
                {
                    if (_allItems == null)
                    {
                        return;
                    }

                    Items = new ObservableCollection<string>(_allItems);
                }
                else
                {
                    SearchItem(SearchText);
                }
            }
        }

        public string SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                SetProperty(ref _selectedItem, value);

                // Writing into the stored instance means the caller receives its own model back,
                // with Type and PopupTitle unchanged.
                _selectListSearchModel.SelectedItem = SelectedItem;
                NavigationService.PopPopup(_selectListSearchModel, true);
            }
        }

        public IList<string> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        public Command ClosePopupCommand { get; set; }
    }

    public class SelectListSearchModel
    {
        public string PopupTitle { get; set; }
        public List<string> Items { get; set; }
        public string Type { get; set; }
        public string SelectedItem { get; set; }
    }
}
