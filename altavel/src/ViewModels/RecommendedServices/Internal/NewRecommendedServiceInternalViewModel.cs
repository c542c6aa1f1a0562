/*
 * Drives the screen for recording a recommended service against an internal product. Init receives
 * the product details and loads its service types. The user picks a type through a popup, adds
 * contact emails from the phone book and can add a file. Save validates the form, creates the
 * record, fires a notification and, when a file was chosen, uploads it under the new record's id.
 * Popup and phone-book results come back through ReverseInit, which tells them apart by runtime
 * type. Save keeps a fixed order: the record must exist before its id is used for the notification
 * and the upload, and navigation back with RecommendedServiceAdded happens only after the last
 * step.
 */
using Acr.UserDialogs;
using altavel.Controls;
using altavel.Models.Api.File.Output;
using static altavel.Models.Api.Notification.Input.NotifyRSInput;
using altavel.Models.Api.Product.Output.Internal;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using altavel.ViewModels.RecommendedServices.Popups;
using altavel.ViewModels.ReportProductIssue;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static altavel.ViewModels.ProductDetailsViewModel;
using static altavel.Controls.ToastDRAVEVIO;
using static altavel.Models.Api.Product.Output.Internal.ServiceTypesInternalOutput;
using static altavel.Models.Api.Product.Output.Internal.ProductDetailsInternalOutput;
using altavel.Services.Implementations;
using altavel.Services.Implementations.Api;
using altavel.Models.Api.Site.Output.Internal;
using static altavel.Models.Api.Site.Output.Internal.SiteDetailsInternalOutput;

namespace altavel.ViewModels.RecommendedServices.Internal
{
    /// <summary>
    /// Form state lives in properties backed by SetProperty, so bound controls refresh whenever a
    /// value changes.
    /// </summary>
    public class NewRecommendedServiceInternalViewModel : BasePageViewModel
    {
        /// <summary>
        /// Backs ClearAttachmentVisibility; set to true once a file is picked and to false when the
        /// attachment is cleared.
        /// </summary>
        public bool _clearAttachmentVisibility;

        /// <summary>
        /// Defaults to today; it is sent formatted as year-month-day with dashes, so any time part
        /// is dropped.
        /// </summary>
        DateTime _selectedDate = DateTime.Today;
        bool _fileExternallyVisible;
        ObservableCollection<EmailContact> _emails;
        /// <summary>
        /// Service types returned for the product's Cid; it stays null until InitServiceTypes
        /// succeeds, and the select command checks for that before opening the popup.
        /// </summary>
        List<ServiceType> _services;
        bool _noContactsAddedVisibility;
        bool _noAttachmentAddedVisibility;
        /// <summary>
        /// Holds the display Value of the chosen type; Save maps it back to a Key by searching
        /// _services.
        /// </summary>
        string _selectedService;
        string _details;
        string _manualPrice;
        string _manualHours;
        bool _sendToSF;
        /// <summary>
        /// Product handed to Init; it supplies the Cid for loading types and the installation, site
        /// and descriptive fields used on save and in the notification.
        /// </summary>
        ProductDetailsInternal _productDetailsInternal;
        string _attachmentPath;
        string _attachmentFileName;
        string _attachmentFileSize;
        /// <summary>
        /// Id of the record just created, kept so that SendAttachment, including its retries,
        /// uploads to the same record.
        /// </summary>
        private int _currentId;

        private readonly IUserDialogs _userDialogs;
        private readonly IPermissionService _permissionService;
        private readonly IProductService _productService;
        private readonly IFileService _fileService;
        private readonly IPhotoPickerService _photoPickerService;
        private readonly INotificationService _notificationService;
        private readonly IDictionaryService _dictionaryService;
        private readonly ISiteService _siteService;

