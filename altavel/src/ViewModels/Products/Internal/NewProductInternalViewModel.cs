/*
 * Collects the fields of one installed product from typed input, QR and nameplate scans and picker
 * popups, then sends it to the server. Popups and pushed screens return their choice through
 * ReverseInit, which sorts results by type and sets both the shown names and the codes kept in
 * private fields. Saving validates the form and then takes one of three paths. It adds an
 * installation on an approved site and registers it there, registers the product with a pending
 * site, or, for a quantity above one, hands off to AddManyProductsPopup. When offline, the form
 * switches to draft mode and saves locally as a NewProductInternalDraft.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using altavel.Custom.Bitmaps;
using altavel.Helpers;
using altavel.Models.Api.Dictionary.Output;
using altavel.Models.Api.Product.Input;
using altavel.Models.Api.Product.Output;
using altavel.Models.Api.Product.Output.Internal;
using altavel.Models.Api.ReportProduct.Output;
using altavel.Models.Api.Site.Output;
using altavel.Models.Api.Site.Output.Internal;
using altavel.Models.Drafts;
using altavel.Resources;
using altavel.Services.Implementations;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using altavel.ViewModels.Popups;
using altavel.ViewModels.Products.Popups;
using altavel.ViewModels.ReportProductIssue.Internal;
using Xamarin.Forms;
using ZXing;
using ToastType = altavel.Controls.ToastDRAVEVIO.ToastType;

namespace altavel.ViewModels.Products.Internal
{
    /// <summary>
    /// Registers a new installed product on a site, for internal users. The product is named by
    /// its CID (looked up by keyword) or by a product group and one of its categories. On an
    /// approved site it is added as an installation and registered on the site; on a pending site
    /// it is registered together with that site. A quantity above one hands the product to
    /// AddManyProductsPopup, which adds one copy per serial number.
    /// </summary>
    public class NewProductInternalViewModel : BasePageViewModel
    {
        /// <summary>
        /// Type tags set on outgoing popup models, so ReverseInit can tell which popup a returned
        /// model came from.
        /// </summary>
        private const string StatusType = "STATUS";
        private const string SeparatorType = "SEPARATOR";

        private readonly IUserDialogs _userDialogs;
        private readonly IPermissionService _permissionService;
        private readonly IProductService _productService;
        private readonly IDictionaryService _dictionaryService;
        private readonly IReportProductIssueService _reportProductService;
        private readonly IPhotoPickerService _photoPickerService;

        /// <summary>
        /// Set when the form was opened from a draft; saving a draft again reuses its DraftId.
        /// </summary>
        private NewProductInternalDraft _currentDraft;
        /// <summary>
        /// The chosen site. Validate requires it, and its IsApproved flag picks the save path.
        /// </summary>
        private NearbySitesInternalOutput.SiteModelInternal _site;
        /// <summary>
        /// Install statuses, cached after the first successful fetch; their values are shown and
        /// their keys are sent.
        /// </summary>
        private List<DictionaryOutput.DictionaryItem> _statuses;
        /// <summary>
        /// Codes sent to the server, kept apart from the shown names; they stay null when the
        /// product comes from a CID.
        /// </summary>
        private string _productGroupCode;
        private string _categoryCode;
        private string _statusCode;

        private string _serialNumber;
        private string _productionYear;
        private string _cid;
        private string _productName;
        private string _productGroupName;
        private string _categoryName;
        private string _statusName;
        private string _siteName;
        /// <summary>
        /// Kept as text for the entry field and parsed to a number only in Validate.
        /// </summary>
        private string _quantity = "1";
        /// <summary>
        /// The default separator, one of the four choices the separator popup offers.
        /// </summary>
        private string _separator = "-";
        private string _comment;
        private string _currentQrCode;
        private bool _draftMode;

        public NewProductInternalViewModel(INavigationService navigationService, ISettingsService settingsService,
            IUserDialogs userDialogs, IPermissionService permissionService, IProductService productService,
            IDictionaryService dictionaryService, IReportProductIssueService reportProductService,
            IPhotoPickerService photoPickerService)
            : base(navigationService, settingsService)
        {
            _userDialogs = userDialogs;
            _permissionService = permissionService;
            _productService = productService;
            _dictionaryService = dictionaryService;
            _reportProductService = reportProductService;
            _photoPickerService = photoPickerService;

            ScreenNameAnalytics = "Add new product internal";
            AppBarText = AppResources.AddProductText;

            ScanProductQrCodeCommand = new Command(async () => await ExecuteScanProductQrCodeCommand());
            ScanNameplateCommand = new Command(async () => await ExecuteScanNameplateCommand());
            SelectPictureCommand = new Command(async () => await ExecuteSelectPictureCommand());
            SearchCidCommand = new Command(async () => await ExecuteSearchCidCommand());
            SelectProductGroupCommand = new Command(async () => await ExecuteSelectProductGroupCommand());
            SelectCategoryCommand = new Command(async () => await ExecuteSelectCategoryCommand());
            SelectStatusCommand = new Command(async () => await ExecuteSelectStatusCommand());
            SelectSeparatorCommand = new Command(async () => await ExecuteSelectSeparatorCommand());
            // The chosen site comes back through ReverseInit as a SiteListItemInternal.
            SelectSiteCommand = new Command(async () => await NavigationService.NavigateTo<SitesListViewModel>(true));
            SaveProductCommand = new Command(async () => await ExecuteSaveProductCommand());
            SaveDraftCommand = new Command(async () => await ExecuteSaveDraftCommand());
        }

        #region Properties

        public string SerialNumber
        {
            get => _serialNumber;
            set => SetProperty(ref _serialNumber, value);
        }

        public string ProductionYear
        {
            get => _productionYear;
            set => SetProperty(ref _productionYear, value);
        }

        /// <summary>
        /// Typed CID or keyword for the product lookup; the CID of the chosen product afterwards.
        /// </summary>
        public string Cid
        {
            get => _cid;
            set => SetProperty(ref _cid, value);
        }

        public string ProductName
        {
            get => _productName;
            set => SetProperty(ref _productName, value);
        }

        public string ProductGroupName
        {
            get => _productGroupName;
            set => SetProperty(ref _productGroupName, value);
        }

        public string CategoryName
        {
            get => _categoryName;
            set => SetProperty(ref _categoryName, value);
        }

        public string StatusName
        {
            get => _statusName;
            set => SetProperty(ref _statusName, value);
        }

        public string SiteName
        {
            get => _siteName;
            set => SetProperty(ref _siteName, value);
        }

        public string Quantity
        {
            get => _quantity;
            set => SetProperty(ref _quantity, value);
        }

        /// <summary>
        /// Put between the serial number and the copy number of the products added after the first.
        /// </summary>
        public string Separator
        {
            get => _separator;
            set => SetProperty(ref _separator, value);
        }

        public string Comment
        {
            get => _comment;
            set => SetProperty(ref _comment, value);
        }

        public string CurrentQrCode
        {
            get => _currentQrCode;
            set => SetProperty(ref _currentQrCode, value);
        }

        public bool DraftMode
        {
            get => _draftMode;
            set => SetProperty(ref _draftMode, value);
        }

        public Command ScanProductQrCodeCommand { get; }
        public Command ScanNameplateCommand { get; }
        public Command SelectPictureCommand { get; }
        public Command SearchCidCommand { get; }
        public Command SelectProductGroupCommand { get; }
        public Command SelectCategoryCommand { get; }
        public Command SelectStatusCommand { get; }
        public Command SelectSeparatorCommand { get; }
        public Command SelectSiteCommand { get; }
        public Command SaveProductCommand { get; }
        public Command SaveDraftCommand { get; }

        #endregion

        #region Navigation

        public override void Init(object data)
        {
            base.Init(data);
            // Only three kinds of start data are used; any other value, including null, starts an
            // empty form.
            switch (data)
            {
                case ReportProductIssueInternalViewModel.ReportIssueInternalNavigationModel param:
                    // When opened from an issue report, the form starts with that report's serial
                    // number.
                    SerialNumber = param.SerialNumber;
                    break;
                case SiteDetailsOutput.SiteDetails site:
                    // Site details are only shown for sites the server knows as approved.
                    SetSite(new NearbySitesInternalOutput.SiteModelInternal
                    {
                        SiteName = site.SiteName,
                        SiteAddress = site.SiteAddress,
                        ServisID = site.ServisID,
                        CountryCode = site.CountryCode,
                        Country = site.Country,
                        ZipCode = site.ZipCode,
                        Latitude = site.Latitude,
                        Longitude = site.Longitude,
                        City = site.City,
                        Region = site.Region,
                        IsApproved = true
                    });
                    break;
                case NewProductInternalDraft draft:
                    _currentDraft = draft;
                    // A draft restores only the fields it holds; the site, product group, category
                    // and status must be chosen again.
                    SerialNumber = draft.SerialNumber;
                    ProductionYear = draft.ProductionYear;
                    Cid = draft.Cid;
                    // An empty saved quantity reverts to the default of one.
                    Quantity = string.IsNullOrEmpty(draft.Quantity) ? "1" : draft.Quantity;
                    Comment = draft.Comment;
                    CurrentQrCode = draft.QRCodeScanned;
                    break;
            }

            // Checked after the start data is applied, so an offline form opens in draft mode with
            // that data already filled in.
            if (!IsOnline)
            {
                SwitchToDraftMode();
            }
        }

        public override void ReverseInit(object data)
        {
            base.ReverseInit(data);
            switch (data)
            {
                case Result result:
                    // A scanner result goes through the QR lookup below.
                    OnQrCodeRecieved(result.Text);
                    break;
                case string recognizedText:
                    // Text read from a nameplate; a serial number has no white space.
                    SerialNumber = string.Join("", recognizedText.Split((string[])null, StringSplitOptions.RemoveEmptyEntries));
                    break;
                case SitesListViewModel.SiteListItemInternal siteItem:
                    SetSite(siteItem.Site);
                    break;
                case ProductLookupInternalOutput.ProductLookup product:
                    // A product picked in the found-products popup after a keyword search.
                    SetProduct(product);
                    break;
                case ProductGroupsInternalOutput.ProductGroup productGroup:
                    _productGroupCode = productGroup.Code;
                    ProductGroupName = productGroup.Name;
                    // A category belongs to one product group, and a CID names both.
                    _categoryCode = null;
                    CategoryName = null;
                    ClearProduct();
                    break;
                case CategoriesInternalOutput.Category category:
                    _categoryCode = category.Code;
                    CategoryName = category.Name;
                    // A new category also drops any CID-based product, so the group and category
                    // codes name the product.
                    ClearProduct();
                    break;
                case SelectListSearchModel { Type: StatusType } statusModel when statusModel.SelectedItem != null:
                    // The popup returns the shown value. The key is found by matching that value
                    // against the first status that has it, and is null when nothing matches or no
                    // statuses are cached.
                    _statusCode = _statuses?.FirstOrDefault(x => x.Value == statusModel.SelectedItem)?.Key;
                    StatusName = statusModel.SelectedItem;
                    break;
                case SelectMultiOptionsPopupViewModel.SelectMultiOptionModel { Type: SeparatorType } separatorModel when separatorModel.SelectedItem != null:
                    Separator = separatorModel.SelectedItem;
                    break;
                case AddManyProductsPopupViewModel.AddManyProductsNavModel added:
                    // The popup returns the base product after adding its copies. FinishAdding
                    // registers it if it holds an installation id and then closes the screen.
                    FinishAdding(added.BaseProduct);
                    break;
            }
        }

        #endregion

        #region Serial number: QR code and nameplate

        private async Task ExecuteScanProductQrCodeCommand()
        {
            // The scanned code comes back through ReverseInit as a ZXing Result.
            if (await CheckCameraPermission())
            {
                await NavigationService.NavigateTo<QRScannerViewModel>();
            }
        }

        private async Task OnQrCodeRecieved(string text)
        {
            // An empty scan changes nothing.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            QrCodeProductOutput result;
            // The loading dialog is disposed when the lookup returns, before any toast appears.
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                result = await _reportProductService.GetQrCodeProduct(text);
            }

            // A plain barcode holds the serial number itself.
            if (result == null && text.Length < 20)
            {
                SerialNumber = text;
                return;
            }

            // Longer codes with no match, and matches without a serial number, only show a
            // warning. The code is kept so a draft still stores it.
            if (result == null || string.IsNullOrEmpty(result.SerialNumber))
            {
                ShowToast(AppResources.QRNotFoundText, ToastType.Warning);
                CurrentQrCode = text;
                return;
            }

            ShowToast(AppResources.QRFoundText, ToastType.Success);
            CurrentQrCode = text;
            SerialNumber = result.SerialNumber;
            ProductionYear = result.ProductionYear;
            // A CID from the code replaces the product. ClearProduct runs first so the old product
            // name does not stay beside the new CID, and the group and category codes are left as
            // they were.
            if (!string.IsNullOrEmpty(result.Cid))
            {
                ClearProduct();
                Cid = result.Cid;
            }
        }

        private async Task ExecuteScanNameplateCommand()
        {
            if (await CheckCameraPermission())
            {
                // Opened here with no bitmap, and with a gallery bitmap in
                // ExecuteSelectPictureCommand; both return the recognized text through ReverseInit
                // as a string.
                await NavigationService.NavigateTo<CameraViewModel>(null, true);
            }
        }

        /// <summary>
        /// Reads the nameplate from a picture of the gallery: the camera screen crops it and
        /// returns the recognized text.
        /// </summary>
        private async Task ExecuteSelectPictureCommand()
        {
            if (!await _permissionService.VerifyPhotosPermission())
            {
                ShowToast(AppResources.TheAppDoesNotHavePhotosPermText, ToastType.Warning);
                return;
            }

            var path = await _photoPickerService.GetGalleryImageAsync();
            var bitmap = BitmapExtensions.LoadBitmapFromPath(path);
            // When no bitmap can be loaded from the path, the command ends without a message.
            if (bitmap == null)
            {
                return;
            }

            await NavigationService.NavigateTo<CameraViewModel>(bitmap, true);
        }

        private async Task<bool> CheckCameraPermission()
        {
            if (await _permissionService.VerifyCameraPermission())
            {
                return true;
            }

            // A denial brings a prompt. Agreeing checks again recursively, so the user can retry
            // until permission is granted; cancelling returns false.
            var retry = await _userDialogs.ConfirmAsync(AppResources.ThisApplicationNeedsCameraPermQRSNText,
                AppResources.PermissionText, AppResources.GrantPermissionText, AppResources.CancelText);
            return retry && await CheckCameraPermission();
        }

        #endregion

        #region Product: CID, product group, category, status

        private async Task ExecuteSearchCidCommand()
        {
            // A blank keyword is rejected before any request is made.
            if (string.IsNullOrWhiteSpace(Cid))
            {
                ShowToast(AppResources.YouHaveToFillAllText, ToastType.Warning);
                return;
            }

            ProductLookupInternalOutput found;
            using (_userDialogs.Loading(AppResources.SearchingText))
            {
                // Only the lookup uses the trimmed keyword; the Cid field keeps what was typed
                // until a product is chosen.
                found = await _productService.ProductLookupInternal(Cid.Trim(), UserEmail);
            }

            // A null response means the server gave no answer; CheckConnection chooses between
            // draft mode and a server warning.
            if (found == null)
            {
                CheckConnection();
                return;
            }

            // No items shows a warning, one item is taken at once, and several items open a popup
            // whose choice returns through ReverseInit.
            if (found.Items == null || found.Items.Count == 0)
            {
                ShowToast(AppResources.CIDNotFoundText, ToastType.Warning);
            }
            else if (found.Items.Count == 1)
            {
                SetProduct(found.Items[0]);
            }
            else
            {
                    await NavigationService.PushPopup<FoundProductsCidsPopupViewModel>(found.Items);
            }
        }

        private async Task ExecuteSelectProductGroupCommand()
        {
            ProductGroupsInternalOutput groups;
            using (_userDialogs.Loading(AppResources.LoadingText))
            {
                // The chosen group comes back through ReverseInit as a ProductGroup.
                groups = await _productService.GetProductGroupsInternal(false, UserEmail);
            }

            // A null response or a null item list counts as a failed request.
            if (groups?.Items == null)
            {
                CheckConnection();
                return;
            }

            await NavigationService.PushPopup<ProductGroupsPopupViewModel>(groups.Items);
        }

        private async Task ExecuteSelectCategoryCommand()
        {
            // Categories belong to a product group, so a group must be chosen first.
            if (string.IsNullOrEmpty(_productGroupCode))
            {
                ShowToast(AppResources.ChoosePGText, ToastType.Info);
                return;
            }

            CategoriesInternalOutput categories;
            using (_userDialogs.Loading(AppResources.LoadingText))
            {
                categories = await _productService.GetCategoriesInternal(_productGroupCode, false, UserEmail);
            }

            if (categories?.Items == null)
            {
                CheckConnection();
                return;
            }

            await NavigationService.PushPopup<CategoriesPopupViewModel>(categories.Items);
        }

        private async Task ExecuteSelectStatusCommand()
        {
            // Fetched only while the cache is empty; a failed fetch leaves it null, so the next
            // tap tries again.
            if (_statuses == null)
            {
                DictionaryOutput statuses;
                using (_userDialogs.Loading(AppResources.LoadingText))
                {
                    statuses = await _dictionaryService.GetDictionary(DictionaryOutput.DictionaryType.INSTALL_STATUS);
                }

                // Any response code other than 2 is treated the same as no response.
                if (statuses == null || statuses.Code != 2)
                {
                    ShowToast(AppResources.StatusesNotFound, ToastType.Warning);
                    return;
                }

                _statuses = statuses.Items;
            }

            await NavigationService.PushPopup<SelectListSearchPopupViewModel>(new SelectListSearchModel
            {
                PopupTitle = AppResources.SelectStatusDotsText,
                Items = _statuses.Select(x => x.Value).ToList(),
                Type = StatusType
            });
        }

        private async Task ExecuteSelectSeparatorCommand()
        {
            // Four fixed separators; the chosen one returns through ReverseInit with the
            // SeparatorType tag.
            await NavigationService.PushPopup<SelectMultiOptionsPopupViewModel>(new SelectMultiOptionsPopupViewModel.SelectMultiOptionModel
            {
                PopupTitle = AppResources.ChooseOptionText,
                Items = new List<string> { "-", "/", "_", "." },
                Type = SeparatorType
            });
        }

        private void SetProduct(ProductLookupInternalOutput.ProductLookup product)
        {
            Cid = product.Cid;
            ProductName = product.ProductName;
            ProductGroupName = product.ProductGroupName;
            // The names shown for the CID's product group and category.
            CategoryName = product.CategoryName;
            // The CID names the product group and category on the server.
            _productGroupCode = null;
            _categoryCode = null;
        }

        private void ClearProduct()
        {
            // Only the CID and product name are cleared; the group and category names and codes
            // remain.
            Cid = null;
            ProductName = null;
        }

        private void SetSite(NearbySitesInternalOutput.SiteModelInternal site)
        {
            _site = site;
            // A null site also clears the shown name.
            SiteName = site?.SiteName;
        }

        #endregion

        #region Save

        private bool Validate(out int quantity)
        {
            // Once TryParse runs, quantity holds the parsed number, so "3" gives 3; "abc" fails
            // the check and leaves 0.
            quantity = 0;
            // A product is named either by a CID or by both a product group code and a category
            // code.
            var hasProduct = !string.IsNullOrWhiteSpace(Cid) || (!string.IsNullOrEmpty(_productGroupCode) && !string.IsNullOrEmpty(_categoryCode));
            // Serial number, production year, product, site and a whole quantity of at least one
            // are all required; a quantity of "0" or "2.5" fails here.
            if (string.IsNullOrWhiteSpace(SerialNumber) || string.IsNullOrEmpty(ProductionYear) || !hasProduct || _site == null
                || !int.TryParse(Quantity, out quantity) || quantity < 1)
            {
                ShowToast(AppResources.YouHaveToFillAllText, ToastType.Warning);
                return false;
            }

            // The year's format is checked only after all fields are present, so the two failures
            // get different messages.
            if (!Validation.IsValidProductionYear(ProductionYear))
            {
                ShowToast(AppResources.ProductionYearIsInvalidText, ToastType.Warning);
                return false;
            }

            return true;
        }

        private async Task ExecuteSaveProductCommand()
        {
            if (!Validate(out var quantity)) return;

            // The serial number and CID are trimmed here, and a blank CID is sent as null so the
            // codes name the product.
            var product = new BaseProductToAdd
            {
                SerialNumber = SerialNumber.Trim(),
                Quantity = quantity,
                FoundCid = string.IsNullOrWhiteSpace(Cid) ? null : Cid.Trim(),
                PGCode = _productGroupCode,
                CCCode = _categoryCode,
                StatusCode = _statusCode,
                ManufacturingDate = ProductionYear,
                Comment = Comment
            };

            // A quantity above one goes to the popup instead of being saved here.
            if (quantity > 1)
            {
                    // The popup gets the product, the separator and the site, adds the copies, and
                    // returns the product through ReverseInit.
                    await NavigationService.PushPopup<AddManyProductsPopupViewModel>(new AddManyProductsPopupViewModel.AddManyProductsNavModel
                {
                    BaseProduct = product,
                    Separator = Separator,
                    Parent = _site
                });
                return;
            }

            // A single product takes one of two paths, set by the site's approval flag.
            if (_site.IsApproved)
            {
                await AddOnApprovedSite(product);
            }
            else
            {
                await RegisterWithPendingSite(product);
            }
        }

        private async Task AddOnApprovedSite(BaseProductToAdd product)
        {
            AddInstallationInternalOutput result;
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                // The commissioning date and coordinates are never set on this form, so they go
                // out as null.
                result = await _productService.AddInstallationInternal(UserEmail, _site.ServisID, product.FoundCid,
                    product.CommissioningDate, product.ManufacturingDate, product.SerialNumber,
                    product.Latitude, product.Longitude, product.Altitude,
                    product.PGCode, product.CCCode, product.StatusCode, product.Comment);
            }

            // A null result means the request got no answer; the user is asked to check the
            // connection and can save again.
            if (result == null)
            {
                await _userDialogs.AlertAsync(AppResources.CheckInternetText, AppResources.InfoText, "Ok");
                return;
            }

            // Any status other than OK is shown to the user and keeps the form open.
            if (result.StatusText != "OK")
            {
                // A server description that contains this marker is replaced by the wrong product
                // group or category message; other descriptions are shown as sent.
                var message = !string.IsNullOrEmpty(result.Description) && result.Description.Contains("MAT_DBU_UNIT")
                    ? AppResources.WrongPGorCategoryText
                    : result.Description;
                await _userDialogs.AlertAsync(message, AppResources.InfoText, "Ok");
                return;
            }

            SendDetailedEvent("register_add_installation", "ADDED", "user_type", "INTERNAL");
            // The new installation id tells FinishAdding to register the installation on the site.
            product.InstallationId = result.InstallationId;
            await FinishAdding(product);
        }

        private async Task RegisterWithPendingSite(BaseProductToAdd product)
        {
            RegisterProductAndSiteOutput result;
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                // The pending site is identified by its ServisID, the same field used for approved
                // sites.
                result = await _productService.RegisterProductAndSite(new RegisterProductAndSiteInput
                {
                    Category = product.CCCode,
                    Email = UserEmail,
                    SerialNumber = product.SerialNumber,
                    CID = product.FoundCid,
                    Comment = product.Comment,
                    ManufacturingDate = product.ManufacturingDate,
                    SreId = _site.ServisID
                });
            }

            if (result == null)
            {
                await _userDialogs.AlertAsync(AppResources.CheckInternetText, AppResources.InfoText, "Ok");
                return;
            }

            // The server's description is shown whatever the outcome.
            await _userDialogs.AlertAsync(result.Description, AppResources.InfoText, "Ok");
            // Only an OK status with a PEN registration closes the screen; any other answer keeps
            // the form for another try.
            if (result.StatusText == "OK" && result.RegistrationStatus == "PEN")
            {
                SendDetailedEvent("register_add_installation", "REGISTERED_WITH_PENDING_SITE", "user_type", "INTERNAL");
                await NavigationService.GoBack();
            }
        }

        /// <summary>
        /// An installation added on an approved site is registered on that site; then the screen
        /// closes. Products registered with a pending site have no installation yet.
        /// </summary>
        private async Task FinishAdding(BaseProductToAdd product)
        {
            // Products without an installation id, such as those registered with a pending site,
            // skip registration and only close the screen.
            if (!string.IsNullOrEmpty(product?.InstallationId))
            {
                RegisterInstallationOnSiteInternalOutput registered;
                using (_userDialogs.Loading(AppResources.PleaseWaitText))
                {
                    // Uses this form's site, so products returned by the popup are registered on
                    // the same site.
                    registered = await _productService.RegisterInstallationOnSiteInternal(product.InstallationId, _site.ServisID, UserEmail, product.Comment);
                }

                // A null registration answer shows a failure message, but the screen closes in
                // both cases.
                await _userDialogs.AlertAsync(registered == null ? AppResources.SmthWentWrongText : AppResources.ProductHasBeenSavedText, AppResources.InfoText, "Ok");
            }

            await NavigationService.GoBack();
        }

        #endregion

        #region Draft

        private void SwitchToDraftMode()
        {
            // Shown on each switch, whether or not draft mode was already on.
            ShowToast(AppResources.YouAreOfflineDraftSwitchedText, ToastType.Info);
            DraftMode = true;
        }

        private void CheckConnection()
        {
            // Called after a failed request: offline leads to draft mode, and online means the
            // server did not answer.
            if (!IsOnline)
            {
                SwitchToDraftMode();
            }
            else
            {
                ShowToast(AppResources.ServerConnectionProblemText, ToastType.Warning);
            }
        }

        private async Task ExecuteSaveDraftCommand()
        {
            // A draft needs only a serial number; the other fields may be empty.
            if (string.IsNullOrEmpty(SerialNumber))
            {
                ShowToast(AppResources.YouHaveToFillAllText, ToastType.Warning);
                return;
            }

            // The site, product group, category, status and separator are not part of a draft.
            var draft = new NewProductInternalDraft
            {
                SerialNumber = SerialNumber,
                ProductionYear = ProductionYear,
                Cid = Cid,
                Quantity = Quantity,
                Comment = Comment,
                QRCodeScanned = CurrentQrCode
            };

            if (_currentDraft != null)
            {
                // A reopened draft is saved under its original DraftId.
                draft.DraftId = _currentDraft.DraftId;
            }

            // Drafts of this form are stored under their own preference name, for the signed-in
            // user.
            SettingsService.UpdateDraftsArrayInternal(draft, UserEmail, PrefNames.ProductInternalDrafts, SettingsService.Action.ADD);

            await _userDialogs.ConfirmAsync(AppResources.DraftSavedYouCanFindOnPageText, AppResources.ConfirmText, "Ok", "");
            // The screen closes after the confirmation is dismissed.
            await NavigationService.GoBack();
        }

        #endregion

        /// <summary>
        /// A product form saved to be finished later.
        /// </summary>
        public class NewProductInternalDraft : Draft
        {
            public string SerialNumber { get; set; }
            public string ProductionYear { get; set; }
            public string Cid { get; set; }
            /// <summary>
            /// Kept as typed text; Init puts back "1" when it is empty.
            /// </summary>
            public string Quantity { get; set; }
            public string Comment { get; set; }
            public string QRCodeScanned { get; set; }
        }

        /// <summary>
        /// The product AddManyProductsPopup copies once per serial number.
        /// </summary>
        public class BaseProductToAdd
        {
            public string SerialNumber { get; set; }
            /// <summary>
            /// The parsed quantity, which is at least one after Validate.
            /// </summary>
            public int Quantity { get; set; }
            public string CCCode { get; set; }
            public string FoundCid { get; set; }
            public string Comment { get; set; }
            public string ManufacturingDate { get; set; }
            public string CommissioningDate { get; set; }
            public string PGCode { get; set; }
            public string StatusCode { get; set; }
            public double? Latitude { get; set; }
            public double? Longitude { get; set; }
            public double? Altitude { get; set; }
            /// <summary>
            /// Filled after AddInstallationInternal succeeds; FinishAdding registers the product on
            /// the site only when it is set.
            /// </summary>
            public string InstallationId { get; set; }
        }
    }
}
