/*
 * Records a recommended service for one installation, whose id arrives through Init, optionally
 * with one attached file. Init stores the id and starts loading the product's details; once those
 * details have arrived, a successful save also sends a notification built from them. Saving
 * validates the date and description and registers the service. It then either uploads the
 * attachment against the returned record id or shows the server's message, and each of these
 * paths, once the user stops retrying, navigates back with RecommendedServiceAdded. Picking a file
 * needs storage and photo permission and fills the attachment properties, which the clear command
 * resets together.
 */
using altavel.Controls;
using altavel.Models.Api.Dictionary.Output;
using altavel.Models.Api.File.Output;
using altavel.Models.Api.Notification.Input;
using altavel.Models.Api.Product.Input;
using altavel.Models.Api.Product.Output;
using altavel.Resources;
using altavel.Services.Implementations.Api;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace altavel.ViewModels
{
    public class NewRecommendedServiceViewModel : BasePageViewModel
    {
        private readonly Acr.UserDialogs.IUserDialogs _userDialogs;
        private readonly IProductService _productService;
        private readonly IFileService _fileService;
        private readonly IPermissionService _permissionService;
        private readonly IPhotoPickerService _photoPickerService;
        private readonly INotificationService _notificationService;
        private readonly IDictionaryService _dictionaryService;
        /// <summary>
        /// Backs ClearAttachmentVisibility; it becomes true when a file is picked and false again
        /// when the attachment is cleared.
        /// </summary>
        public bool _clearAttachmentVisibility = false;

        /// <summary>
        /// Id received in Init; it is both the key for the product-details lookup and the
        /// InstallationId sent on registration.
        /// </summary>
        private string _matServisId;
        private string _details;
        /// <summary>
        /// Starts at the construction time, which is never earlier than DateTime.Today, so an
        /// untouched form passes the date check in Validate.
        /// </summary>
        private DateTime _selectedDate = DateTime.Now;
        private string _attachmentPath;
        private string _attachmentFileName;
        /// <summary>
        /// Byte length of the picked file as text, for example a 2048-byte file gives "2048".
        /// </summary>
        private string _attachmentFileSize;
        /// <summary>
        /// Stays null until InitProductDetails gets a non-null answer; while it is null, a
        /// successful save sends no notification.
        /// </summary>
        private ProductDetailsOutput.ProductDetails _productDetails;

        public NewRecommendedServiceViewModel(
            INavigationService navigationService,
            ISettingsService settingsService,
            IProductService productService,
            Acr.UserDialogs.IUserDialogs userDialogs,
            IFileService fileService,
            IPermissionService permissionService,
            IPhotoPickerService photoPickerService,
            INotificationService notificationService,
            IDictionaryService dictionaryService) : base(navigationService, settingsService)
        {
            ScreenNameAnalytics = "New Recommended Service";
            AppBarText = AppResources.RsText;
            _productService = productService;
            _userDialogs = userDialogs;
            _fileService = fileService;
            _permissionService = permissionService;
            _photoPickerService = photoPickerService;
            _notificationService = notificationService;
            _dictionaryService = dictionaryService;

            SaveNewServiceCommand = new Command(async () => await SaveNewRecommendedService());
            PickFileCommand = new Command(async () => await ExecutePickFileCommand());
            ClearAttachmentCommand = new Command(async () => ExecuteClearAttachmentCommand());
        }

        public override void Init(object data)
        {
            base.Init(data);
            if (data != null)
            {
                // Any non-null data becomes the id through ToString; null data leaves the id null
                // and skips the details lookup.
                _matServisId = data.ToString();
                // Not awaited, so Init returns before the details arrive; a save made before then
                // finds ProductDetails still null.
                InitProductDetails();
            }
        }

        /// <summary>
        /// Loads the product details for _matServisId behind a loading dialog and publishes them
        /// through ProductDetails so bound views refresh.
        /// </summary>
        private async Task InitProductDetails()
        {
            var response = new ProductDetailsOutput.ProductDetails();
            using (_userDialogs.Loading(AppResources.LoadingText))
            {
                // The loading dialog is disposed when the using block ends, which is after the
                // awaited call completes.
                response = await _productService.GetProductDetails(_matServisId);
            }

            // A null answer leaves ProductDetails unchanged, so the notification step stays
            // skipped.
            if (response == null)
                return;

            ProductDetails = response;
        }

        #region Members

        /// <summary>
        /// Free text that must be non-empty to save; it is sent as the description both in the
        /// registration and in the notification.
        /// </summary>
        public string Details
        {
            get => _details;
            set => SetProperty(ref _details, value);
        }

        public ProductDetailsOutput.ProductDetails ProductDetails
        {
            get => _productDetails;
            set => SetProperty(ref _productDetails, value);
        }
        /// <summary>
        /// Bound service date; it is sent as year-month-day text with the time part dropped.
        /// </summary>
        public DateTime SelectedDate
        {
            get => _selectedDate;
            set => SetProperty(ref _selectedDate, value);
        }

        public string AttachmentPath
        {
            get => _attachmentPath;
            set => SetProperty(ref _attachmentPath, value);
        }

        public string AttachmentFileName
        {
            get => _attachmentFileName;
            set => SetProperty(ref _attachmentFileName, value);
        }

        public string AttachmentFileSize
        {
            get => _attachmentFileSize;
            set => SetProperty(ref _attachmentFileSize, value);
        }

        /// <summary>
        /// Raises change notification so the clear control can show only while an attachment is
        /// set.
        /// </summary>
        public bool ClearAttachmentVisibility
        {
            get => _clearAttachmentVisibility;
            set => SetProperty(ref _clearAttachmentVisibility, value);
        }

        public Command SaveNewServiceCommand { get; set; }
        public Command PickFileCommand { get; set; }
        public Command ClearAttachmentCommand { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Runs on the save command: it validates, registers the service, then branches on the
        /// returned status. Only an answer that is neither ERROR nor WARNING and holds exactly one
        /// item counts as success, and that item is the new record's id for both the notification
        /// and the attachment upload.
        /// </summary>
        private async Task SaveNewRecommendedService()
        {
            if (!Validate())
            {
                return;
            }

            // UserEmail comes from the base page view model; the date uses the same fixed format
            // as the notification's PlannedDate.
            var input = new NewRecommendedServiceInput()
            {
                Email = UserEmail,
                ServiceDate = SelectedDate.ToString("yyyy-MM-dd"),
                Description = Details,
                InstallationId = _matServisId
            };

            var response = new NewRecommendedServiceOutput();
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                response = await _productService.RegisterRecommendedService(input);
            }

            // A null answer shows a generic warning and keeps the form filled, so the user can
            // save again.
            if (response == null)
            {
                ShowToast(AppResources.SmthWentWrongText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            // ERROR and WARNING show the server's own description, as an error or a warning toast,
            // and keep the user on the form.
            if (response.Status == ServisStatuses.ERROR)
            {
                ShowToast(response.Description, ToastDRAVEVIO.ToastType.Error);
            }
            else if (response.Status == ServisStatuses.WARNING)
            {
                ShowToast(response.Description, ToastDRAVEVIO.ToastType.Warning);
            }
            else if (response.Items != null && response.Items.Count == 1)
            {
                // Only when details were loaded, because SendRSNotification reads ProductDetails
                // throughout.
                if (ProductDetails != null)
                {
                    // Started without awaiting, so it runs alongside the upload or the navigation
                    // below.
                    SendRSNotification(response.Items[0]);
                }

                // With an attachment set, SendAttachment takes over the final alert, the analytics
                // event and the navigation.
                if (!string.IsNullOrEmpty(AttachmentPath))
                {
                    await SendAttachment(response.Items[0]);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Info", response.Description, "Ok");
                    // The analytics event is logged before navigating back with the added event.
                    SendDetailedEvent("recommended_service", "ADDED", "user_type", "EXTERNAL", "default");
                    await NavigationService.GoBack(ProductDetailsViewModel.AddedEvent.RecommendedServiceAdded);
                }
            }
            else
            {
                // A success status with no item list, zero items or more than one item is treated
                // as a failure.
                ShowToast(AppResources.SmthWentWrongText, ToastDRAVEVIO.ToastType.Warning);
            }
        }

        /// <summary>
        /// Builds and sends the recommended-service notification from the user's profile values,
        /// the loaded ProductDetails and the form fields, with rsId as the new record id. When the
        /// product has a CID, its category name is looked up first.
        /// </summary>
        private async Task SendRSNotification(string rsId)
        {
            // A default empty instance, so CategoryName keeps its default when there is no CID or
            // the lookup answer is rejected.
            var cidDetails = new GetCidsNamesOutput.CidDetails();

            if (!string.IsNullOrEmpty(ProductDetails.CID))
            {
                var cidResponse = await _dictionaryService.GetCidsNames(UserEmail, new System.Collections.Generic.List<string> { ProductDetails.CID });

                // The lookup counts only with code 2 and at least one item; then the item whose
                // Cid equals the product's CID is taken.
                if (cidResponse != null
                    && cidResponse.Code == 2
                    && cidResponse.Items != null
                    && cidResponse.Items.Count > 0)
                {
                    cidDetails = cidResponse.Items.FirstOrDefault(x => x.Cid == ProductDetails.CID);
                }
            }

            // PlannedDate uses the registration's date format, and the service type is a fixed
            // label.
            var rsData = new NotifyRSInput.NotifyRSData
            {
                UserInput = new NotifyRSInput.User
                {
                    Name = UserName,
                    Surname = UserSurname,
                    Email = UserEmail,
                    ContactNumber = UserPhoneNumber,
                    CountryCode = UserCountryCode
                },
                LocationInput = new NotifyRSInput.Location
                {
                    Name = ProductDetails.SiteName,
                    Country = ProductDetails.CountryName,
                    ZipCode = ProductDetails.SiteZipCode,
                    City = ProductDetails.CityName
                },
                ProductInput = new NotifyRSInput.Product
                {
                    Id = ProductDetails.ServisId,
                    Description = ProductDetails.Description,
                    Type = ProductDetails.TypeCode,
                    Cid = ProductDetails.CID,
                    ProductName = ProductDetails.ProductName,
                    CategoryCode = ProductDetails.CategoryCode,
                    CategoryName = cidDetails.CategoryName,
                    ProductGroupName = ProductDetails.ProductGroupName,
                    SerialNumber = ProductDetails.SerialNumber,
                    StatusCode = ProductDetails.Status,
                    Manufacturer = ProductDetails.DRAVEVIOManufacturer,
                    DeliveryDate = ProductDetails.DeliveryDate,
                    CommissioningDate = ProductDetails.CommisioningDate
                },
                RecommenededServiceInput = new NotifyRSInput.RecommendedService
                {
                    Id = rsId,
                    Description = Details,
                    PlannedDate = SelectedDate.ToString("yyyy-MM-dd"),
                    Type = "User service"
                }
            };

            // Called without awaiting.
            _notificationService.NotifyRecommendedService(rsData);
        }

        /// <summary>
        /// Uploads AttachmentPath as a RecommendedService document for record id, then ends the
        /// flow. Code 2 is success, and code 1 shows a no-permission warning without retrying. A
        /// null answer or any other code asks whether to retry; Yes calls this method again with
        /// the same id, so each retry nests one more call.
        /// </summary>
        private async Task SendAttachment(string id)
        {
            var response = new UploadAttachmentFileOutput();
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                response = await _fileService.UploadAttachmentFile(UserEmail, id, DocumentService.DocumentTypeInternal.RecommendedService, false,
                            AttachmentPath, string.Empty, true);
            }

            if (response == null || response.Code != 2)
            {
                var repeat = false;
                // The result of this confirm is not stored, so repeat stays false and the code-1
                // case always takes the no-retry path.
                if (response != null && response.Code == 1)
                {
                    await _userDialogs.ConfirmAsync(AppResources.YouDontHaveARToUploadFileText, AppResources.WarningText, "Ok");
                }
                else
                {
                    repeat = await _userDialogs.ConfirmAsync(AppResources.RsAddedButErrorFileText, AppResources.InfoText, AppResources.YesText, AppResources.NoText);
                }

                if (repeat)
                {
                    // The nested call shows its own alerts and navigates itself, so this call
                    // returns straight after it.
                    await SendAttachment(id);
                    return;
                }
                else
                {
                    // The record was already created, so this path also navigates back.
                    await _userDialogs.AlertAsync(AppResources.RsAddedWithoutAttachText);
                    // Logged as ADDED_WITHOUT_PHOTO whatever kind of file was picked.
                    SendDetailedEvent("recommended_service", "ADDED_WITHOUT_PHOTO", "user_type", "EXTERNAL", "default");
                    await NavigationService.GoBack(ProductDetailsViewModel.AddedEvent.RecommendedServiceAdded);
                    return;
                }
            }

            // Reached only with a non-null response of code 2, because every other case returned
            // above.
            if (response.Code == 2)
            {
                await _userDialogs.AlertAsync(AppResources.RsAddedWithAttachText);
                SendDetailedEvent("recommended_service", "ADDED_WITH_PHOTO", "user_type", "EXTERNAL", "default");
                await NavigationService.GoBack(ProductDetailsViewModel.AddedEvent.RecommendedServiceAdded);
            }
        }

        /// <summary>
        /// Checks the date before the description, so at most one toast appears per save. The date
        /// is compared with today's midnight, so any time today passes: today at 09:00 is not below
        /// today at 00:00, while any time yesterday is.
        /// </summary>
        private bool Validate()
        {
            if (SelectedDate < DateTime.Today)
            {
                ShowToast(AppResources.SelectFutureDateText, ToastDRAVEVIO.ToastType.Warning);
                return false;
            }

            if (string.IsNullOrEmpty(Details))
            {
                ShowToast(AppResources.DescriptionEmptyText, ToastDRAVEVIO.ToastType.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks storage permission, then photo permission; the first one missing shows its toast
        /// and stops, so the picker opens only when both are granted.
        /// </summary>
        private async Task ExecutePickFileCommand()
        {
            var hasStoragePermission = await _permissionService.VerifyStoragePermission();
            if (!hasStoragePermission)
            {
                ShowToast(AppResources.TheAppDoesNotHaveStoragePermText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            var hasPhotosPermission = await _permissionService.VerifyPhotosPermission();
            if (!hasPhotosPermission)
            {
                ShowToast(AppResources.TheAppDoesNotHavePhotosPermText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            // Started without awaiting.
            PickFile();
        }

        /// <summary>
        /// Opens the system file picker; a cancel returns null and leaves the current attachment as
        /// it was. A picked file is kept only if its full path exists on disk, and any exception
        /// from the picker or from file access shows a toast and keeps the previous attachment.
        /// </summary>
        private async Task PickFile()
        {
            try
            {
                var fileResult = await FilePicker.PickAsync();
                if (fileResult is null)
                {
                    return;
                }
                var filePath = fileResult.FullPath;
                if (File.Exists(filePath))
                {
                    AttachmentFileName = fileResult.FileName;
                    AttachmentPath = filePath;
                    AttachmentFileSize = new FileInfo(filePath).Length.ToString();
                    ClearAttachmentVisibility = true;
                }
            }
            catch (Exception)
            {
                ShowToast(AppResources.CouldNotLoadFileText, ToastDRAVEVIO.ToastType.Warning);
            }
        }

        /// <summary>
        /// Empty strings rather than null; the save path tests the path with string.IsNullOrEmpty,
        /// so a cleared form uploads nothing.
        /// </summary>
        private void ExecuteClearAttachmentCommand()
        {
            AttachmentFileName = string.Empty;
            AttachmentPath = string.Empty;
            AttachmentFileSize = string.Empty;
            ClearAttachmentVisibility = false;
        }

        #endregion
    }
}
