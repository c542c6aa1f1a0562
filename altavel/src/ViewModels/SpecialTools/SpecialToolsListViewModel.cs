/*
 * Keeps a per-user list of special tools that is loaded from settings storage and grows by
 * scanning QR codes. The add command checks camera permission and opens the scanner page. When a
 * scan result comes back through ReverseInit, its QR text is resolved to a product through the
 * report service, and a new entry is appended and saved. Deleting asks for confirmation, then
 * removes the entry and saves. Each change rewrites the whole stored list and refreshes the
 * empty-state flag, and selecting an item opens its details page.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using altavel.ViewModels.Base;
using altavel.Services.Interfaces;
using altavel.Data;
using altavel.Models;
using Xamarin.Forms;
using altavel.Resources;
using altavel.Models.Api.ReportProduct.Output;
using altavel.Services.Implementations;
using ZXing;
using altavel.Services.Interfaces.Api;
using altavel.Controls;

namespace altavel.ViewModels.SpecialTools
{
    public class SpecialToolsListViewModel : BasePageViewModel
    {
        private readonly IPermissionService _permissionService;
        private readonly IReportProductIssueService _reportProductService;
        private readonly IUserDialogs _userDialogs;
        /// <summary>
        /// Also passed to the base class, and kept here for reading and writing the stored tool
        /// list.
        /// </summary>
        private readonly ISettingsService _settingsService;

        private ObservableCollection<SpecialTool> _specialTools;
        private SpecialTool _selectedSpecialToolItem;

        public SpecialToolsListViewModel(INavigationService navigationService,
            IPermissionService permissionService,
            IReportProductIssueService reportProductService,
            IUserDialogs userDialogs,
            ISettingsService settingsService) : base(navigationService, settingsService)
        {
            _userDialogs = userDialogs;
            _reportProductService = reportProductService;
            _permissionService = permissionService;
            _settingsService = settingsService;

            ScreenNameAnalytics = "Special tools";

            AppBarText = AppResources.SpecialToolsText;

            // Starts with an empty collection so IsEmptySpecialToolsVisible and the view have a
            // non-null list before Init runs.
            SpecialTools = new ObservableCollection<SpecialTool>(new List<SpecialTool>());

            DeleteSpecialToolCommand = new Command<SpecialTool>((product) => { ExecuteDeletePlaceCommand(product); });

            AddNewSpecialToolCommand = new Command(() => { ExecuteScanQrCodeCommand(); });
        }

        public override void Init(object data)
        {
            base.Init(data);
            // Reads the list that ResolveProduct and ExecuteDeletePlaceCommand save under the same
            // key and UserEmail; if nothing is stored, the empty collection from the constructor
            // stays.
            var products = _settingsService.GetData<IList<SpecialTool>>(PrefNames.SpecialTools, UserEmail);

            if (products != null)
            {
                SpecialTools = new ObservableCollection<SpecialTool>(products.ToList());
            }
        }

        public override void ReverseInit(object data)
        {
            base.ReverseInit(data);

            if (data == null)
            {
                return;
            }

            // Only a ZXing Result, such as the scanner page returns, is handled, and any other
            // data is ignored.
            if (data is Result)
            {
                OnQrCodeRecieved((Result)data);
            }
        }

        private void OnQrCodeRecieved(Result qrCodeResult)
        {
            string rawResult = qrCodeResult.Text;

            if (string.IsNullOrWhiteSpace(rawResult))
            {
                return;
            }

            // Blank text and barcodes of any format other than QR are dropped without feedback.
            if (qrCodeResult.BarcodeFormat == BarcodeFormat.QR_CODE)
            {
                ResolveProduct(rawResult);                
            }
        }

        private async Task ResolveProduct(string qrText)
        {            
            // The loading indicator is disposed when the block exits, including through the early
            // returns below.
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                var output = await _reportProductService.GetQrCodeProduct(qrText);

                // A null lookup result shows a warning toast and adds nothing.
                if (output == null)
                {
                    ShowToast(AppResources.SmthWentWrongText, ToastDRAVEVIO.ToastType.Warning);
                    return;
                }

                SpecialTool newItem = new SpecialTool()
                {
                    Category = output.Cid,
                    SerialNumber = output.SerialNumber,
                    Type = output.ModuleName
                };

                // If the collection already contains an equal item, the scan is ignored and
                // nothing is saved.
                if (SpecialTools.Contains(newItem))
                {
                    return;
                }

                SpecialTools.Add(newItem);
                // Saves the whole collection, not just the new item, so the stored list for this
                // UserEmail matches what is shown.
                _settingsService.SaveData(SpecialTools, PrefNames.SpecialTools, UserEmail);
                // IsEmptySpecialToolsVisible is computed from the count, and collection changes do
                // not raise it, so it is raised by hand after every add or remove.
                RaisePropertyChanged(nameof(IsEmptySpecialToolsVisible));
            }            
        }

        private async Task ExecuteScanQrCodeCommand()
        {
            // Without camera permission the method returns before navigating, and no analytics
            // event is sent.
            var hasCameraPermition = await _permissionService.VerifyCameraPermission();

            if (!hasCameraPermition)
            {
                return;
            }

            await Task.Delay(500);
            // The scanned code is not returned here; it arrives later as a Result in ReverseInit.
            await NavigationService.NavigateTo<QRScannerViewModel>();
            SendEvent("ExecuteScanQrCodeCommand");
        }

        private async Task ExecuteDeletePlaceCommand(SpecialTool product)
        {
            // The prompt names the tool by its serial number, and only Yes removes it and rewrites
            // the stored list.
            if (await Application.Current.MainPage.DisplayAlert(AppResources.InfoText, AppResources.AreYouSureToDeleteText + " " + product.SerialNumber + "?", AppResources.YesText, AppResources.NoText))
            {
                SpecialTools.Remove(product);
                _settingsService.SaveData(SpecialTools, PrefNames.SpecialTools, UserEmail);
                RaisePropertyChanged(nameof(IsEmptySpecialToolsVisible));
            }
        }

        #region -- Public properties --

        public ImageSource QrSearchIcon => StaticImageManager.SearchByQR;

        public ImageSource SearchIcon => StaticImageManager.WhiteSearch;

        public ImageSource EmptySpecialToolIcon => StaticImageManager.EmptySpecialTool;

        public ImageSource RemoveCrossIcon => StaticImageManager.RemoveCross;

        public bool IsEmptySpecialToolsVisible => SpecialTools.Count == 0;

        public ObservableCollection<SpecialTool> SpecialTools
        {
            get => _specialTools;
            set => SetProperty(ref _specialTools, value);
        }

        public SpecialTool SelectedSpecialToolItem
        {
            get
            {
                return _selectedSpecialToolItem;
            }

            set
            {
                SetProperty(ref _selectedSpecialToolItem, value);

                if (value == null)
                {
                    return;
                }

                // Passes the selected tool to the details page, then sets the property back to
                // null; that nested call re-enters this setter and stops at the null check,
                // leaving no item selected.
                NavigationService.NavigateTo<SpecialToolDetailsViewModel>(_selectedSpecialToolItem);
                SelectedSpecialToolItem = null;
            }
        }

        #endregion

        #region -- Commands --

        public Command AddNewSpecialToolCommand { get; set; }

        public Command DeleteSpecialToolCommand { get; set; }

        #endregion
    }
}