        /// <summary>
        /// Each command wraps one Execute method. Both visibility flags start true, because the
        /// email list is empty and AttachmentPath is still null.
        /// </summary>
        public NewRecommendedServiceInternalViewModel(
            INavigationService navigationService,
            ISettingsService settingsService,
            IUserDialogs userDialogs,
            IPermissionService permissionService,
            IFileService fileService,
            IProductService productService,
            IPhotoPickerService photoPickerService,
            INotificationService notificationService,
            IDictionaryService dictionaryService,
			ISiteService siteService) : base(navigationService, settingsService)
        {
            _userDialogs = userDialogs;
            _permissionService = permissionService;
            _productService = productService;
            _fileService = fileService;
            _photoPickerService = photoPickerService;
            _notificationService = notificationService;
            _dictionaryService = dictionaryService;
            _siteService = siteService;

            AddEmailCommand = new Command(async () => await ExecuteAddEmailCommand());
            RemoveEmailCommand = new Command<EmailContact>((email) => ExecuteRemoveEmailCommand(email));
            SaveCommand = new Command(async () => await ExecuteSaveCommand());
            SelectServiceCommand = new Command(async () => ExecuteSelectServiceCommand());
            PickFileCommand = new Command(async () => await ExecutePickFileCommand());
            ClearAttachmentCommand = new Command(async () => ExecuteClearAttachmentCommand());

            Emails = new ObservableCollection<EmailContact>(new List<EmailContact>());

            NoContactsAddedVisibility = Emails.Count == 0;
            NoAttachmentAddedVisibility = string.IsNullOrEmpty(AttachmentPath);

            ScreenNameAnalytics = "New Recommended Service";
            AppBarText = AppResources.RsText;
        }

        /// <summary>
        /// Expects data to be a ProductDetailsInternal; any other non-null type makes the cast
        /// throw. The type load is started without awaiting, so Init returns before the list
        /// arrives.
        /// </summary>
        public override void Init(object data)
        {
            base.Init(data);

            _productDetailsInternal = (ProductDetailsInternal)data;

            InitServiceTypes(_productDetailsInternal.Cid);
        }

        /// <summary>
        /// Receives values handed back when a popup or pushed page closes. A SelectRSPopupMessage
        /// sets the chosen service. An ObservableCollection&lt;object&gt; is treated as phone-book
        /// contacts, and each item is cast to EmailContact.
        /// </summary>
        public override void ReverseInit(object data)
        {
            base.ReverseInit(data);

            if(data == null)
            {
                return;
            }

            if(data is SelectRSPopupMessage selectRSPopupMessage)
            {
                SelectedService = selectRSPopupMessage.SelectedService;
            }
            else if(data is ObservableCollection<object> recievedListOfEmails)
            {
                // A contact is added only if no listed contact has the exact same Email string, so
                // returning the same selection twice adds nothing. Each new contact is inserted at
                // the top, so a batch a, b ends up as b, a above earlier entries.
                foreach (EmailContact email in recievedListOfEmails)
                {
                    if (Emails.FirstOrDefault(x => x.Email == email.Email) == null)
                    {
                        Emails.Insert(0, email);
                    }
                }
                // Recomputed here because Insert does not update the flag itself.
                NoContactsAddedVisibility = Emails.Count == 0;
            }
        }

        /// <summary>
        /// Fetches service types for the given Cid under a loading dialog. A null result is shown
        /// as a connectivity warning. Code "2" means success and fills _services; any other code
        /// shows the server's Description and leaves _services unchanged.
        /// </summary>
        private async Task InitServiceTypes(string cid)
        {
            ServiceTypesInternalOutput output = new ServiceTypesInternalOutput();

            using (_userDialogs.Loading(AppResources.LoadingText))
            {
                output = await _productService.GetServiceTypesInternal(cid, UserEmail);
            }

            if (output == null)
            {
                ShowToast(AppResources.CheckInternetText, ToastType.Warning);
                return;
            }

            if (output.Code == "2")
            {
                _services = output.Items;
            }
            else
            {
                ShowToast(output.Description, ToastType.Warning);
            }
        }

