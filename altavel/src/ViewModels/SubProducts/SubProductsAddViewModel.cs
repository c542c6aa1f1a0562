using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using altavel.Controls;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using altavel.ViewModels.Popups;
using Xamarin.Forms;

namespace altavel.ViewModels.SubProducts
{
    /// <summary>
    /// Adds a child product under an installed product or a location: the CID (typed, or chosen
    /// from the CIDs of the parent's product structure) and the serial number; on success it goes
    /// back to the screen that opened it, which reloads its children.
    /// </summary>
    public class SubProductsAddViewModel : BasePageViewModel
    {
        private readonly IProductService _productService;
        private readonly IUserDialogs _userDialogs;

        private AddProductToSubproductNavigationModel _navModel;
        private string _cid;
        private string _serialNumber;

        public SubProductsAddViewModel(INavigationService navigationService, ISettingsService settingsService,
                                       IProductService productService, IUserDialogs userDialogs)
            : base(navigationService, settingsService)
        {
            _productService = productService;
            _userDialogs = userDialogs;

            SelectCidCommand = new Command(async () => await ExecuteSelectCidCommand());
            AddProductCommand = new Command(async () => await ExecuteAddProductCommand());

            ScreenNameAnalytics = "Subproduct add";
            AppBarText = AppResources.AddProductText;
        }

        public override void Init(object data)
        {
            base.Init(data);

            NavModel = data as AddProductToSubproductNavigationModel;
        }

        /// <summary>
        /// The CID list popup hands back the chosen CID; closing it hands back null.
        /// </summary>
        public override void ReverseInit(object data)
        {
            base.ReverseInit(data);

            if (data is SelectListPopupViewModel.SelectListModel selected && !string.IsNullOrEmpty(selected.SelectedItem))
            {
                Cid = selected.SelectedItem;
            }
        }

        private async Task ExecuteSelectCidCommand()
        {
            await NavigationService.PushPopup<SelectListPopupViewModel>(new SelectListPopupViewModel.SelectListModel
            {
                Items = NavModel.SubstructureCids.ToList(),
                Type = "CID",
                PopupTitle = AppResources.ProductTypeStarText
            });
        }

        private async Task ExecuteAddProductCommand()
        {
            if (!IsOnline)
            {
                ShowToast(AppResources.CheckInternetText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            if (string.IsNullOrWhiteSpace(Cid) || string.IsNullOrWhiteSpace(SerialNumber))
            {
                _userDialogs.Alert(AppResources.YouHaveToFillAllText);
                return;
            }

            Models.Api.Product.Output.Internal.AddInstallationInternalOutput result;

            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                result = await _productService.AddInstallationInternal(UserEmail, NavModel.ParentId, Cid.Trim(), "", "", SerialNumber.Trim(), null, null, null);
            }

            if (result == null)
            {
                ShowToast(AppResources.CheckInternetText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            if (result.StatusText == "OK")
            {
                SendDetailedEvent("subproduct", "ADDED", "user_type", "INTERNAL");
                await NavigationService.GoBack();
            }
            else
            {
                ShowToast(result.Description, ToastDRAVEVIO.ToastType.Warning);
            }
        }

        public AddProductToSubproductNavigationModel NavModel
        {
            get => _navModel;
            set
            {
                SetProperty(ref _navModel, value);
                RaisePropertyChanged(nameof(HasSubstructureCids));
            }
        }

        /// <summary>
        /// The CIDs of the parent's product structure can be chosen from a list; without any the
        /// CID is typed.
        /// </summary>
        public bool HasSubstructureCids => NavModel?.SubstructureCids != null && NavModel.SubstructureCids.Count > 0;

        public string Cid
        {
            get => _cid;
            set => SetProperty(ref _cid, value);
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set => SetProperty(ref _serialNumber, value);
        }

        public Command SelectCidCommand { get; set; }

        public Command AddProductCommand { get; set; }

        /// <summary>
        /// What the sub-products list and the location tree pass when a child is to be added.
        /// </summary>
        public class AddProductToSubproductNavigationModel
        {
            public string ParentName { get; set; }
            public string ParentId { get; set; }
            public string ParentCid { get; set; }
            public bool IsTopLevel { get; set; }
            public List<string> SubstructureCids { get; set; }
            public List<SubProductsListViewModel.SubStructureItem> Substructure { get; set; }
        }
    }
}
