/*
 * Shows a caller-supplied list of options and returns the caller's SelectMultiOptionModel. The
 * choice can arrive through SelectedItemCommand, which takes the tapped string as its parameter,
 * or through the SelectedItem binding. Both routes write the value into the stored model and pop
 * it. Closing also returns the model rather than null, so the caller always gets the model back,
 * with SelectedItem unchanged if nothing was picked.
 */
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace altavel.ViewModels.Popups
{
    public class SelectMultiOptionsPopupViewModel : BasePageViewModel
    {
        private ObservableCollection<string> _items;
        private string _selectedItem;

        private SelectMultiOptionModel _selectListModel;
        private string _popupTitle;

        public SelectMultiOptionsPopupViewModel(INavigationService navigationService,
               ISettingsService settingsService) : base(navigationService, settingsService)
        {
            ClosePopupCommand = new Command(() => ExecuteClosePopupCommand());
            SelectedItemCommand = new Command<string>((x) => ExecuteSelectedItemCommand(x));
        }

        public override void Init(object data)
        {
            base.Init(data);

            // Only a SelectMultiOptionModel is accepted. For any other data the model stays null,
            // and later selection or closing would pass or dereference null.
            if (data is SelectMultiOptionModel)
            {
                var model = (SelectMultiOptionModel)data;
                Items = new ObservableCollection<string>(model.Items);
                _selectListModel = model;
                PopupTitle = model.PopupTitle;
            }
        }

        /// <summary>
        /// The command parameter is the option string itself, so a template can bind the tapped
        /// item directly without going through SelectedItem.
        /// </summary>
        private void ExecuteSelectedItemCommand(string x)
        {
            _selectListModel.SelectedItem = x;
            NavigationService.PopPopup(_selectListModel, true);
        }

        private void ExecuteClosePopupCommand()
        {
            // Unlike the other popups in this folder, closing returns the model. The caller must
            // therefore compare SelectedItem with its prior value to tell cancel from choice.
            NavigationService.PopPopup(_selectListModel, true);
        }

        public string SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                SetProperty(ref _selectedItem, value);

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

        public Command<string> SelectedItemCommand { get; set; }

        /// <summary>
        /// Same shape as SelectListModel, but nested here so the caller sees it under this view
        /// model's name.
        /// </summary>
        public class SelectMultiOptionModel
        {
            public string PopupTitle { get; set; }
            public List<string> Items { get; set; }
            public string Type { get; set; }
            public string SelectedItem { get; set; }
        }
    }
}