        /// <summary>
        /// Opens the selection popup with only the display Values; the pick comes back through
        /// ReverseInit as a SelectRSPopupMessage. With no types loaded, only a warning is shown.
        /// </summary>
        private void ExecuteSelectServiceCommand()
        {
            if (_services != null && _services.Count > 0)
            {
                NavigationService.PushPopup<ServicesForRSPopupViewModel>(_services.Select(x => x.Value).ToList());
            }
            else
            {
                ShowToast(AppResources.NoServiceTypesFoundText, ToastType.Warning);
            }
        }

        
        /// <summary>
        /// Storage and photos permission must both be granted and are checked in that order; the
        /// first one missing shows its own warning, and the picker is not opened.
        /// </summary>
        private async Task ExecutePickFileCommand()
        {
            if (!await _permissionService.VerifyStoragePermission())
            {
                ShowToast(AppResources.TheAppDoesNotHaveStoragePermText, ToastType.Warning);
                return;
            }

            if (!await _permissionService.VerifyPhotosPermission())
            {
                ShowToast(AppResources.TheAppDoesNotHavePhotosPermText, ToastType.Warning);
                return;
            }

            PickFile();
        }

        /// <summary>
        /// Lets the user pick one file. A cancelled picker returns null and leaves the current
        /// attachment as it is. The path is kept only if the file exists on disk, and its size is
        /// stored as a byte count in text, such as "2048". Any exception from the picker or from
        /// file access becomes a generic warning.
        /// </summary>
        async Task PickFile()
        {
            try
            {
                FileResult result = await FilePicker.PickAsync();
                if (result == null)
                    return;

                var filePath = result.FullPath;
                if (File.Exists(filePath))
                {
                    AttachmentFileName = result.FileName;
                    AttachmentPath = filePath;
                    AttachmentFileSize = new FileInfo(filePath).Length.ToString();
                    ClearAttachmentVisibility = true;
                }
            }
            catch (Exception)
            {
                ShowToast(AppResources.SmthWentWrongText, ToastType.Warning);
            }
        }


        /// <summary>
        /// Resets the attachment fields to empty strings; Save treats an empty AttachmentPath as
        /// having no attachment.
        /// </summary>
        private void ExecuteClearAttachmentCommand()
        {
            AttachmentFileName = string.Empty;
            AttachmentPath = string.Empty;
            AttachmentFileSize = string.Empty;
            ClearAttachmentVisibility = false;
        }

        /// <summary>
        /// Removes the contact by reference and refreshes the empty-list flag.
        /// </summary>
        private void ExecuteRemoveEmailCommand(EmailContact email)
        {
            Emails.Remove(email);
            NoContactsAddedVisibility = Emails.Count == 0;
        }

        /// <summary>
        /// Opens the phone book; the chosen contacts arrive later through ReverseInit.
        /// </summary>
        private async Task ExecuteAddEmailCommand()
        {
            await NavigationService.NavigateTo<PhoneBookViewModel>();
        }

        /// <summary>
        /// Checks fields in order and stops at the first failure, each with its own toast. A
        /// service must be chosen, and Details must be non-empty and shorter than 1000 characters,
        /// so 999 passes and 1000 fails. Date, price, hours and emails are not checked here.
        /// </summary>
        private bool Validate()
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

        private async Task ExecuteSaveCommand()
        {
            if (!Validate())
            {
                return;
            }

            // The same address array is sent to the API and to the notification.
            var emails = Emails.Select(x => x.Email).ToArray();

            // Maps the displayed Value back to the Key the API expects; the first entry with that
            // Value wins.
            ServiceType serviceType = _services.FirstOrDefault(x => x.Value == SelectedService);
            AddRecommendedServiceInternalOutput output = new AddRecommendedServiceInternalOutput();

            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                output = await _productService.AddRecommendedServiceInternal(
                    _productDetailsInternal.InstallationId, SelectedDate.ToString("yyyy-MM-dd"),
                    serviceType.Key, Details, emails, SendToSF, ManualPrice, ManualHours);
            }

            if (output == null)
            {
                ShowToast(AppResources.CheckInternetText, ToastType.Warning);
                return;
            }

            // Any code other than "2" means no record was created, so nothing else runs and the
            // user stays on the form.
            if (output.Code != "2")
            {
                ShowToast(output.Description, ToastType.Error);
                return;
            }

            // output.Item is the new record's id. The notification is started without awaiting, so
            // the site lookup runs alongside the rest of this flow.
            SendRSNotification(emails, output.Item.ToString(), SelectedService, _productDetailsInternal.SiteId);

            // The analytics event is sent only when the record was flagged with SendToSF.
            if(SendToSF)
            {
                SendDetailedEvent("sended_to_sf", "RECOMMENDED_SERVICE", "user_type", "INTERNAL", "default");
            }

