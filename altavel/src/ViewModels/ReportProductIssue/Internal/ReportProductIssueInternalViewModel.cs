/*
 * Runs the internal "report an issue" page: the user finds an installed product and then either
 * files an issue against it or adds a recommended service for it. A product can arrive in several
 * ways. Init can hand over product details. ReverseInit can return a pick from the search popup, a
 * QR scan result or a serial string. Every route ends in ProductChoosed, which loads
 * ProductDetails and picks the form to show. ExecuteReportCommand and ExecuteRegisterRSCommand
 * validate the form, call the API (where Code "2" means success), send a notification, upload any
 * attached file and then navigate back. ChoosenProduct must be set before either command runs,
 * because both read its InstallationId and SiteId.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using altavel.Controls;
using altavel.Models.Api.CheckIssues.Output;
using altavel.Models.Api.File.Output;
using altavel.Models.Api.Product.Output.Internal;
using altavel.Models.Api.ReportIssue.Output;
using altavel.Models.Api.ReportProduct.Output;
using altavel.Models.Api.Site.Output.Internal;
using altavel.Resources;
using altavel.Services.Implementations.Api;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using altavel.ViewModels.Products.Internal;
using altavel.ViewModels.Products.Popups;
using altavel.ViewModels.RecommendedServices.Popups;
using Plugin.Media.Abstractions;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;
using static altavel.Services.Implementations.Api.DocumentService;
using Bitmaps = altavel.Custom.Bitmaps;
using Size = Plugin.Media.Abstractions.PhotoSize;
using ToastType = altavel.Controls.ToastDRAVEVIO.ToastType;
using RSNotification = altavel.Models.Api.Notification.Input.NotifyRSInput;
using IssueNotification = altavel.Models.Api.Notification.Input.NotifyIssueInput;


namespace altavel.ViewModels.ReportProductIssue.Internal
{
    public class ReportProductIssueInternalViewModel : BasePageViewModel
    {
        #region -- Public properties --
        /// <summary>
        /// The product that the issue or service is filed against. Only ProductChoosed sets it. Its
        /// InstallationId, SiteId and descriptive fields feed every later API call and notification
        /// payload.
        /// </summary>
        public SearchProductInternalOutput.SearchProductInternal ChoosenProduct
        {
            get => _choosenProduct;
            set => SetProperty(ref _choosenProduct, value);
        }

        /// <summary>
        /// The detail record loaded for ChoosenProduct. EmailToCaseFlag,
        /// HasAddRecommendedServiceAccess and Cid on this record decide which options and forms are
        /// shown.
        /// </summary>
        public ProductDetailsInternalOutput.ProductDetailsInternal ProductDetails
        {
            get => _productDetails;
            set => SetProperty(ref _productDetails, value);
        }

        /// <summary>
        /// Filled by typing, by a string returned to ReverseInit, or by a resolved QR code. The
        /// search strips all whitespace from it before querying.
        /// </summary>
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

        /// <summary>
        /// The setter also recomputes NoPhotosAddedVisibility, so the placeholder shows only while
        /// no photo is set. Null and "" both count as no photo.
        /// </summary>
        public string AddedPhoto
        {
            get => _addedPhoto;
            set
            {
                SetProperty(ref _addedPhoto, value);

                NoPhotosAddedVisibility = string.IsNullOrEmpty(AddedPhoto);
            }
        }

        public bool NoPhotosAddedVisibility
        {
            get => _noPhotosAddedVisibility;
            set => SetProperty(ref _noPhotosAddedVisibility, value);
        }

        public bool ReportIssueDetailsVisibility
        {
            get => _reportIssueDetailsVisibility;
            set => SetProperty(ref _reportIssueDetailsVisibility, value);
        }

        public bool RecommendedServiceVisibility
        {
            get => _recommendedServiceVisibility;
            set => SetProperty(ref _recommendedServiceVisibility, value);
        }

        /// <summary>
        /// Setting any value, even false, forces the issue form visible and the recommended-service
        /// form hidden. ShowAddRecommendedService uses this to reveal the toggle with the issue
        /// form as the default.
        /// </summary>
        public bool ToggleVisibility
        {
            get => _toggleVisibility;
            set
            {
                SetProperty(ref _toggleVisibility, value);

                RecommendedServiceVisibility = false;
                ReportIssueDetailsVisibility = true;
            }
        }

        /// <summary>
        /// True shows the issue form and false shows the recommended-service form. After this
        /// setter the two visibility flags are always opposite. ExecuteToggle is the only code here
        /// that assigns it.
        /// </summary>
        public bool IsToggled
        {
            get => _isToggled;
            set
            {
                SetProperty(ref _isToggled, value);

                RecommendedServiceVisibility = !IsToggled;
                ReportIssueDetailsVisibility = IsToggled;
            }
        }

        public string EvaluationMessage
        {
            get => _evaluationMessage;
            set => SetProperty(ref _evaluationMessage, value);
        }

        /// <summary>
        /// Filled by CheckIssues after a QR code resolves. ExecuteReportCommand sends these as
        /// arrays, together with Errors.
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

        /// <summary>
        /// Passed to AddIssueInternal and as IsForCase in the issue notification. When true, a
        /// successful report also logs the "sended_to_sf" analytics event.
        /// </summary>
        public bool SendToSalesForceIssue
        {
            get => _sendToSalesForceIssue;
            set => SetProperty(ref _sendToSalesForceIssue, value);
        }

        /// <summary>
        /// Copied from ProductDetails.EmailToCaseFlag each time a product is chosen.
        /// </summary>
        public bool SendToSalesForceIssueVisibility
        {
            get => _sendToSalesForceIssueVisibility;
            set => SetProperty(ref _sendToSalesForceIssueVisibility, value);
        }

        /// <summary>
        /// Sent with the new issue. A response Code "1" from AddIssueInternal leads to the alert
        /// tied to this setting.
        /// </summary>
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

        /// <summary>
        /// The value itself carries no meaning. ResetToggle flips it on every product choice, so
        /// each choice is a change that a binding can react to.
        /// </summary>
        public bool InitToggle
        {
            get => _initToggle;
            set => SetProperty(ref _initToggle, value);
        }

        /// <summary>
        /// Flipped in ConfirmIssueReporting when the user agrees to add a service right after
        /// reporting an issue.
        /// </summary>
        public bool RSToggle
        {
            get => _rsToggle;
            set => SetProperty(ref _rsToggle, value);
        }
        public bool PhotoExternallyVisible
        {
            get => _photoExternallyVisible;
            set => SetProperty(ref _photoExternallyVisible, value);
        }
        /// <summary>
        /// PickFile fills the RS attachment fields only while the recommended-service form is
        /// visible. A non-empty AttachmentPathRS makes ExecuteRegisterRSCommand upload the file
        /// after the service is created.
        /// </summary>
        public string AttachmentFileNameRS
        {
            get => _attachmentFileNameRS;
            set => SetProperty(ref _attachmentFileNameRS, value);
        }
        public string AttachmentPathRS
        {
            get => _attachmentPathRS;
            set => SetProperty(ref _attachmentPathRS, value);
        }
        /// <summary>
        /// The file length in bytes, as a string. It is set only when the file exists at the picked
        /// path.
        /// </summary>
        public string AttachmentFileSizeRS
        {
            get => _attachmentFileSizeRS;
            set => SetProperty(ref _attachmentFileSizeRS, value);
        }
        /// <summary>
        /// Passed as the visibility argument when the RS attachment is uploaded.
        /// </summary>
        public bool RSFileExternallyVisible
        {
            get => _rSFileExternallyVisible;
            set => SetProperty(ref _rSFileExternallyVisible, value);
        }
        /// <summary>
        /// PickFile fills the issue attachment fields while the recommended-service form is hidden.
        /// A non-empty AttachmentPathIssue makes ExecuteReportCommand upload the file after the
        /// issue is created.
        /// </summary>
        public string AttachmentFileNameIssue
        {
            get => _attachmentFileNameIssue;
            set => SetProperty(ref _attachmentFileNameIssue, value);
        }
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
        /// <summary>
        /// Passed as the visibility argument when the issue attachment is uploaded.
        /// </summary>
        public bool IssueFileExternallyVisible
        {
            get => _issueFileExternallyVisible;
            set => SetProperty(ref _issueFileExternallyVisible, value);
        }
        public bool ClearAttachmentRSVisibility
        {
            get => _clearAttachmentRSVisibility;
            set => SetProperty(ref _clearAttachmentRSVisibility, value);
        }
        public bool ClearAttachmentIssueVisibility
        {
            get => _clearAttachmentIssueVisibility;
            set => SetProperty(ref _clearAttachmentIssueVisibility, value);
        }
        /// <summary>
        /// Set true by Init when the page opens with product details already known.
        /// </summary>
        public bool HideSearchSerial
        {
            get => _hideSearchSerial;
            set => SetProperty(ref _hideSearchSerial, value);
        }
        /// <summary>
        /// Sent to AddRecommendedServiceInternal and as IsForCase in the RS notification. When
        /// true, a created service also logs the "sended_to_sf" analytics event.
        /// </summary>
        public bool SendToSF
        {
            get => _sendToSF;
            set => SetProperty(ref _sendToSF, value);
        }
        /// <summary>
        /// The display value of a service type, chosen in the services popup and returned through
        /// ReverseInit. ExecuteRegisterRSCommand maps it back to its key through _services.
        /// </summary>
        public string SelectedService
        {
            get => _selectedService;
            set => SetProperty(ref _selectedService, value);
        }

        /// <summary>
        /// Starts at today's date. It is sent as a year-month-day string with dashes.
        /// </summary>
        public DateTime SelectedDate
        {
            get => _selectedDate;
            set => SetProperty(ref _selectedDate, value);
        }
        public string Details
        {
            get => _details;
            set => SetProperty(ref _details, value);
        }
        public string ManualPrice
        {
            get => _manualPrice;
            set
            {
                // Commas become dots, so a decimal typed with a comma goes out with a dot: "12,50"
                // is stored as "12.50". Null and "" pass through unchanged.
                value = !string.IsNullOrEmpty(value) ? value.Replace(",", ".") : value;
                SetProperty(ref _manualPrice, value);
            }
        }
        /// <summary>
        /// Sent as typed. Unlike ManualPrice, it gets no comma replacement.
        /// </summary>
        public string ManualHours
        {
            get => _manualHours;
            set => SetProperty(ref _manualHours, value);
        }
        #endregion

        #region -- Private fields --
        // Services
        private readonly IProductService _productService;
        /// <summary>
        /// Drives the loading overlays (disposed at the end of each using block), confirm prompts
        /// and alerts throughout the page.
        /// </summary>
        private readonly IUserDialogs _userDialogs;
        private readonly IPermissionService _permissionService;
        private readonly IPhotoPickerService _photoPickerService;
        /// <summary>
        /// Resolves QR codes and creates issues. Product search, details, service types and issue
        /// checks go through _productService.
        /// </summary>
        private readonly IReportProductIssueService _reportProductService;
        private readonly IFileService _fileService;
        private readonly INotificationService _notificationService;
        private readonly IDictionaryService _dictionaryService;
        private readonly ISiteService _siteService;

        // Private fields
        private bool _hideSearchSerial;
        private string _attachmentFileNameRS;
        private string _attachmentPathRS;
        private string _attachmentFileSizeRS;
        private bool _rSFileExternallyVisible;

        private bool _clearAttachmentRSVisibility;
        private bool _clearAttachmentIssueVisibility;

        private string _attachmentFileNameIssue;
        private string _attachmentPathIssue;
        private string _attachmentFileSizeIssue;
        private bool _issueFileExternallyVisible;
        private bool _initToggle;
        private bool _rsToggle;
        private bool _productDetailsVisibility;


        private ObservableCollection<string> _warnings;
        private ObservableCollection<string> _errors;
        private string _serialNumber;
        /// <summary>
        /// Gives SelectedDate its today default when the page is created.
        /// </summary>
        private DateTime _selectedDate = DateTime.Today;
        private SearchProductInternalOutput.SearchProductInternal _choosenProduct;
        private ProductDetailsInternalOutput.ProductDetailsInternal _productDetails;

        private bool _isImageVisible;
        private ImageSource _selectedImageSource;
        /// <summary>
        /// Path of the photo picked from the gallery. ExecuteScanNameplateFromPictureCommand loads
        /// its bitmap from here. It stays null until a photo is picked, and closing the preview
        /// does not clear it.
        /// </summary>
        private string _selectedImagePath;
        private string _addedPhoto;

        /// <summary>
        /// Starts true to match AddedPhoto starting as null.
        /// </summary>
        private bool _noPhotosAddedVisibility = true;

        private bool _reportIssueDetailsVisibility;
        private bool _recommendedServiceVisibility;
        private bool _isToggled;
        private bool _toggleVisibility;
        private string _evaluationMessage;
        private bool _sendToSalesForceIssue;
        private bool _sendToSalesForceIssueVisibility;
        private bool _externallyVisible;
        /// <summary>
        /// Set only when a scanned QR code resolves to a serial. It is then sent with the issue and
        /// its notification. For a typed serial it stays null.
        /// </summary>
        private string _rawQrCode;

        private bool _warningsVisibility;
        private bool _errorsVisibility;
        private bool _photoExternallyVisible;

        private string _selectedService;
        private string _details;
        private string _manualPrice;
        private string _manualHours;

        private bool _sendToSF;

        /// <summary>
        /// Service types for the chosen product, loaded by InitServiceTypes and null until then. It
        /// gates the services popup and maps SelectedService back to a key.
        /// </summary>
        private List<ServiceTypesInternalOutput.ServiceType> _services;

        #endregion

        #region -- Commands --
        /// <summary>
        /// Each command wraps one private handler below. Most handlers check permissions or input
        /// and show a toast instead of throwing.
        /// </summary>
        public Command SearchSerialNumberCommand { get; set; }
        public Command SelectPictureCommand { get; set; }
        public Command ScanNameplateCommand { get; set; }
        public Command ScanNameplateFromPictureCommand { get; set; }
        public Command ScanQrCodeCommand { get; set; }
        public Command SelectServiceCommand { get; set; }
        /// <summary>
        /// Takes a string parameter: "1" selects the issue form and any other string selects the
        /// recommended-service form.
        /// </summary>
        public Command TypeOfAction { get; set; }
        public Command ReportCommand { get; set; }
        public Command AddRecommendedServiceCommand { get; set; }
        public Command MoreProductDetailsCommand { get; set; }
        public Command ClosePreview { get; set; }
        public Command PickFileCommand { get; set; }
        public Command ClearAttachmentIssueCommand { get; set; }
        public Command ClearAttachmentRSCommand { get; set; }
        public Command ShowSerialEntryCommand { get; set; }
        #endregion

        #region -- Constructors --
        /// <summary>
        /// Stores the injected services, builds the commands and sets the analytics screen name and
        /// the app bar title. No data loads until Init or ReverseInit supplies a product.
        /// </summary>
        public ReportProductIssueInternalViewModel(
            INavigationService navigationService,
            ISettingsService settingsService,
            IProductService productService,
            IUserDialogs userDialogs,
            IPermissionService permissionService,
            IPhotoPickerService photoPickerService,
            IReportProductIssueService reportProductService,
            IFileService fileService,
            INotificationService notificationService,
            IDictionaryService dictionaryService,
            ISiteService siteService) : base(navigationService, settingsService)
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
            SelectServiceCommand = new Command(async () => ExecuteSelectServiceCommand());
            TypeOfAction = new Command((x) => ExecuteToggle(x));
            ReportCommand = new Command(async () => ExecuteReportCommand());
            AddRecommendedServiceCommand = new Command(async () => ExecuteRegisterRSCommand());
            MoreProductDetailsCommand = new Command(async () => ExecuteMoreProductDetailsCommand());
            ClosePreview = new Command(async () => await ExecuteClosePreviewCommand());
            PickFileCommand = new Command(async () => await ExecutePickFileCommand());
            ClearAttachmentIssueCommand = new Command(async () => ExecuteClearAttachmentIssueCommand());
            ClearAttachmentRSCommand = new Command(async () => ExecuteClearAttachmentRSCommand());
            ShowSerialEntryCommand = new Command(async () => ExecuteShowSerialEntryCommand());

            ScreenNameAnalytics = "Report an issue";
            AppBarText = AppResources.ReportAnIssueText;
        }
        #endregion

        /// <summary>
        /// When opened with ProductDetailsInternal, the fields are copied into the
        /// SearchProductInternal shape. The product then takes the same ProductChoosed path as a
        /// search result, with StatusName going into Status. Any other data only reaches the base
        /// class.
        /// </summary>
        public override void Init(object data)
        {
            base.Init(data);

            if (data is ProductDetailsInternalOutput.ProductDetailsInternal)
            {
                ProductDetailsInternalOutput.ProductDetailsInternal product = (ProductDetailsInternalOutput.ProductDetailsInternal)data;
                ProductChoosed(new SearchProductInternalOutput.SearchProductInternal()
                {
                    InstallationId = product.InstallationId,
                    Cid = product.Cid,
                    Manufacturer = product.Manufacturer,
                    ManufacturingDate = product.ManufacturingDate,
                    SerialNumber = product.SerialNumber,
                    CategoryName = product.CategoryName,
                    CategoryCode = product.CategoryCode,
                    CountryCode = product.CountryCode,
                    CustomerTag = product.CustomerTag,
                    DeliveryDate = product.DeliveryDate,
                    Description = product.Description,
                    ProductGroup = product.ProductGroup,
                    ProductGroupName = product.ProductGroupName,
                    SiteId = product.SiteId,
                    Status = product.StatusName,
                    ProductName = product.ProductName
                });

                // The product is fixed, so the serial search UI is hidden.
                HideSearchSerial = true;
            }
        }

        /// <summary>
        /// Receives results from pages and popups opened here. A SearchProductInternal comes from
        /// the found-products popup, a ZXing Result from the QR scanner, and a SelectRSPopupMessage
        /// from the services popup. A bare string is taken as a serial number.
        /// </summary>
        public override void ReverseInit(object data)
        {
            base.ReverseInit(data);

            if (data is SearchProductInternalOutput.SearchProductInternal)
            {
                ProductChoosed(data);
            }
            else if (data is Result)
            {
                // Result.Text is the decoded content of the scanned code. OnQrCodeRecieved
                // resolves it to a product.
                OnQrCodeRecieved(((Result)data).Text);
            }
            else if (data is string)
            {
                // Only fills the field. The user still has to run the search.
                SerialNumber = data.ToString();
            }

            // Checked separately from the chain above. A popup message is none of the earlier
            // types, so at most one branch applies.
            if (data is SelectRSPopupMessage)
            {
                SelectRSPopupMessage popupResult = (SelectRSPopupMessage)data;
                SelectedService = popupResult.SelectedService;
            }
        }

        #region -- Command executions --
        /// <summary>
        /// Opens a new instance of this same page with no data, so HideSearchSerial stays false
        /// there and the serial search is shown.
        /// </summary>
        private void ExecuteShowSerialEntryCommand()
        {
            NavigationService.NavigateTo<ReportProductIssueInternalViewModel>();
            NavigationService.RemovePageBetween();
        }

        /// <summary>
        /// Storage permission is checked first, then photos permission. Either one missing shows
        /// its own toast and stops before the picker opens.
        /// </summary>
        private async Task ExecutePickFileCommand()
        {
            var hasPermissions = await _permissionService.VerifyStoragePermission();
            if (!hasPermissions)
            {
                ShowToast(AppResources.TheAppDoesNotHaveStoragePermText, ToastType.Warning);
                return;
            }

            var photosPermissions = await _permissionService.VerifyPhotosPermission();
            if (!photosPermissions)
            {
                ShowToast(AppResources.TheAppDoesNotHavePhotosPermText, ToastType.Warning);
                return;
            }

            PickFile();
        }

        /// <summary>
        /// The attachment slot depends on which form is visible at pick time: the
        /// recommended-service form gets the RS fields and the issue form gets the issue fields. An
        /// exception from the picker becomes a toast.
        /// </summary>
        private async Task PickFile()
        {
            try
            {
                var file = await FilePicker.PickAsync();
                // Null means the user closed the picker without choosing.
                if (file == null)
                {
                    return;
                }

                var filePath = file.FullPath;

                if (RecommendedServiceVisibility == true)
                {
                    AttachmentFileNameRS = file.FileName;
                    AttachmentPathRS = filePath;
                    if (System.IO.File.Exists(filePath))
                    {
                        AttachmentFileSizeRS = new System.IO.FileInfo(filePath).Length.ToString();
                    }
                    ClearAttachmentRSVisibility = true;
                    return;
                }

                AttachmentFileNameIssue = file.FileName;
                AttachmentPathIssue = filePath;
                if (System.IO.File.Exists(filePath))
                {
                    AttachmentFileSizeIssue = new System.IO.FileInfo(filePath).Length.ToString();
                }
                ClearAttachmentIssueVisibility = true;
            }
            catch (Exception)
            {
                ShowToast(AppResources.CouldNotLoadFileText, ToastType.Warning);
            }
        }

        /// <summary>
        /// Empties the RS attachment fields. An empty AttachmentPathRS means
        /// ExecuteRegisterRSCommand skips the upload.
        /// </summary>
        private void ExecuteClearAttachmentRSCommand()
        {
            AttachmentFileNameRS = string.Empty;
            AttachmentPathRS = string.Empty;
            AttachmentFileSizeRS = string.Empty;
            ClearAttachmentRSVisibility = false;
        }

        /// <summary>
        /// Empties the issue attachment fields. An empty AttachmentPathIssue means
        /// ExecuteReportCommand skips the upload.
        /// </summary>
        private void ExecuteClearAttachmentIssueCommand()
        {
            AttachmentFileNameIssue = string.Empty;
            AttachmentPathIssue = string.Empty;
            AttachmentFileSizeIssue = string.Empty;
            ClearAttachmentIssueVisibility = false;

        }

        /// <summary>
        /// Needs ChoosenProduct to be set. Only its InstallationId is passed to the details page.
        /// </summary>
        private void ExecuteMoreProductDetailsCommand()
        {
            NavigationService.NavigateTo<ProductDetailsViewModel>(new ReportIssueInternalNavigationModel()
            {
                InstallationId = ChoosenProduct.InstallationId
            });
        }

        /// <summary>
        /// The popup receives only the display values. The user's choice returns through
        /// ReverseInit as SelectRSPopupMessage.
        /// </summary>
        private void ExecuteSelectServiceCommand()
        {
            if(_services != null && _services.Count > 0)
            {
                NavigationService.PushPopup<ServicesForRSPopupViewModel>(_services.Select(x => x.Value).ToList());
                return;
            }

            ShowToast(AppResources.NoServiceTypesFoundText, ToastType.Warning);
        }

        /// <summary>
        /// Empty text is ignored. If the lookup returns null for text under 20 characters, the text
        /// is taken as a serial: a 12-character "AB1234567890" fills SerialNumber without
        /// searching. A longer unknown code shows "QR not found". A resolved code with a serial
        /// stores the raw text, searches and checks issues. A resolved code without a serial shows
        /// a toast.
        /// </summary>
        private async Task OnQrCodeRecieved(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                QrCodeProductOutput qr = new QrCodeProductOutput();
                using (_userDialogs.Loading(AppResources.LoadingText))
                {
                    qr = await _reportProductService.GetQrCodeProduct(text);
                }

                if (qr == null && text.Length < 20)
                {
                    SerialNumber = text;
                    return;
                }

                if (qr == null)
                {
                    ShowToast(AppResources.QRNotFoundText, ToastType.Warning);
                    return;
                }

                if (!string.IsNullOrEmpty(qr.SerialNumber))
                {
                    _rawQrCode = text;
                    SerialNumber = qr.SerialNumber;
                    // The search runs first and opens the found-products popup. The issue check
                    // then uses the raw scanned text, not the serial.
                    await ExecuteSearchSerialNumberCommand();
                    await CheckIssues(text);
                }
                else
                {
                    ShowToast(AppResources.SNNotFoundText, ToastType.Warning);
                }
            }
        }

        /// <summary>
        /// Adopts the server lists only when the response and both of its lists are non-null.
        /// Otherwise both lists become empty.
        /// </summary>
        private async Task CheckIssues(string qrCode)
        {
            var response = await _productService.CheckProductIssues(qrCode);
            if (response != null && response.Errors != null && response.Warnings != null)
            {
                Errors = new ObservableCollection<string>(response.Errors);
                Warnings = new ObservableCollection<string>(response.Warnings);

                // Each flag depends on its own list. Two warnings and no errors give
                // WarningsVisibility true and ErrorsVisibility false.
                WarningsVisibility = Warnings.Count == 0 ? false : true;
                ErrorsVisibility = Errors.Count == 0 ? false : true;
            }
            else
            {
                Errors = new ObservableCollection<string>();
                Warnings = new ObservableCollection<string>();
            }


        }

        /// <summary>
        /// Opens the scanner only once camera permission is confirmed. The scan result comes back
        /// through ReverseInit as a Result.
        /// </summary>
        public async Task OnScanProductQrCode()
        {
            var hasCameraPermission = await CheckCameraPermission();
            if (hasCameraPermission)
            {
                await NavigationService.NavigateTo<QRScannerViewModel>();
            }
        }

        private async Task ExecuteSearchSerialNumberCommand()
        {
            if (SerialNumber != null)
            {
                // Splitting with an empty separator array splits on whitespace, and dropping the
                // empty entries then joining removes all whitespace: " AB 12\t34 " becomes
                // "AB1234". A null SerialNumber skips this step and is caught by the check below.
                SerialNumber = string.Join("", SerialNumber.Split(new char[0], StringSplitOptions.RemoveEmptyEntries));
            }

            if (string.IsNullOrEmpty(SerialNumber))
            {
                ShowToast(AppResources.PleaseProivideSNText, ToastType.Warning);
                return;
            }

            SearchProductInternalOutput response = new SearchProductInternalOutput();
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                response = await _productService.SearchProductBySerialInternal(SerialNumber, UserEmail);
            }

            // A null response means the call itself failed, which is different from an empty
            // result.
            if (response == null)
            {
                ShowToast(AppResources.SmthWentWrongText, ToastType.Warning);
                return;
            }

            // With no match, the user can register a new product with this serial prefilled, which
            // also clears the navigation stack. Declining that offers to open a support contact
            // page in the browser instead.
            if (response.Items == null || response.Items.Count == 0)
            {
                if (await _userDialogs.ConfirmAsync(AppResources.InstallationNotFoundWantRegisterText, null, AppResources.YesText, AppResources.NoText))
                {
                    await NavigationService.NavigateTo<NewProductInternalViewModel>(new ReportIssueInternalNavigationModel() { SerialNumber = SerialNumber });
                    NavigationService.ClearNavigationStack();
                }
                else
                {
                    if (await _userDialogs.ConfirmAsync(AppResources.DoYouWantOpenCCText, null, AppResources.YesText, AppResources.NoText))
                    {
                        await Browser.OpenAsync("https://www.support-portal.example/contact-us/Customer-Connect-Center", BrowserLaunchMode.SystemPreferred);
                    }
                }

            }
            else
            {
                // One or more matches go to a popup. The chosen item comes back through
                // ReverseInit.
                await NavigationService.PushPopup<FoundProductsBySerialPopupViewModel>(response.Items);
            }
        }

        /// <summary>
        /// Data must be a SearchProductInternal, or the cast throws. After the details load, the
        /// page resets to issue mode and shows the details. It also reveals the toggle and loads
        /// service types only when the product allows recommended services and has a Cid.
        /// </summary>
        private async Task ProductChoosed(Object data)
        {
            ChoosenProduct = (SearchProductInternalOutput.SearchProductInternal)data;

            var response = new ProductDetailsInternalOutput();
            using (_userDialogs.Loading(AppResources.LoadingText))
            {
                response = await _productService.GetProductDetailsInternal(ChoosenProduct.InstallationId, UserEmail);
            }

            // On failure ChoosenProduct stays set, but ProductDetails and the form visibility are
            // not updated.
            if (response == null)
            {
                ShowToast(AppResources.SmthWentWrongText, ToastType.Warning);
                return;
            }

            ProductDetails = response.Item;

            // ResetToggle sets IsToggled to true, so the issue form is visible before any
            // service-type loading starts.
            ResetToggle();
            SendToSalesForceIssueVisibility = ProductDetails.EmailToCaseFlag;
            ProductDetailsVisibility = true;

            if (ProductDetails.HasAddRecommendedServiceAccess && !string.IsNullOrEmpty(ProductDetails.Cid))
            {
                await ShowAddRecommendedService();
            }
            else
            {
                ReportIssueDetailsVisibility = true;
                RecommendedServiceVisibility = false;
            }
        }

        /// <summary>
        /// Only hides the preview. _selectedImagePath is kept, so a nameplate scan from the picture
        /// still uses the photo.
        /// </summary>
        private async Task ExecuteClosePreviewCommand()
        {
            IsImageVisible = false;
        }

        /// <summary>
        /// Flips InitToggle so bindings see a change, then switches to issue mode through
        /// ExecuteToggle("1").
        /// </summary>
        private void ResetToggle()
        {
            InitToggle = !InitToggle;
            ExecuteToggle("1");
        }

        /// <summary>
        /// ToggleVisibility's setter shows the issue form. The service types then load so the
        /// services popup has data.
        /// </summary>
        private async Task ShowAddRecommendedService()
        {
            ToggleVisibility = true;

            await InitServiceTypes();
        }

        /// <summary>
        /// Does nothing without a product or Cid. Code "2" stores the items. Any other code shows
        /// the server's Description, and _services keeps whatever it held before.
        /// </summary>
        private async Task InitServiceTypes()
        {
            if (ChoosenProduct == null || string.IsNullOrEmpty(ChoosenProduct.Cid))
            {
                return;
            }
            ServiceTypesInternalOutput response = new ServiceTypesInternalOutput();
            using (_userDialogs.Loading(AppResources.LoadingText))
            {
                response = await _productService.GetServiceTypesInternal(ChoosenProduct.Cid, UserEmail);
            }
            if (response == null)
            {
                ShowToast(AppResources.SmthWentWrongText, ToastType.Warning);
                return;
            }

            if (response.Code == "2")
            {
                _services = response.Items;
            }
            else
            {
                ShowToast(response.Description, ToastType.Warning);
            }
        }

        /// <summary>
        /// Permissions and gallery support are checked in order, each with its own toast. The photo
        /// is picked at medium size. The string path becomes an ImageSource through the implicit
        /// string conversion of Xamarin.Forms and is kept for the nameplate scan.
        /// </summary>
        private async Task ExecuteSelectPictureCommand()
        {
            var hasStoragePermission = await _permissionService.VerifyStoragePermission();
            if (!hasStoragePermission)
            {
                ShowToast(AppResources.TheAppDoesNotHaveStoragePermText, ToastType.Warning);
                return;
            }

            var hasPhotosPermission = await _permissionService.VerifyPhotosPermission();
            if (!hasPhotosPermission)
            {
                ShowToast(AppResources.TheAppDoesNotHavePhotosPermText, ToastType.Warning);
                return;
            }

            if (!Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
            {
                ShowToast(AppResources.NoGalleryText, ToastType.Warning);
                return;
            }

            MediaFile file = await Plugin.Media.CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
            {
                PhotoSize = Size.Medium
            });

            if (file == null)
            {
                return;
            }

            string photoPath = file.Path;
            if (!string.IsNullOrEmpty(photoPath))
            {
                SelectedImageSource = photoPath;
                _selectedImagePath = photoPath;
                IsImageVisible = true;
            }
        }

        /// <summary>
        /// Opens the camera page with no data, so the nameplate is captured live.
        /// </summary>
        private async Task ExecuteScanNameplateCommand()
        {
            var hasPermission = await CheckCameraPermission();
            if (hasPermission)
            {
                await NavigationService.NavigateTo<CameraViewModel>();
            }
        }

        /// <summary>
        /// Hands the camera page a bitmap loaded from the previously picked photo instead of a live
        /// capture. A photo must have been picked first.
        /// </summary>
        private async Task ExecuteScanNameplateFromPictureCommand()
        {
            var hasCameraPermission = await CheckCameraPermission();
            if (hasCameraPermission)
            {
                var bitmap = Bitmaps.BitmapExtensions.LoadBitmapFromPath(_selectedImagePath);
                await NavigationService.NavigateTo<CameraViewModel>(bitmap);
            }
        }

        public async Task<bool> CheckCameraPermission()
        {
            // The && binds tighter than ||, so this reads verify || (confirm && recurse). If
            // permission is granted, the result is true at once. Otherwise the user is asked, and
            // agreeing calls this method again, which verifies again. The prompt repeats until
            // permission is granted or the user cancels, and cancelling returns false.
            var hasPermission = await _permissionService.VerifyCameraPermission() ||
                   await _userDialogs.ConfirmAsync(AppResources.ThisApplicationNeedsCameraPermQRSNText,
                   AppResources.PermissionText, AppResources.GrantPermissionText, AppResources.CancelText) && await CheckCameraPermission();

            return hasPermission;
        }

        private void ExecuteToggle(object x)
        {
            // The cast needs a string or null, and null counts as not "1". For example "2" gives
            // IsToggled false, which shows the recommended-service form.
            IsToggled = (string)x == "1";
        }

        #region -- New RS --

        /// <summary>
        /// The checks run in order and only the first failure shows its toast. Details must be
        /// shorter than 1000 characters: 999 passes and 1000 is rejected.
        /// </summary>
        private bool ValidateRS()
        {
            if (string.IsNullOrEmpty(SelectedService))
            {
                ShowToast(AppResources.PleaseChooseServiceTypeText, ToastType.Warning);
                return false;
            }

            if (string.IsNullOrEmpty(Details))
            {
                ShowToast(AppResources.CommentIsEmptyText, ToastType.Warning);
                return false;
            }

            if (Details.Length >= 1000)
            {
                ShowToast(AppResources.CommentIsTooLongText, ToastType.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// After validation, the chosen display value is mapped back to its service-type key. The
        /// service is created for ChoosenProduct with the date as a dashed year-month-day string.
        /// On success a notification goes out with the new id, which is response.Item. When a file
        /// is attached, SendAttachmentRS shows the final alert and navigates; otherwise that
        /// happens here.
        /// </summary>
        private async Task ExecuteRegisterRSCommand()
        {
            if (!ValidateRS())
                return;

            var serviceType = _services.FirstOrDefault(x => x.Value == SelectedService);
            AddRecommendedServiceInternalOutput response = new AddRecommendedServiceInternalOutput();

            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                response = await _productService.AddRecommendedServiceInternal(ChoosenProduct.InstallationId, SelectedDate.ToString("yyyy-MM-dd"), serviceType.Key, Details, null, SendToSF, ManualPrice, ManualHours);
            }
     
            // A null response is shown as a connectivity problem. A non-"2" code shows the
            // server's own Description as an error.
            if (response == null)
            {
                ShowToast(AppResources.CheckInternetText, ToastType.Warning);
                return;
            }

            if (response.Code != "2")
            {
                ShowToast(response.Description, ToastType.Error);
                return;
            }

            SendRSNotification(response.Item.ToString(), serviceType.Value);

            if(SendToSF)
            {
                SendDetailedEvent("sended_to_sf", "RECOMMENDED_SERVICE", "user_type", "INTERNAL");
            }

            if (!string.IsNullOrEmpty(AttachmentPathRS))
            {
                await SendAttachmentRS(response.Item);
                return;
            }

            await _userDialogs.AlertAsync(AppResources.RsAddedText);
            SendDetailedEvent("recommended_service", "ADDED", "user_type", "INTERNAL");
            await NavigationService.GoBack(ProductDetailsViewModel.AddedEvent.ReportIssueAdded);
        }

        /// <summary>
        /// Site details fill the location block. If they cannot be loaded, each location field is
        /// null through the ?. operator. User fields come from the signed-in profile, and the
        /// product fields come from ChoosenProduct.
        /// </summary>
        private async Task SendRSNotification(string rsId, string serviceType)
        {
            var siteResponse = await _siteService.GetSiteDetailsInternal(ChoosenProduct.SiteId, UserEmail);
            SiteDetailsInternalOutput.SiteDetailsInternal site = null;

            if(siteResponse != null && siteResponse.Item != null)
            {
                site = siteResponse.Item;
            }

            _notificationService.NotifyRecommendedService(new RSNotification.NotifyRSData()
            {
                UserInput = new RSNotification.User()
                {
                    Name = UserName,
                    Surname = UserSurname,
                    Email = UserEmail,
                    ContactNumber = UserPhoneNumber,
                    CountryCode = UserCountryCode
                },
                LocationInput = new RSNotification.Location()
                {
                    Country = site?.CountryCode,
                    Name = site?.Name,
                    Address = site?.Address,
                    City = site?.CityName,
                    ZipCode = site?.ZipCode,
                },
                ProductInput = new RSNotification.Product()
                {
                    Id = ChoosenProduct.InstallationId,
                    Description = ChoosenProduct.Description,
                    Type = ChoosenProduct.TypeCode,
                    Cid = ChoosenProduct.Cid,
                    ProductName = ChoosenProduct.ProductName,
                    CategoryCode = ChoosenProduct.CategoryCode,
                    CategoryName = ChoosenProduct.CategoryName,
                    ProductGroupName = ChoosenProduct.ProductGroupName,
                    SerialNumber = ChoosenProduct.SerialNumber,
                    StatusCode = ChoosenProduct.Status,
                    Manufacturer = ChoosenProduct.Manufacturer,
                    ManufacturingDate = ChoosenProduct.ManufacturingDate,
                    DeliveryDate = ChoosenProduct.DeliveryDate
                },
                RecommenededServiceInput = new RSNotification.RecommendedService()
                {
                    Id = rsId,
                    IsForCase = SendToSF,
                    Description = Details,
                    Type = serviceType,
                    PlannedDate = SelectedDate.ToString("yyyy-MM-dd")
                }
            });
        }

        /// <summary>
        /// Uploads the attached file to the new service record, using the recommended-service
        /// document type, under a loading overlay. A declined retry or a missing right ends with
        /// the "added without attachment" alert and navigation back.
        /// </summary>
        private async Task SendAttachmentRS(int id)
        {
            UploadAttachmentFileOutput result;
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                result = await _fileService.UploadAttachmentFile(UserEmail, id.ToString(), DocumentTypeInternal.RecommendedService, false, AttachmentPathRS, "", RSFileExternallyVisible);
            }
            // For the upload a numeric code of 2 is success and 1 means no right to upload. With
            // code 1, retry stays false, so there is no retry offer. Other failures let the user
            // retry, and each retry is a nested call.
            if (result == null || result.Code != 2)
            {
                var retry = false;
                if (result != null && result.Code == 1)
                {
                    await _userDialogs.ConfirmAsync(AppResources.YouDontHaveARToUploadFileText, AppResources.InfoText, "Ok");

                }
                else
                {
                    retry = await _userDialogs.ConfirmAsync(AppResources.RsAddedButErrorFileText, AppResources.InfoText, AppResources.YesText, AppResources.NoText);
                }

                if (retry)
                {
                    await SendAttachmentRS(id);
                }
                else
                {
                    await _userDialogs.AlertAsync(AppResources.RsAddedWithoutAttachText);
                    SendDetailedEvent("recommended_service", "ADDED_WITHOUT_PHOTO", "user_type", "INTERNAL");
                    await NavigationService.GoBack(ProductDetailsViewModel.AddedEvent.ReportIssueAdded);
                    return;
                }
            }

            // After a retry returns, this call's own result is still a failure, so the success
            // alert runs once, from the innermost call that succeeded.
            if (result != null && result.Code == 2)
            {
                await _userDialogs.AlertAsync(AppResources.RsAddedWithAttachText);
                SendDetailedEvent("recommended_service", "ADDED_WITH_PHOTO", "user_type", "INTERNAL");
                await NavigationService.GoBack(ProductDetailsViewModel.AddedEvent.ReportIssueAdded);
            }
        }

        #endregion

        #region -- Report --

        /// <summary>
        /// Only the description is required. Warnings, errors and attachments are all optional.
        /// </summary>
        private bool ValidateReport()
        {
            if (string.IsNullOrEmpty(EvaluationMessage))
            {
                ShowToast(AppResources.DescriptionEmptyText, ToastType.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Warnings and errors are copied into arrays. If they are null, as when no QR check ran,
        /// null arrays are sent. Every response outcome is handled inside the loading scope. An
        /// attachment hands control to SendAttachmentIssue. Without one,
        /// ConfirmIssueReporting(false) runs after the scope ends.
        /// </summary>
        private async Task ExecuteReportCommand()
        {
            if (!ValidateReport())
                return;

            string[] warningsArray = null;
            string[] errorsArray = null;

            if (Errors != null)
            {
                errorsArray = Errors.ToArray();
            }

            if(Warnings != null)
            {
                warningsArray = Warnings.ToArray();
            }

            AddIssueOutput response = new AddIssueOutput();
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                response = await _reportProductService.AddIssueInternal(UserEmail, ChoosenProduct.InstallationId, EvaluationMessage, _rawQrCode, warningsArray, errorsArray, ExternallyVisible, SendToSalesForceIssue);

                // A null response with the device offline shows the online-only alert. Otherwise
                // it shows a generic toast.
                if (response == null)
                {
                    if (!IsOnline)
                    {
                        await _userDialogs.AlertAsync(AppResources.ReportIssueOnlineModeText);
                    }
                    else
                    {
                        ShowToast(AppResources.SmthWentWrongText, ToastType.Warning);
                    }
                    return;
                }

                // Code "1" is handled apart from other failures and shows the
                // YouDoNotARSetExeternalVFText alert.
                if (response.Code == "1")
                {
                    await _userDialogs.AlertAsync(AppResources.YouDoNotARSetExeternalVFText);
                    return;
                }

                if (response.Code != "2")
                {
                    ShowToast(response.Description, ToastType.Error);
                    return;
                }

                // The new issue id is response.Item. The notification uses it together with the
                // raw QR code, if any.
                SendIssueNotification(response.Item.ToString());

                if(SendToSalesForceIssue)
                {
                    SendDetailedEvent("sended_to_sf", "REPORT_ISSUE", "user_type", "INTERNAL");
                }

                if (!string.IsNullOrEmpty(AttachmentPathIssue))
                {
                    await SendAttachmentIssue(response.Item);
                    return;
                }

            }


            await ConfirmIssueReporting(false);
        }

        /// <summary>
        /// Builds the issue notification the same way as SendRSNotification. The location block
        /// comes from the product's site and is null-filled when the site cannot be loaded. The
        /// issue block carries the description text and _rawQrCode.
        /// </summary>
        private async Task SendIssueNotification(string issueId)
        {
            var siteResponse = await _siteService.GetSiteDetailsInternal(ChoosenProduct.SiteId, UserEmail);
            SiteDetailsInternalOutput.SiteDetailsInternal site = null;

            if (siteResponse != null && siteResponse.Item != null)
            {
                site = siteResponse.Item;
            }

            _notificationService.NotifyIssue(new IssueNotification.NotifyIssueData()
            {
                UserInput = new IssueNotification.User()
                {
                    Name = UserName,
                    Surname = UserSurname,
                    Email = UserEmail,
                    ContactNumber = UserPhoneNumber,
                    CountryCode = UserCountryCode
                },
                LocationInput = new IssueNotification.Location() {
                    Country = site?.CountryCode,
                    Name = site?.Name,
                    Address = site?.Address,
                    City = site?.CityName,
                    ZipCode = site?.ZipCode,
                },
                ProductInput = new IssueNotification.Product()
                {
                    Id = ChoosenProduct.InstallationId,
                    Description = ChoosenProduct.Description,
                    Type = ChoosenProduct.TypeCode,
                    Cid = ChoosenProduct.Cid,
                    ProductName = ChoosenProduct.ProductName,
                    CategoryCode = ChoosenProduct.CategoryCode,
                    CategoryName = ChoosenProduct.CategoryName,
                    ProductGroupName = ChoosenProduct.ProductGroupName,
                    SerialNumber = ChoosenProduct.SerialNumber,
                    StatusCode = ChoosenProduct.Status,
                    Manufacturer = ChoosenProduct.Manufacturer,
                    ManufacturingDate = ChoosenProduct.ManufacturingDate,
                    DeliveryDate = ChoosenProduct.DeliveryDate
                },
                IssueInput = new IssueNotification.Issue()
                {
                    Id = issueId,
                    IsForCase = SendToSalesForceIssue,
                    IssueContent = EvaluationMessage,
                    QrCodeRaw = _rawQrCode
                }
            });

        }

        /// <summary>
        /// Uses the same result codes as the RS upload, with the installation-issue document type
        /// and no loading overlay. A retry is a nested call, and a declined retry alerts and
        /// navigates back. Success hands off to ConfirmIssueReporting(true), which decides where to
        /// go next.
        /// </summary>
        private async Task SendAttachmentIssue(int id)
        {
            UploadAttachmentFileOutput result;
            result = await _fileService.UploadAttachmentFile(UserEmail, id.ToString(), DocumentTypeInternal.InstallationIssue, false, AttachmentPathIssue, "", IssueFileExternallyVisible);

            if (result == null || result.Code != 2)
            {
                var retry = false;
                if (result != null && result.Code == 1)
                {
                    await _userDialogs.ConfirmAsync(AppResources.YouDontHaveARToUploadFileText, AppResources.InfoText, "Ok");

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
                    SendDetailedEvent("report_issue", "ADDED_WITHOUT_PHOTO", "user_type", "INTERNAL");
                    await NavigationService.GoBack(ProductDetailsViewModel.AddedEvent.ReportIssueAdded);
                    return;
                }
            }

            // As in SendAttachmentRS, an outer call whose own upload failed skips this step after
            // a retry, so the confirmation runs once.
            if (result != null && result.Code == 2)
            {
                await ConfirmIssueReporting(true);
            }
        }

        /// <summary>
        /// If the product allows recommended services and has a Cid, the user is asked whether to
        /// add one. Yes switches this page to the service form and flips RSToggle without
        /// navigating. No goes back. Other products get a plain alert and go back. The analytics
        /// event is logged in every path, after the navigation is awaited.
        /// </summary>
        private async Task ConfirmIssueReporting(bool withPhoto)
        {
            if (ProductDetails.HasAddRecommendedServiceAccess && !string.IsNullOrEmpty(ProductDetails.Cid))
            {
                bool addRecommendedService = false;

                if (withPhoto)
                {
                    addRecommendedService = await _userDialogs.ConfirmAsync(AppResources.IssueAddedWithFileRsText, null, AppResources.YesText, AppResources.NoText);
                }
                else
                {
                    addRecommendedService = await _userDialogs.ConfirmAsync(AppResources.IssueAddedRsText, null, AppResources.YesText, AppResources.NoText);
                }

                if (addRecommendedService)
                {
                    // Stays on the page with the same ChoosenProduct. _services was already loaded
                    // by ProductChoosed for such products.
                    ExecuteToggle("2");
                    RSToggle = !RSToggle;

                }
                else
                {
                    await NavigationService.GoBack(ProductDetailsViewModel.AddedEvent.ReportIssueAdded);
                }
            }
            else
            {
                if (withPhoto)
                {
                    await _userDialogs.AlertAsync(AppResources.IssueReportedWithFileText);
                }
                else
                {
                    await _userDialogs.AlertAsync(AppResources.IssueReportedText);
                }

                await NavigationService.GoBack(ProductDetailsViewModel.AddedEvent.ReportIssueAdded);
            }

            if (withPhoto)
            {
                SendDetailedEvent("report_issue", "ADDED_WITH_PHOTO", "user_type", "INTERNAL");
            }
            else
            {
                SendDetailedEvent("report_issue", "ADDED_WITHOUT_PHOTO", "user_type", "INTERNAL");
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// A navigation payload. It carries InstallationId to the product details page, or
        /// SerialNumber to new-product registration; each use shown here sets only one of them.
        /// </summary>
        public class ReportIssueInternalNavigationModel
        {
            public string InstallationId { get; set; }
            public string SerialNumber { get; set; }
        }
    }
}
