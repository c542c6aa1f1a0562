/*
 * Runs a filter popup for a product list that edits a category code, product group, CID,
 * favourites-only flag and serial number. Init takes a ProductFiltersMessage holding the lists to
 * choose from and the current choices. It fills the picker name lists and restores the choices
 * after a delay. Confirm maps the chosen names back to their items and closes the popup with a new
 * message. Confirm expects Init to have received such a message first, because the stored item
 * lists stay null otherwise.
 */
using altavel.Models.Api.Site.Output.Internal;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using static altavel.Models.Api.Site.Output.Internal.StatisticsSiteInternalOutput;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using System;

namespace altavel.ViewModels.Sites.Internal.Popups
{
    public class ProductsFiltersInternalPopupViewModel : altavel.ViewModels.Base.BasePageViewModel
    {
        /// <summary>
        /// Carries data in both directions: the caller fills the three lists and the current
        /// choices, while the message sent back on confirm holds only the choices, FavoritesOnly
        /// and SerialNumber, with its lists left null.
        /// </summary>
        public class ProductFiltersMessage
        {
            public List<StatisticItemInternal> ProductGroups { get; set; }
            public List<StatisticItemInternal> CategoryCodes { get; set; }
            public List<StatisticItemInternal> CIDs { get; set; }
            public bool FavoritesOnly { get; set; }
            public string SerialNumber { get; set; }            
            public StatisticItemInternal ChoosedProductGroup { get; set; }
            public StatisticItemInternal ChoosedCID { get; set; }
            public StatisticItemInternal ChoosedCategoryCode { get; set; }
        }

        #region Fields

        private string _choosedCategoryCodeName;
        private string _choosedCIDName;
        private string _choosedProductGroupName;
        private ObservableCollection<string> _productGroupsNames;
        private ObservableCollection<string> _categoryCodesNames;
        private ObservableCollection<string> _cidsNames;
        /// <summary>
        /// Full item lists kept from Init so that Confirm can turn a picked name back into its
        /// item.
        /// </summary>
        private List<StatisticItemInternal> _productGroups;
        private List<StatisticItemInternal> _categoryCodes;
        private List<StatisticItemInternal> _cids;
        private bool _favoritesOnly;
        private string _serialNumber;
        private const int PickerInitDelay = 700;

        #endregion

        #region Properties

        public string ChoosedCategoryCodeName
        {
            get { return _choosedCategoryCodeName; }
            set { SetProperty(ref _choosedCategoryCodeName, value); }
        }

        public string ChoosedCIDName
        {
            get { return _choosedCIDName; }
            set { SetProperty(ref _choosedCIDName, value); }
        }

        public string ChoosedProductGroupName
        {
            get { return _choosedProductGroupName; }
            set { SetProperty(ref _choosedProductGroupName, value); }
        }

        public ObservableCollection<string> CategoryCodesNames
        {
            get { return _categoryCodesNames; }
            set { SetProperty(ref _categoryCodesNames, value); }
        }

        public ObservableCollection<string> ProductGroupsNames
        {
            get { return _productGroupsNames; }
            set { SetProperty(ref _productGroupsNames, value); }
        }

        public ObservableCollection<string> CIDsNames
        {
            get { return _cidsNames; }
            set { SetProperty(ref _cidsNames, value); }
        }

        public bool FavoritesOnly
        {
            get { return _favoritesOnly; }
            set { SetProperty(ref _favoritesOnly, value); }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set { SetProperty(ref _serialNumber, value); }
        }

        public Command ClosePopupCommand { get; set; }
        public Command ConfirmCommand { get; set; }
        public Command ClearCommand { get; set; }

        #endregion

        #region Constructor

        public ProductsFiltersInternalPopupViewModel(altavel.Services.Interfaces.INavigationService navigationService,
            altavel.Services.Interfaces.ISettingsService settingsService) : base(navigationService, settingsService)
        {
            ClosePopupCommand = new Command(() => ExecuteClosePopupCommand());
            ConfirmCommand = new Command(() => ExecuteConfirmCommand());
            ClearCommand = new Command(() => ExecuteClearCommand());
        }

        #endregion

        #region Methods

        /// <summary>
        /// This is async void, so the caller carries on without waiting. The chosen names are set
        /// only after the delay below. Data of any other type leaves every property unset.
        /// </summary>
        public override async void Init(object data)
        {
            base.Init(data);

            if (data is ProductFiltersMessage)
            {
                var message = (ProductFiltersMessage)data;
                _categoryCodes = message.CategoryCodes;
                _productGroups = message.ProductGroups;
                _cids = message.CIDs;
                // Each list in the message must be non-null, since Select is called on all three.
                CategoryCodesNames = new ObservableCollection<string>(message.CategoryCodes.Select(x => x.Name));
                ProductGroupsNames = new ObservableCollection<string>(message.ProductGroups.Select(x => x.Name));
                CIDsNames = new ObservableCollection<string>(message.CIDs.Select(x => x.Name));
                FavoritesOnly = message.FavoritesOnly;
                SerialNumber = message.SerialNumber;

                // The "-" entry at index 0 gives each picker a "no choice" option. On confirm it
                // matches no item unless one carries that name, so that filter comes back null.
                CategoryCodesNames.Insert(0, "-");
                ProductGroupsNames.Insert(0, "-");
                CIDsNames.Insert(0, "-");

                await Task.Delay(PickerInitDelay); // Initial delay to let picker rendered

                // A null choice in the message leaves the picker with nothing selected.
                ChoosedCategoryCodeName = message.ChoosedCategoryCode?.Name;
                ChoosedCIDName = message.ChoosedCID?.Name;
                ChoosedProductGroupName = message.ChoosedProductGroup?.Name;
            }
        }

        /// <summary>
        /// Resets the form only and does not close the popup. Confirm is still needed to send the
        /// cleared filters back.
        /// </summary>
        private void ExecuteClearCommand()
        {
            ChoosedCategoryCodeName = string.Empty;
            ChoosedCIDName = string.Empty;
            ChoosedProductGroupName = string.Empty;
            FavoritesOnly = false;
            SerialNumber = string.Empty;
        }

        private void ExecuteClosePopupCommand()
        {
            NavigationService.PopPopup();
        }

        private void ExecuteConfirmCommand()
        {
            // Names are matched by exact equality and FirstOrDefault takes the first match, so two
            // items with the same name always resolve to the first. A name with no match gives
            // null for that filter.
            ProductFiltersMessage message = new ProductFiltersMessage
            {
                ChoosedCategoryCode = _categoryCodes.FirstOrDefault(x => x.Name == ChoosedCategoryCodeName),
                ChoosedProductGroup = _productGroups.FirstOrDefault(x => x.Name == ChoosedProductGroupName),
                ChoosedCID = _cids.FirstOrDefault(x => x.Name == ChoosedCIDName),
                FavoritesOnly = FavoritesOnly,
                SerialNumber = SerialNumber
            };

            // The message goes back as the popup's result, and the caller reads the choices from
            // it.
            NavigationService.PopPopup(message);
        }

        #endregion
    }
}