            // With an attachment, SendAttachment owns the final alert and the navigation back;
            // without one, both happen here.
            if (!string.IsNullOrEmpty(AttachmentPath))
            {
                _currentId = output.Item;
                await SendAttachment();
            }
            else
            {
                await _userDialogs.AlertAsync(AppResources.RsAddedText);
                SendDetailedEvent("recommended_service", "ADDED", "user_type", "INTERNAL", "default");
                await NavigationService.GoBack(AddedEvent.RecommendedServiceAdded);
            }
        }

        /// <summary>
        /// Builds the notification payload from the signed-in user's details, the product from
        /// Init, the site looked up by siteID, and the form values. Two addresses become one string
        /// with a comma and space between them, while a null or empty array gives an empty string.
        /// If the site lookup returns nothing, every location field except Country stays null.
        /// </summary>
        private async Task SendRSNotification(string[] emails, string rsId, string serviceType, string siteID)
        {
			string emailsString = "";

			if (emails != null && emails.Length > 0)
			{
				emailsString = string.Join(", ", emails);
			}

			SiteDetailsInternalOutput siteDetailsInternalOutput = await _siteService.GetSiteDetailsInternal(siteID, UserEmail);
			SiteDetailsInternal siteDetailsInternal = null;

			if(siteDetailsInternalOutput != null && siteDetailsInternalOutput.Item != null)
			{
				siteDetailsInternal = siteDetailsInternalOutput.Item;
			}


			_notificationService.NotifyRecommendedService(new NotifyRSData
            {
                UserInput = new Models.Api.Notification.Input.NotifyRSInput.User
                {
                    Name = UserName,
                    Surname = UserSurname,
                    Email = UserEmail,
                    ContactNumber = UserPhoneNumber,
                    CountryCode = UserCountryCode
                },
                LocationInput = new Models.Api.Notification.Input.NotifyRSInput.Location
                {
                    Country = _productDetailsInternal.CountryCode,
                    Name = siteDetailsInternal?.Name,
                    Address = siteDetailsInternal?.Address,
                    City = siteDetailsInternal?.CityName,
                    ZipCode = siteDetailsInternal?.ZipCode
                },
                ProductInput = new Models.Api.Notification.Input.NotifyRSInput.Product
                {
                    Id = _productDetailsInternal.InstallationId,
                    Description = _productDetailsInternal.Description,
                    Type = _productDetailsInternal.TypeCode,
                    Cid = _productDetailsInternal.Cid,
                    ProductName = _productDetailsInternal.ProductName,
                    CategoryCode = _productDetailsInternal.CategoryCode,
                    CategoryName = _productDetailsInternal.CategoryName,
                    ProductGroupName = _productDetailsInternal.ProductGroupName,
                    SerialNumber = _productDetailsInternal.SerialNumber,
                    StatusCode = _productDetailsInternal.StatusName,
                    Manufacturer = _productDetailsInternal.Manufacturer,
                    ManufacturingDate = _productDetailsInternal.ManufacturingDate,
                    DeliveryDate = _productDetailsInternal.DeliveryDate
                },
                RecommenededServiceInput = new Models.Api.Notification.Input.NotifyRSInput.RecommendedService
                {
                    Id = rsId,
                    IsForCase = SendToSF,
                    Description = Details,
                    Type = serviceType,
                    NotificationEmails = emailsString,
                    PlannedDate = SelectedDate.ToString("yyyy-MM-dd")
                }
            });
        }

        /// <summary>
        /// Uploads AttachmentPath against _currentId as a recommended-service document, passing
        /// FileExternallyVisible as its visibility flag; Code 2 means success. On other failures
        /// the user is asked whether to retry, and a yes calls this method again with the same id
        /// and path, repeating until success or a no.
        /// </summary>
        private async Task SendAttachment()
        {
            UploadAttachmentFileOutput result = new UploadAttachmentFileOutput();

            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                result = await _fileService.UploadAttachmentFile(
                                    UserEmail,
                                    _currentId.ToString(),
                                    DocumentService.DocumentTypeInternal.RecommendedService,
                                    false, AttachmentPath, "", FileExternallyVisible);
            }

