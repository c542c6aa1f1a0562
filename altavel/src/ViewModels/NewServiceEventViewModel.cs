/*
 * Records a past service event for one installation, whose id arrives through Init, optionally
 * with one attached file. Saving checks that the date is not in the future and that the
 * description is set, then registers the event. It then either uploads the attachment against the
 * first returned item or shows the server's message. Each of these paths, once the user stops
 * retrying, navigates back with ServiceEventAdded and then logs an analytics event. Attachments
 * come from the file picker, or on iOS also from the photo gallery, after storage and photo
 * permissions are granted, and the clear command resets them together.
 */
using altavel.Controls;
using altavel.Models.Api.Dictionary.Output;
using altavel.Models.Api.File.Output;
using altavel.Models.Api.Product.Input;
using altavel.Models.Api.Product.Output;
using altavel.Resources;
using altavel.Services.Implementations.Api;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace altavel.ViewModels
{
    public class NewServiceEventViewModel : BasePageViewModel
    {
        private readonly Acr.UserDialogs.IUserDialogs _userDialogs;
        private readonly IProductService _productService;
        private readonly IFileService _fileService;
        private readonly IPermissionService _permissionService;
        private readonly IPhotoPickerService _photoPickerService;
        /// <summary>
        /// Backs ClearAttachmentVisibility; true only after a file or gallery photo has been
        /// picked.
        /// </summary>
        public bool _clearAttachmentVisibility = false;

        /// <summary>
        /// Id from Init, sent as InstallationId; it stays null if Init received null.
        /// </summary>
        private string _matServisId;
        private string _details;
        /// <summary>
        /// Starts at construction time, which is earlier than DateTime.Now at save time, so an
        /// untouched form passes Validate.
        /// </summary>
        private DateTime _selectedDate = DateTime.Now;
        private string _attachmentPath;
        private string _attachmentFileName;
        private string _attachmentFileSize;

        public NewServiceEventViewModel(INavigationService navigationService, ISettingsService settingsService, IProductService productService,
            Acr.UserDialogs.IUserDialogs userDialogs, IFileService fileService, IPermissionService permissionService, IPhotoPickerService photoPickerService) : base(navigationService, settingsService)
        {
            ScreenNameAnalytics = "New Service Event";
            AppBarText = AppResources.ServiceEventText;
            _productService = productService;
            _userDialogs = userDialogs;
            _fileService = fileService;
            _permissionService = permissionService;
            _photoPickerService = photoPickerService;

            SaveNewServiceCommand = new Command(async () => await SaveNewService());
            PickFileCommand = new Command(async () => await ExecutePickFileCommand());
            ClearAttachmentCommand = new Command(async () => ExecuteClearAttachmentCommand());
        }

        public override void Init(object data)
        {
            base.Init(data);
            if (data != null)
            {
                // Any non-null data becomes the id through ToString.
                _matServisId = data.ToString();
            }
        }

        #region Members

        public string Details
        {
            get => _details;
            set => SetProperty(ref _details, value);
        }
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
        /// Runs on the save command. Any status other than ERROR or WARNING is treated as success
        /// here, with no check on the item list.
        /// </summary>
        private async Task SaveNewService()
        {
            if (!Validate())
            {
                return;
            }

            // OrderNumber is always the literal "N/A"; the date is sent as year-month-day text
            // with the time dropped.
            var input = new NewServiceEventInput()
            {
                ServiceDate = SelectedDate.ToString("yyyy-MM-dd"),
                ShortDescription = Details,
                InstallationId = _matServisId,
                OrderNumber = "N/A"
            };

            var response = new NewServiceEventOutput();
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                response = await _productService.RegisterServiceEvent(input);
            }

            // A null answer shows a generic warning and keeps the form filled for another attempt.
            if (response == null)
            {
                ShowToast(AppResources.SmthWentWrongText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }

            // ERROR and WARNING show the server's description as an error or a warning toast and
            // keep the user on the form.
            if (response.Status == ServisStatuses.ERROR)
            {
                ShowToast(response.Description, ToastDRAVEVIO.ToastType.Error);
            }
            else if (response.Status == ServisStatuses.WARNING)
            {
                ShowToast(response.Description, ToastDRAVEVIO.ToastType.Warning);
            }
            else
            {
                if (!string.IsNullOrEmpty(AttachmentPath))
                {
                    // The first returned item is used as the new event's id for the upload.
                    await SendAttachment(response.Items[0]);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Info", response.Description, "Ok");
                    // Navigation comes before the analytics event here, so the event is logged
                    // after the page has been left.
                    await NavigationService.GoBack(ProductDetailsViewModel.AddedEvent.ServiceEventAdded);
                    SendDetailedEvent("service_event", "ADDED", "user_type", "EXTERNAL", "default");
                }
            }
        }

        /// <summary>
        /// Uploads AttachmentPath as a ServiceEvent document for record id. Code 2 is success, and
        /// code 1 shows a no-permission warning without retrying. A null answer or any other code
        /// offers a retry, which calls this method again with the same id.
        /// </summary>
        private async Task SendAttachment(string id)
        {
            var response = new UploadAttachmentFileOutput();
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                response = await _fileService.UploadAttachmentFile(UserEmail, id, DocumentService.DocumentTypeInternal.ServiceEvent, false,
                            AttachmentPath, string.Empty, true);
            }

            if (response == null || response.Code != 2)
            {
                var repeat = false;
                // The confirm's result is discarded, so repeat stays false and this case leads to
                // the no-file alert.
                if (response != null && response.Code == 1)
                {
                    await _userDialogs.ConfirmAsync(AppResources.YouDontHaveARToUploadFileText, AppResources.WarningText, "Ok");
                }
                else
                {
                    repeat = await _userDialogs.ConfirmAsync(AppResources.SEAddedButErrorFileText, AppResources.InfoText, AppResources.YesText, AppResources.NoText);
                }

                if (repeat)
                {
                    await SendAttachment(id);
                    return;
                }
                else
                {
                    // The event already exists on the server, so declining a retry still navigates
                    // back.
                    await _userDialogs.AlertAsync(AppResources.SEAddedWithoutFileText);
                    await NavigationService.GoBack(ProductDetailsViewModel.AddedEvent.ServiceEventAdded);
                    SendDetailedEvent("service_event", "ADDED_WITHOUT_PHOTO", "user_type", "EXTERNAL", "default");
                    return;
                }
            }

            // Reached only with a non-null response of code 2.
            if (response.Code == 2)
            {
                await _userDialogs.AlertAsync(AppResources.SEAddedWithFileText);
                await NavigationService.GoBack(ProductDetailsViewModel.AddedEvent.ServiceEventAdded);
                SendDetailedEvent("service_event", "ADDED_WITH_PHOTO", "user_type", "EXTERNAL", "default");
            }
        }

        /// <summary>
        /// Checks the date before the description, so at most one toast appears per save. A date
        /// later than the current moment fails: a date picked as tomorrow fails, while today at
        /// midnight passes because it is not later than now.
        /// </summary>
        private bool Validate()
        {
            if (SelectedDate > DateTime.Now)
            {
                ShowToast(AppResources.SelectPastDateText, ToastDRAVEVIO.ToastType.Warning);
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
        /// Checks storage permission, then photo permission, and stops with a toast at the first
        /// one missing; only then does it choose a picker by platform.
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

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // The returned button text picks the branch; "Cancel" or any value not listed does
                // nothing.
                var optionSelected = await _userDialogs.ActionSheetAsync(AppResources.ChooseOptionText, "Cancel", null, null, "File", "Gallery");
                switch (optionSelected)
                {
                    case "Cancel":
                        break;
                    case "File":
                        await PickFile();
                        break;
                    case "Gallery":
                        await PickGalleryPhoto();
                        break;
                }
            }
            else
            {
                // Other platforms open the file picker directly, without awaiting.
                PickFile();
            }
        }

        /// <summary>
        /// A cancelled pick returns null and keeps the current attachment; a path missing on disk
        /// is ignored, and any exception shows a toast.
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
        /// Takes a path from the photo picker service; a null or empty path means nothing was
        /// chosen, and the attachment stays as it was. A path that does not exist on disk is
        /// ignored, and the file name is the last part of the path.
        /// </summary>
        private async Task PickGalleryPhoto()
        {
            string filePath = await _photoPickerService.GetGalleryImageAsync();

            if (filePath is null || filePath == string.Empty)
            {
                return;
            }

            if (File.Exists(filePath))
            {
                AttachmentFileSize = new FileInfo(filePath).Length.ToString();
                AttachmentPath = filePath;
                AttachmentFileName = System.IO.Path.GetFileName(filePath);
                ClearAttachmentVisibility = true;
            }
        }

        /// <summary>
        /// Empty strings count as no attachment for the string.IsNullOrEmpty check in
        /// SaveNewService.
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
