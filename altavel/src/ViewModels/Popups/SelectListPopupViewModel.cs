/*
 * Shows a caller-supplied list of strings and returns the caller's own SelectListModel with
 * SelectedItem filled in once the user picks an entry. Init copies the items and title out of the
 * model. The SelectedItem setter writes back into that same instance and pops it. Closing returns
 * null instead.
 */
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace altavel.ViewModels.Popups
{
    public class SelectListPopupViewModel : BasePageViewModel
    {
        private ObservableCollection<string> _items;
        private string _selectedItem;

        private SelectListModel _selectListModel;
        private string _popupTitle;

        public SelectListPopupViewModel(INavigationService navigationService,
               ISettingsService settingsService) : base(navigationService, settingsService)
        {
            ClosePopupCommand = new Command(() => ExecuteClosePopupCommand());
        }

        public override void Init(object data)
        {
            base.Init(data);

            // Init sets nothing for other data types. The fields and title then stay unset, and
            // the SelectedItem setter would find _selectListModel null.
            if (data is SelectListModel)
            {
                var model = (SelectListModel)data;
                // The items are copied into a new collection, so changes made here do not touch
                // the caller's Items list.
                Items = new ObservableCollection<string>(model.Items);
                _selectListModel = model;
                PopupTitle = model.PopupTitle;
            }
        }

        private void ExecuteClosePopupCommand()
        {
            NavigationService.PopPopup(null, true);
        }

        public string SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                SetProperty(ref _selectedItem, value);

                // The caller gets back the same object it passed in, so Type still identifies
                // which list the choice came from.
                _selectListModel.SelectedItem = SelectedItem;
                NavigationService.PopPopup(_selectListModel, true);
            }
        }

        public string PopupTitle
        {
            get { return _popupTitle; }
            set { SetProperty(ref _popupTitle, value); }
        }

        public ObservableCollection<string> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        public Command ClosePopupCommand { get; set; }

        /// <summary>
        /// Both navigation payload and result. Type is only carried through this view model, and
        /// SelectedItem is its output.
        /// </summary>
        public class SelectListModel
        {
            public string PopupTitle { get; set; }
            public List<string> Items { get; set; }
            public string Type { get; set; }
            public string SelectedItem { get; set; }
        }
    }
}