            // A null result counts as a failure, just like any code other than 2.
            if (result == null || result.Code != 2)
            {
                bool retry = false;
                // Code 1 shows a warning without a retry offer, so retry stays false and the flow
                // ends as a save without attachment.
                if (result != null && result.Code == 1)
                {
                    await _userDialogs.ConfirmAsync(AppResources.YouDontHaveARToUploadFileText, AppResources.WarningText, "Ok", null);
                }
                else
                {
                    retry = await _userDialogs.ConfirmAsync(AppResources.RsAddedButErrorFileText, AppResources.InfoText, AppResources.YesText, AppResources.NoText);
                }
                if (retry)
                {
                    await SendAttachment();
                    return;
                }
                else
                {
                    // The record was already created, so declining also navigates back.
                    await _userDialogs.AlertAsync(AppResources.RsAddedWithoutAttachText);
                    SendDetailedEvent("recommended_service", "ADDED_WITHOUT_PHOTO", "user_type", "INTERNAL", "default");
                    await NavigationService.GoBack(AddedEvent.RecommendedServiceAdded);
                    return;
                }
            }

            // Reached only with Code 2, since every failure path above returns.
            if (result.Code == 2)
            {
                await _userDialogs.AlertAsync(AppResources.RsAddedWithAttachText);
                SendDetailedEvent("recommended_service", "ADDED_WITH_PHOTO", "user_type", "INTERNAL", "default");
                await NavigationService.GoBack(AddedEvent.RecommendedServiceAdded);
            }
        }

        #region -- Public Properties --
        public bool NoContactsAddedVisibility
        {
            get { return _noContactsAddedVisibility; }
            set { SetProperty(ref _noContactsAddedVisibility, value); }
        }
        public bool NoAttachmentAddedVisibility
        {
            get { return _noAttachmentAddedVisibility; }
            set { SetProperty(ref _noAttachmentAddedVisibility, value); }
        }
        public bool SendToSF
        {
            get { return _sendToSF; }
            set { SetProperty(ref _sendToSF, value); }
        }
        public bool FileExternallyVisible
        {
            get { return _fileExternallyVisible; }
            set { SetProperty(ref _fileExternallyVisible, value); }
        }
        public string SelectedService
        {
            get { return _selectedService; }
            set { SetProperty(ref _selectedService, value); }
        }
        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set { SetProperty(ref _selectedDate, value); }
        }
        public string Details
        {
            get { return _details; }
            set { SetProperty(ref _details, value); }
        }
        public string ManualPrice
        {
            get { return _manualPrice; }
            set 
            {
                // Commas become dots, so a typed "12,50" is stored as "12.50"; null or empty
                // passes through unchanged.
                value = !string.IsNullOrEmpty(value) ? value.Replace(",",".") : value;
                SetProperty(ref _manualPrice, value);
            }
        }
        public string ManualHours
        {
            get { return _manualHours; }
            set { SetProperty(ref _manualHours, value); }
        }        
        public string AttachmentPath
        {
            get { return _attachmentPath; }
            set { SetProperty(ref _attachmentPath, value); }
        }
        public string AttachmentFileName
        {
            get { return _attachmentFileName; }
            set { SetProperty(ref _attachmentFileName, value); }
        }
        public string AttachmentFileSize
        {
            get { return _attachmentFileSize; }
            set { SetProperty(ref _attachmentFileSize, value); }
        }       
        /// <summary>
        /// In this class it is assigned only in the constructor; later changes go through Insert
        /// and Remove, so the bound list updates in place.
        /// </summary>
        public ObservableCollection<EmailContact> Emails
        {
            get { return _emails; }
            set { SetProperty(ref _emails, value); }
        }
        public bool ClearAttachmentVisibility
        {
            get { return _clearAttachmentVisibility; }
            set { SetProperty(ref _clearAttachmentVisibility, value); }
        }
        /// <summary>
        /// Each command is assigned once, in the constructor.
        /// </summary>
        public Command AddEmailCommand { get; set; }
        public Command SaveCommand { get; set; }
        public Command<EmailContact> RemoveEmailCommand { get; set; }
        public Command SelectServiceCommand { get; set; }
        public Command PickFileCommand { get; set; }
        public Command ClearAttachmentCommand { get; set; }
        #endregion
    }
}
