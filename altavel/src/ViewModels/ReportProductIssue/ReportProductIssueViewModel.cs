/*
 * Drives the report-an-issue screen. The user finds a product by typed serial number, QR scan or
 * nameplate photo; the product's details and upload privilege are loaded; then a text report is
 * sent, with an optional attachment. Data returned by other pages comes in through ReverseInit,
 * which routes a chosen product, a scanned QR result or a plain serial into the same lookup
 * methods. State is shared through fields: _rawQrCode and the Errors and Warnings lists from a QR
 * check go into the report, and AttachmentPathIssue decides whether an upload follows. A report
 * reads ChoosenProduct and ProductDetails, so a product must have been loaded first.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using altavel.Controls;
using altavel.Resources;
using altavel.Custom.Bitmaps;
using Plugin.ContactService.Shared;
using Plugin.ContactService.Shared.Models;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;
using CameraViewModel = altavel.ViewModels.CameraViewModel;
using QRScannerViewModel = altavel.ViewModels.QRScannerViewModel;
using FilePicker = Xamarin.Essentials.FilePicker;
using altavel.Services.Interfaces;
using System.Linq;
using System.Collections.Generic;
using altavel.Models.Api.Product.Output;
using static altavel.Models.Api.Product.Output.ProductDetailsOutput;
using altavel.Models.Api.ReportIssue.Output;
using altavel.Services.Interfaces.Api;
using altavel.Services.Implementations.Api;
using altavel.ViewModels.ReportProductIssue.Internal;
using static altavel.Models.Api.Dictionary.Output.GetCidsNamesOutput;
using altavel.Models.Api.CheckIssues.Output;
using altavel.ViewModels.Products.Popups;
using static altavel.Models.Api.Site.Output.UserPrivilegesForSiteOutput;
using System.IO;
using Acr.UserDialogs;
using System.Collections.Generic;
using altavel.ViewModels.Base;
using altavel.Custom.Bitmaps;
using altavel.Models.Api.ReportProduct.Output;
using Plugin.Media;
using altavel.Services.Interfaces;
using Xamarin.Forms;
using Plugin.Permissions.Abstractions;
using altavel.Services.Interfaces.Api;
using altavel.Models.Api.File.Output;
using Plugin.Media.Abstractions;
using static altavel.Models.Api.Product.Output.ProductOutput;
using altavel.Resources;
using altavel.Custom.Bitmaps;
using altavel.Controls;

namespace altavel.ViewModels.ReportProductIssue
{
    public class ReportProductIssueViewModel : BasePageViewModel
    {
        private readonly IProductService _productService;
        private readonly IUserDialogs _userDialogs;
        private readonly IPermissionService _permissionService;
        private readonly IPhotoPickerService _photoPickerService;
        private readonly IReportProductIssueService _reportProductService;
        private readonly IFileService _fileService;
        private readonly INotificationService _notificationService;
        private readonly IDictionaryService _dictionaryService;
        private readonly ISiteService _siteService;


        public ReportProductIssueViewModel(INavigationService navigationService, ISettingsService settingsService, IProductService productService, IUserDialogs userDialogs, IPermissionService permissionService, IPhotoPickerService photoPickerService, IReportProductIssueService reportProductService, IFileService fileService, INotificationService notificationService, IDictionaryService dictionaryService, ISiteService siteService) : base(navigationService, settingsService)
        {
            _productService = productService;
            _userDialogs = userDialogs;
            _permissionService = permissionService;
            _photoPickerService = photoPickerService;
            _reportProductService = reportProductService;
            _fileService = fileService;
            _notificationService = notificationService;
            _dictionaryService = dictionaryService;
            _siteService = siteService;

            SearchSerialNumberCommand = new Command(async () => await ExecuteSearchSerialNumberCommand());
            SelectPictureCommand = new Command(async () => await ExecuteSelectPictureCommand());
            ScanNameplateCommand = new Command(async () => await ExecuteScanNameplateCommand());
            ScanNameplateFromPictureCommand = new Command(async () => await ExecuteScanNameplateFromPictureCommand());
            ScanQrCodeCommand = new Command(async () => await OnScanProductQrCode());
            ReportCommand = new Command(async () => ExecuteReportCommand());
            MoreProductDetailsCommand = new Command(async() => ExecuteMoreProductDetailsCommand());
            ClosePreview = new Command(async () => await ExecuteClosePreviewCommand());
            PickFileCommand = new Command(async () => await ExecutePickFileCommand());
            ClearAttachmentCommand = new Command(async () => ExecuteClearAttachmentCommand());
            ShowSerialEntryCommand = new Command(async () => ExecuteShowSerialEntryCommand());

            ScreenNameAnalytics = "Report an issue";
            AppBarText = AppResources.ReportAnIssueText;
        }

        /// <summary>
        /// When opened with a Product, only its MatServisId is copied into a fresh Product before
        /// its details are loaded. The serial search is hidden because the product is already
        /// known. Any other data leaves the screen in search mode.
        /// </summary>
        public override void Init(object data)
        {
            base.Init(data);
            if(data is Product)
            {
                Product argument = (Product)data;
                ProductChoosed(new Product() { MatServisId = argument.MatServisId });
                HideSearchSerial = true;
            }
        }

        /// <summary>
        /// Reads ProductDetails.SiteId, so ProductDetails must already be set. The attachment
        /// control shows when any privilege code contains UPLOAD_ISSUE_DOC as a substring. A null
        /// list leaves the visibility as it was.
        /// </summary>
        async Task SetPriviliges()
        {
            IList<Privilege> privilegies = await _siteService.GetUserPrivilegesForSite(ProductDetails.SiteId);

            if (privilegies != null)
            {
                Privilege result = privilegies.FirstOrDefault(x => x.PrivilegeCode.Contains("UPLOAD_ISSUE_DOC"));

                AddAttachmentVisibility = result != null;

            }
        }

        /// <summary>
        /// Handles data passed back from pages opened here. A Product loads its details, a ZXing
        /// Result is resolved as QR text, and a string becomes the serial number without a search.
        /// Other types are ignored.
        /// </summary>
        public override void ReverseInit(object data)
        {
            base.ReverseInit(data);

            if (data is Product) ProductChoosed(data);
            else if (data is Result) OnQrCodeRecieved(((Result)data).Text);
            else if (data is string) SerialNumber = data.ToString();
        }

        /// <summary>
        /// Opens this screen again without data, so HideSearchSerial stays false and the serial
        /// entry shows, then trims the navigation stack with RemovePageBetween.
        /// </summary>
        private void ExecuteShowSerialEntryCommand()
        {
            NavigationService.NavigateTo<ReportProductIssueViewModel>();
            NavigationService.RemovePageBetween();
        }


        /// <summary>
        /// Storage permission is checked, then photos permission; either one missing stops with a
        /// warning before the picker opens.
        /// </summary>
        private async Task ExecutePickFileCommand()
        {
            if (!await _permissionService.VerifyStoragePermission())
            {
                ShowToast(AppResources.TheAppDoesNotHaveStoragePermText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            if (!await _permissionService.VerifyPhotosPermission())
            {
                ShowToast(AppResources.TheAppDoesNotHavePhotosPermText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            PickFile();
        }

        /// <summary>
        /// Records the picked file's name, full path and size in bytes as text; a 2048-byte file
        /// gives "2048". It also shows the clear button. A cancelled pick, or a path that does not
        /// exist, changes nothing. Any exception from the picker or from file access ends in a
        /// warning toast.
        /// </summary>
        private async Task PickFile()
        {
            try
            {
                FileResult pickedFile = await FilePicker.PickAsync();

                if (pickedFile is null)
                    return;

                var path = pickedFile.FullPath;

                if (File.Exists(path))
                {
                    AttachmentFileNameIssue = pickedFile.FileName;
                    AttachmentPathIssue = path;
                    AttachmentFileSizeIssue = new FileInfo(path).Length.ToString();

                    ClearAttachmentVisibility = true;
                }
            }
            catch (Exception ex)
            {
                ShowToast(AppResources.CouldNotLoadFileText, ToastDRAVEVIO.ToastType.Warning);
            }
        }
        /// <summary>
        /// Emptying AttachmentPathIssue is what makes a later report skip the upload, since
        /// ExecuteReportCommand tests it with IsNullOrEmpty.
        /// </summary>
        private void ExecuteClearAttachmentCommand()
        {
            AttachmentFileNameIssue = string.Empty;
            AttachmentPathIssue = string.Empty;
            AttachmentFileSizeIssue = string.Empty;
            ClearAttachmentVisibility = false;
        }

        /// <summary>
        /// The details page receives a ReportIssueNavigationModel whose Product carries only the
        /// MatServisId.
        /// </summary>
        private void ExecuteMoreProductDetailsCommand()
        {
            NavigationService.NavigateTo<ProductDetailsViewModel>(
            new ReportIssueNavigationModel() { Product = new Product() {MatServisId = ChoosenProduct.MatServisId} }); 
        }
        /// <summary>
        /// Resolves scanned text through the report service; empty text does nothing. With no
        /// match, text under 20 characters (a 12-character code, say) is put into SerialNumber
        /// without searching, and longer text gives a not-found warning. A match with a serial
        /// keeps the raw text for the report, runs the serial search, then fetches that code's
        /// errors and warnings. A match without a serial gives a warning.
        /// </summary>
        private async Task OnQrCodeRecieved(string text)
        {
            if (!String.IsNullOrEmpty(text))
            {
                QrCodeProductOutput output = new QrCodeProductOutput();

                using (_userDialogs.Loading(AppResources.LoadingText))
                {
                    output = await _reportProductService.GetQrCodeProduct(text);

                }
                if (output == null && text.Length < 20)
                {
                    SerialNumber = text;
                }
                else if (output == null)
                {
                    ShowToast(AppResources.QRNotFoundText, ToastDRAVEVIO.ToastType.Warning);
                }
                else if (!String.IsNullOrEmpty(output.SerialNumber))
                {
                    _rawQrCode = text;
                    SerialNumber = output.SerialNumber;
                    await ExecuteSearchSerialNumberCommand();
                    await CheckIssues(text);

                }
                else
                {
                    ShowToast(AppResources.SNNotFoundText, ToastDRAVEVIO.ToastType.Warning);
                }

            }
        }
        /// <summary>
        /// Both lists are replaced only when the response carries both arrays. Otherwise they are
        /// reset to empty, so the report sends empty arrays rather than earlier ones, and the
        /// visibility flags keep their previous values.
        /// </summary>
        private async Task CheckIssues(string qrCode)
        {
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                CheckProductIssuesOutput output = await _productService.CheckProductIssues(qrCode);

                if (output != null && output.Errors != null && output.Warnings != null)
                {
                    Errors = new ObservableCollection<string>(output.Errors);
                    Warnings = new ObservableCollection<string>(output.Warnings);

                    WarningsVisibility = Warnings.Count != 0;
                    ErrorsVisibility = Errors.Count != 0;
                }
                else
                {
                    Errors = new ObservableCollection<string>();
                    Warnings = new ObservableCollection<string>();
                }
            }
        }

        /// <summary>
        /// Opens the scanner only with camera permission; a Result passed back to ReverseInit goes
        /// to OnQrCodeRecieved.
        /// </summary>
        public async Task OnScanProductQrCode()
        {
            if (await CheckCameraPermission())
            {
                await NavigationService.NavigateTo<QRScannerViewModel>();
            }
        }
        private async Task ExecuteSearchSerialNumberCommand()
        {
            // Split with a null separator cuts on any whitespace and drops empty parts, so the
            // join removes every space, tab and line break: " AB 12\t3 " becomes "AB123".
            if (SerialNumber != null) SerialNumber = string.Join("", SerialNumber.Split((string[])null, StringSplitOptions.RemoveEmptyEntries));

            // A whitespace-only entry also lands here, because stripping leaves it empty.
            if (String.IsNullOrEmpty(SerialNumber))
            {
                ShowToast(AppResources.PleaseProivideSNText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            ProductOutput output = new ProductOutput();

            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                output = await _productService.SearchProductsPerUser(UserEmail, SerialNumber, "1", "30");
            }

            if (output == null)
            {
                ShowToast(AppResources.SmthWentWrongText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            // With no match, the user is offered registration of a new product with this serial,
            // and the stack is cleared after navigating there. Declining offers the contact page
            // in the browser instead. Any matches are handed to a popup.
            if (output.Items == null || output.Items.Count == 0)
            {
                var result = await _userDialogs.ConfirmAsync(AppResources.InstallationNotFoundWantRegisterText, null, AppResources.YesText, AppResources.NoText);

                if (result)
                {
                    await NavigationService.NavigateTo<NewProductViewModel>(new ReportProductIssueInternalViewModel.ReportIssueInternalNavigationModel() { SerialNumber = SerialNumber});
                    NavigationService.ClearNavigationStack();
                }
                else
                {
                    var result2 = await _userDialogs.ConfirmAsync(AppResources.DoYouWantOpenCCText, null, AppResources.YesText, AppResources.NoText);

                    if (result2)
                    {
                        await Browser.OpenAsync("https://support.example/contact-us/Customer-Connect-Center");
                    }
                }

            }
            else
            {
                await NavigationService.PushPopup<FoundProductBySerialExternalPopupViewModel>(output.Items);
            }
        }

        /// <summary>
        /// Loads full details for the chosen product. On a null result a toast shows, both sections
        /// keep their previous visibility and privileges are not checked. SetPriviliges runs last
        /// because it reads ProductDetails.SiteId.
        /// </summary>
        private async Task ProductChoosed(object data)
        {
            ChoosenProduct = (Product)data;
            ProductDetails productDetails = new ProductDetails();

            using (_userDialogs.Loading(AppResources.LoadingText))
            {
                productDetails = await _productService.GetProductDetails(ChoosenProduct.MatServisId);

            }
            if (productDetails == null)
            {
                ShowToast(AppResources.SmthWentWrongText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            ProductDetails = productDetails;

            ProductDetailsVisibility = true;
            ReportIssueDetailsVisibility = true;

            SetPriviliges();
        }

        /// <summary>
        /// Permissions are checked first, then gallery support. The picked photo's path feeds the
        /// preview and is also kept in _selectedImagePath for scanning that picture.
        /// PhotoSize.Medium asks the media plugin to scale the image down.
        /// </summary>
        private async Task ExecuteSelectPictureCommand()
        {
            if (!await _permissionService.VerifyStoragePermission())
            {
                ShowToast(AppResources.TheAppDoesNotHaveStoragePermText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            if (!await _permissionService.VerifyPhotosPermission())
            {
                ShowToast(AppResources.TheAppDoesNotHavePhotosPermText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                ShowToast(AppResources.NoGalleryText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            var options = new PickMediaOptions
            {
                PhotoSize = PhotoSize.Medium
            };

            var mediaFile = await CrossMedia.Current.PickPhotoAsync(options);

            if (mediaFile is null)
                return;

            var path = mediaFile.Path;

            if (!string.IsNullOrEmpty(path))
            {
                SelectedImageSource = path;
                _selectedImagePath = path;
                IsImageVisible = true;
            }
        }

        /// <summary>
        /// Only hides the preview; _selectedImagePath stays set, so the picture can still be
        /// scanned.
        /// </summary>
        private async Task ExecuteClosePreviewCommand()
        {
            IsImageVisible = false;
        }

        private async Task ExecuteScanNameplateCommand()
        {
            if (await CheckCameraPermission())
            {
                await NavigationService.NavigateTo<CameraViewModel>();
            }
        }

        /// <summary>
        /// Loads the last picked photo as a bitmap and hands it to the camera page, rather than
        /// opening the camera with no data.
        /// </summary>
        private async Task ExecuteScanNameplateFromPictureCommand()
        {
            if (await CheckCameraPermission())
            {
                var bitmap = BitmapExtensions.LoadBitmapFromPath(_selectedImagePath);

                await NavigationService.NavigateTo<CameraViewModel>(bitmap);
            }
        }

        /// <summary>
        /// Each time the user chooses to grant, the method calls itself and checks permission
        /// again. It repeats until permission is present or the user cancels.
        /// </summary>
        public async Task<bool> CheckCameraPermission()
        {
            if (!await _permissionService.VerifyCameraPermission())
            {
                if (await _userDialogs.ConfirmAsync(AppResources.ThisApplicationNeedsCameraPermQRSNText, AppResources.PermissionText, AppResources.GrantPermissionText, AppResources.CancelText))
                {
                    return await CheckCameraPermission();
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Only the description is required; a null or empty EvaluationMessage stops the report
        /// with a warning.
        /// </summary>
        private bool ValidateReport()
        {
            if (string.IsNullOrEmpty(EvaluationMessage))
            {
                ShowToast(AppResources.DescriptionEmptyText, ToastDRAVEVIO.ToastType.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the issue with the raw QR text and the current error and warning lists. A null
        /// response gives an offline alert or a generic toast, depending on IsOnline. A code other
        /// than "2" shows the server's description. Code "2" sends the notification, then either
        /// uploads the attachment or shows the success alert and goes back.
        /// </summary>
        private async Task ExecuteReportCommand()
        {
            if (!ValidateReport()) return;

            // These locals hide the Errors and Warnings properties within this method. They stay
            // null unless the backing fields exist, and ToArray makes them copies.
            string[] Warnings = null;
            string[] Errors = null;

            if (_errors != null) Errors = _errors.ToArray();
            if (_warnings != null) Warnings = _warnings.ToArray();

            AddIssueOutput output = new AddIssueOutput();

            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {

                output = await _reportProductService.AddIssue(UserEmail, ChoosenProduct.MatServisId, EvaluationMessage, _rawQrCode, Warnings, Errors, ExternallyVisible, SendToSalesForceIssue);

                if (output == null)
                {
                    if (!IsOnline)
                    {
                        await _userDialogs.AlertAsync(AppResources.ReportIssueOnlineModeText);

                    }
                    else
                    {
                        ShowToast(AppResources.SmthWentWrongText, ToastDRAVEVIO.ToastType.Warning);
                    }
                }
                else if (output.Code != "2")
                {
                    ShowToast(output.Description, ToastDRAVEVIO.ToastType.Error);
                }
                else
                {
                    // output.Item is the new issue's id; it names the issue in the notification
                    // and is the upload target.
                    SendIssueNotification(output.Item.ToString());

                    // When this flag is set, an extra analytics event is recorded; the same flag
                    // is also sent with the report and the notification.
                    if (SendToSalesForceIssue)
                    {
                        SendDetailedEvent("sended_to_sf", "REPORT_ISSUE", "user_type", "EXTERNAL", "default");
                    }

                    if (!string.IsNullOrEmpty(AttachmentPathIssue))
                    {
                        await SendAttachmentIssue(output.Item);
                    }
                    else
                    {
                        await _userDialogs.AlertAsync(AppResources.IssueReportedText);
                        SendDetailedEvent("report_issue",
                            "ADDED_WITHOUT_PHOTO",
                            "user_type", "EXTERNAL",
                            "default");
                        await NavigationService.GoBack(ProductDetailsViewModel.AddedEvent.ReportIssueAdded);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the notification from the user's profile, the loaded ProductDetails and the issue
        /// text. The category name comes from a CID lookup only when the product has a CID and the
        /// lookup returns code 2 with items. Otherwise the empty CidDetails created first supplies
        /// its default.
        /// </summary>
        private async Task SendIssueNotification(string issueId)
        {
            CidDetails cidDetails = new CidDetails();

            if (!String.IsNullOrEmpty(ChoosenProduct.CID))
            {
                var output = await _dictionaryService.GetCidsNames(UserEmail, new List<string> { ChoosenProduct.CID });

                if (output != null && output.Code == 2 && output.Items != null && output.Items.Count > 0)
                {
                    cidDetails = output.Items.FirstOrDefault(x => x.Cid == ChoosenProduct.CID);
                }

            }
            _notificationService.NotifyIssue(new altavel.Models.Api.Notification.Input.NotifyIssueInput.NotifyIssueData() { UserInput = new altavel.Models.Api.Notification.Input.NotifyIssueInput.User() { Name = UserName, Surname = UserSurname, Email = UserEmail, ContactNumber = UserPhoneNumber, CountryCode = UserCountryCode },
                LocationInput = new altavel.Models.Api.Notification.Input.NotifyIssueInput.Location() { Name = ProductDetails.SiteName, Country = ProductDetails.CountryName, ZipCode = ProductDetails.SiteZipCode, City = ProductDetails.CityName },
                ProductInput = new altavel.Models.Api.Notification.Input.NotifyIssueInput.Product() { Id = ProductDetails.ServisId, Description = ProductDetails.Description, Type = ProductDetails.TypeCode, Cid = ProductDetails.CID, ProductName = ProductDetails.ProductName, CategoryCode = ProductDetails.CategoryCode, CategoryName = cidDetails.CategoryName, ProductGroupName = ProductDetails.ProductGroupName, SerialNumber = ProductDetails.SerialNumber, StatusCode = ProductDetails.Status, Manufacturer = ProductDetails.DRAVEVIOManufacturer, DeliveryDate = ProductDetails.DeliveryDate, CommissioningDate = ProductDetails.CommisioningDate },
                IssueInput = new altavel.Models.Api.Notification.Input.NotifyIssueInput.Issue() { Id = issueId, IsForCase = SendToSalesForceIssue, IssueContent = EvaluationMessage, QrCodeRaw = _rawQrCode } });

        }
        /// <summary>
        /// Uploads the attachment against the issue id. On failure the user may retry, which calls
        /// this method again, and that inner call shows its own outcome and navigates back. This
        /// call's outputFile is still not 2 afterwards, so the final block is skipped and nothing
        /// is shown twice.
        /// </summary>
        private async Task SendAttachmentIssue(int id)
        {
            UploadAttachmentFileOutput outputFile;
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                outputFile = await _fileService.UploadAttachmentFile(UserEmail, id.ToString(), DocumentService.DocumentTypeInternal.InstallationIssue, false, AttachmentPathIssue, "", true);
            }

            if (outputFile == null || outputFile.Code != 2)
            {
                var retry = false;
                // Code 1 means no upload right. Only an acknowledgement is shown, and because
                // retry stays false, the path falls through to "added without file".
                if (outputFile != null && outputFile.Code == 1)
                {
                    await _userDialogs.ConfirmAsync(AppResources.YouDontHaveARToUploadFileText, AppResources.InfoText, "Ok", null);
                }
                else
                {
                    retry = await _userDialogs.ConfirmAsync(AppResources.IssueAddedButFileErrorText, AppResources.InfoText, AppResources.YesText, AppResources.NoText);
                }
                if (retry)
                {
                    await SendAttachmentIssue(id);
                }
                else
                {

                    await _userDialogs.AlertAsync(AppResources.IssueAddedWithoutFileText);
                    SendDetailedEvent("report_issue",
                        "ADDED_WITHOUT_PHOTO",
                        "user_type", "EXTERNAL",
                        "default");
                    await NavigationService.GoBack(ProductDetailsViewModel.AddedEvent.ReportIssueAdded);
                    return;
                }
            }

            // Reached with code 2 only when this call's upload succeeded; a declined retry has
            // already returned above.
            if (outputFile != null && outputFile.Code == 2)
            {
                await _userDialogs.AlertAsync(AppResources.IssueReportedWithFileText);
                SendDetailedEvent("report_issue",
                    "ADDED_WITH_PHOTO",
                    "user_type", "EXTERNAL",
                    "default");
                await NavigationService.GoBack(ProductDetailsViewModel.AddedEvent.ReportIssueAdded);
            }
        }

        /// <summary>
        /// Payload passed to the details page, carrying the product to show.
        /// </summary>
        public class ReportIssueNavigationModel
        {
            public Product Product { get; set; }
        }
        #region --Properties--

        public Product ChoosenProduct
        {
            get => _choosenProduct;
            set => SetProperty(ref _choosenProduct, value);
        }

        public altavel.Models.Api.Product.Output.ProductDetailsOutput.ProductDetails ProductDetails
        {
            get => _productDetails;
            set => SetProperty(ref _productDetails, value);
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set => SetProperty(ref _serialNumber, value);
        }

        public bool IsImageVisible
        {
            get => _isImageVisible;
            set => SetProperty(ref _isImageVisible, value);
        }

        public ImageSource SelectedImageSource
        {
            get => _selectedImageSource;
            set => SetProperty(ref _selectedImageSource, value);
        }

        public string EvaluationMessage
        {
            get => _evaluationMessage;
            set => SetProperty(ref _evaluationMessage, value);
        }

        /// <summary>
        /// Replaced as a whole by CheckIssues; its backing field is copied into the report.
        /// </summary>
        public ObservableCollection<string> Warnings
        {
            get => _warnings;
            set => SetProperty(ref _warnings, value);
        }
        public ObservableCollection<string> Errors
        {
            get => _errors;
            set => SetProperty(ref _errors, value);
        }

        public bool SendToSalesForceIssue
        {
            get => _sendToSalesForceIssue;
            set => SetProperty(ref _sendToSalesForceIssue, value);
        }

        public bool ExternallyVisible
        {
            get => _externallyVisible;
            set => SetProperty(ref _externallyVisible, value);
        }

        public bool WarningsVisibility
        {
            get => _warningsVisibility;
            set => SetProperty(ref _warningsVisibility, value);
        }
        public bool ErrorsVisibility
        {
            get => _errorsVisibility;
            set => SetProperty(ref _errorsVisibility, value);
        }

        public bool ProductDetailsVisibility
        {
            get => _productDetailsVisibility;
            set => SetProperty(ref _productDetailsVisibility, value);
        }

        public bool ReportIssueDetailsVisibility
        {
            get => _reportIssueDetailsVisibility;
            set => SetProperty(ref _reportIssueDetailsVisibility, value);
        }

        public string AttachmentFileNameIssue
        {
            get => _attachmentFileNameIssue;
            set => SetProperty(ref _attachmentFileNameIssue, value);
        }

        /// <summary>
        /// When non-empty, an upload follows a successful report. PickFile sets it and
        /// ExecuteClearAttachmentCommand empties it.
        /// </summary>
        public string AttachmentPathIssue
        {
            get => _attachmentPathIssue;
            set => SetProperty(ref _attachmentPathIssue, value);
        }

        public string AttachmentFileSizeIssue
        {
            get => _attachmentFileSizeIssue;
            set => SetProperty(ref _attachmentFileSizeIssue, value);
        }

        public bool ClearAttachmentVisibility
        {
            get => _clearAttachmentVisibility;
            set => SetProperty(ref _clearAttachmentVisibility, value);
        }

        public bool HideSearchSerial
        {
            get => _hideSearchSerial;
            set => SetProperty(ref _hideSearchSerial, value);
        }

        /// <summary>
        /// Set only by SetPriviliges, from the site's privilege codes.
        /// </summary>
        public bool AddAttachmentVisibility
        {
            get => _addAttachmentVisibility;
            set => SetProperty(ref _addAttachmentVisibility, value);
        }
        #endregion



        #region --Commands--

        public Command SearchSerialNumberCommand { get; set; }

        public Command SelectPictureCommand { get; set; }

        public Command ScanNameplateCommand { get; set; }

        public Command ScanNameplateFromPictureCommand { get; set; }

        public Command ScanQrCodeCommand { get; set; }

        public Command PickPhotoCommand { get; set; }

        public Command DeletePhotoCommand { get; set; }

        public Command ReportCommand { get; set; }

        public Command MoreProductDetailsCommand { get; set; }

        public Command ClosePreview { get; set; }
        public Command PickFileCommand { get; set; }
        public Command ClearAttachmentCommand { get; set; }
        public Command ShowSerialEntryCommand { get; set; }
        #endregion

        #region --Attributes--
        private bool _addAttachmentVisibility;
        private bool _hideSearchSerial;

        private string _attachmentFileNameIssue;
        private string _attachmentPathIssue;
        private string _attachmentFileSizeIssue;
        public bool _clearAttachmentVisibility;

        private bool _reportIssueDetailsVisibility;
        private bool _productDetailsVisibility;

        private ObservableCollection<string> _warnings;
        private ObservableCollection<string> _errors;

        private string _serialNumber;
        private Product _choosenProduct;
        private altavel.Models.Api.Product.Output.ProductDetailsOutput.ProductDetails _productDetails;

        private bool _isImageVisible;
        private ImageSource _selectedImageSource;
        /// <summary>
        /// Path of the last gallery photo; it stays set after the preview closes and feeds
        /// nameplate scanning.
        /// </summary>
        private string _selectedImagePath;
        /// <summary>
        /// Set only when a QR code resolves to a serial; otherwise it is null in both the report
        /// and the notification.
        /// </summary>
        private string _rawQrCode;

        private string _evaluationMessage;
        private bool _sendToSalesForceIssue;
        private bool _externallyVisible;
        private bool _warningsVisibility;
        private bool _errorsVisibility;
        #endregion
    }
}
