/*
 * Gathers a new service event for the installation passed to Init, submits it, and can upload one
 * attached file to the created event. Init starts separate loads of payment, service and problem
 * types; each select command shows one list in a popup, and the choice returns through ReverseInit
 * tagged by type, while the engineer returns as a Person. Submitting runs Validate, maps the
 * chosen strings back to keys and calls AddServiceEventInternal, passing the returned event id to
 * SendAttachment when a file is attached. Each successful ending shows an alert, navigates back
 * with ServiceEventAdded and sends an analytics event.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using altavel.Controls;
using altavel.Models.Api;
using altavel.Models.Api.Dictionary.Output;
using altavel.Models.Api.File.Output;
using altavel.Models.Api.Product.Output.Internal;
using altavel.Resources;
using altavel.Services.Implementations.Api;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;
using altavel.ViewModels.Popups;
using altavel.ViewModels.ServiceEvents.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace altavel.ViewModels.ServiceEvents.Internal
{
    public class NewServiceEventInternalViewModel : BasePageViewModel
    {
        #region Fields

        private readonly IDictionaryService _dictionaryService;
        private readonly IUserDialogs _userDialogs;
        private readonly IProductService _productService;
        private readonly IFileService _fileService;
        private readonly IPermissionService _permissionService;
        private readonly IPhotoPickerService _photoPickerService;

        /// <summary>
        /// Selections hold the display Value strings chosen in the popups;
        /// ExecuteAddServiceEventCommand maps them back to keys.
        /// </summary>
        private string _selectedService;
        private string _selectedPayment;
        private DateTime _selectedDate = DateTime.Today;
        private PeopleLookupOutput.Person _selectedEngineer;
        private string _selectedProblem;
        /// <summary>
        /// Set from Init's data; its Cid drives the type loads and its InstallationId is sent on
        /// submit.
        /// </summary>
        private ProductDetailsInternalOutput.ProductDetailsInternal _installationDetails;

        /// <summary>
        /// Null until the matching load started in Init succeeds; each select command checks for
        /// null or empty before opening its popup.
        /// </summary>
        private List<ServiceTypesInternalOutput.ServiceType> _serviceTypes;
        private List<DictionaryOutput.DictionaryItem> _paymentTypes;
        private List<ProblemTypesOutput.DictionaryItem> _problemTypes;

        private string _description;
        private string _orderNumber;
        private string _serviceHours;
        private string _report;

        /// <summary>
        /// Set together by PickFile and reset together by ExecuteClearAttachmentCommand; a
        /// non-empty path is what makes the submit upload a file.
        /// </summary>
        private string _attachmentPath;
        private string _attachmentFileName;
        private string _attachmentFileSize;
        private bool _fileExternallyVisible;
        public bool _clearAttachmentVisibility;

        #endregion

        #region Constructor

        public NewServiceEventInternalViewModel(
            INavigationService navigationService,
            ISettingsService settingsService,
            IDictionaryService dictionaryService,
            IUserDialogs userDialogs,
            IProductService productService,
            IFileService fileService,
            IPermissionService permissionService,
            IPhotoPickerService photoPickerService) : base(navigationService, settingsService)
        {
            _dictionaryService = dictionaryService;
            _userDialogs = userDialogs;
            _productService = productService;
            _fileService = fileService;
            _permissionService = permissionService;
            _photoPickerService = photoPickerService;

            SelectServiceCommand = new Command(async () => { ExecuteSelectServiceCommand(); });

            SelectPaymentCommand = new Command(async () => { ExecuteSelectPaymentCommand(); });

            SelectEngineerCommand = new Command(async () => { ExecuteSelectEngineerCommand(); });

            SelectProblemCommand = new Command(async () => { ExecuteSelectProblemCommand(); });

            AddServiceEventCommand = new Command(async () => { ExecuteAddServiceEventCommand(); });

            PickFileCommand = new Command(async () => { await ExecutePickFileCommand(); });

            ClearAttachmentCommand = new Command(async () => { ExecuteClearAttachmentCommand(); });

            ScreenNameAnalytics = "New Service Event";
            AppBarText = AppResources.ServiceEventText;
        }

        #endregion

        #region Init

        public override void Init(object data)
        {
            base.Init(data);
            // Init is given the installation's details; both type loads below read its Cid.
            _installationDetails = data as ProductDetailsInternalOutput.ProductDetailsInternal;
            // The three loads start without awaiting and run side by side, so Init returns at once
            // and each list fills in when its response arrives.
            InitDictionaries();
            InitServiceTypes();
            InitProblemTypes();
        }

        public override void ReverseInit(object data)
        {
            base.ReverseInit(data);
            // Popup results come back here: list choices as a SelectListModel tagged by type, the
            // engineer as a Person; other data is ignored.
            if (data is SelectListPopupViewModel.SelectListModel)
            {
                SetSelectedProperty(data);
            }
            else if (data is PeopleLookupOutput.Person)
            {
                var item = (PeopleLookupOutput.Person)data;
                SelectedEngineer = item;
            }
        }

        #endregion

        #region Methods

        private async Task ExecutePickFileCommand()
        {
            // Storage is checked first, then photos; either refusal ends with a warning and no
            // picker is shown.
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
            // PickFile is started without awaiting, so this command finishes before the picker
            // closes.
            PickFile();
        }

        private async Task PickFile()
        {
            try
            {
                // PickAsync returns null when the user cancels, which leaves any earlier
                // attachment in place.
                var file = await FilePicker.PickAsync();
                if (file == null)
                {
                    return;
                }
                var filePath = file.FullPath;
                // The attachment fields change only when the picked path exists on disk.
                if (File.Exists(filePath))
                {
                    AttachmentFileName = file.FileName;
                    AttachmentPath = filePath;
                    // Size is the raw byte count as a decimal string with no unit; a 2048-byte
                    // file gives "2048".
                    AttachmentFileSize = new FileInfo(filePath).Length.ToString();
                    ClearAttachmentVisibility = true;
                }
            }
            catch (System.Exception e)
            {
                ShowToast(AppResources.CouldNotLoadFileText, ToastDRAVEVIO.ToastType.Warning);
            }
        }

        private void ExecuteClearAttachmentCommand()
        {
            // Empty strings clear the attachment; the submit tests the path with IsNullOrEmpty, so
            // no upload follows.
            AttachmentFileName = string.Empty;
            AttachmentPath = string.Empty;
            AttachmentFileSize = string.Empty;
            ClearAttachmentVisibility = false;
        }

        private async Task InitDictionaries()
        {
            // Payment types come from the shared dictionary through GetDict, which shows a loading
            // dialog and reports failures itself.
            _paymentTypes = (await GetDict(DictionaryOutput.DictionaryType.PAYMENT)).Items;
        }

        private async Task InitProblemTypes()
        {
            // Problem types depend on the installation's Cid and the user's email.
            var response = await _dictionaryService.GetProblemTypes(_installationDetails.Cid, UserEmail);
            if (response == null)
            {
                ShowToast(AppResources.CheckInternetText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }
            // Success is the number 2 here; any other code shows the server's description and
            // leaves _problemTypes unset.
            if (response.Code == 2)
            {
                _problemTypes = response.Items;
            }
            else
            {
                ShowToast(response.Description, ToastDRAVEVIO.ToastType.Error);
            }
        }

        private async Task InitServiceTypes()
        {
            var response = await _productService.GetServiceTypesInternal(_installationDetails.Cid, UserEmail);
            if (response == null)
            {
                ShowToast(AppResources.CheckInternetText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }
            // This response carries its code as the string "2" for success; other codes show the
            // description and leave _serviceTypes unset.
            if (response.Code == "2")
            {
                _serviceTypes = response.Items;
            }
            else
            {
                ShowToast(response.Description, ToastDRAVEVIO.ToastType.Error);
            }
        }

        private async Task<DictionaryOutput> GetDict(DictionaryOutput.DictionaryType type)
        {
            // The initial object is always replaced by the service result, which may be null.
            DictionaryOutput response = new DictionaryOutput();
            // The loading dialog closes when the using block ends, before any toast appears.
            using (_userDialogs.Loading(AppResources.LoadingText))
            {
                response = await _dictionaryService.GetDictionary(type);
            }
            // After a toast, null is returned for a missing response or any code other than 2, so
            // callers get either a successful response or null.
            if (response == null)
            {
                ShowToast(AppResources.CheckInternetText, ToastDRAVEVIO.ToastType.Warning);
                return null;
            }
            if (response.Code == 2)
            {
                return response;
            }
            ShowToast(response.Description, ToastDRAVEVIO.ToastType.Error);
            return null;
        }

        private void SetSelectedProperty(object data)
        {
            var item = (SelectListPopupViewModel.SelectListModel)data;
            // The Type tag is the one set when the popup was opened; an unknown tag changes
            // nothing.
            switch (item.Type)
            {
                case "SERVICE_TYPE":
                    SelectedService = item.SelectedItem;
                    break;
                case "PAYMENT_TYPE":
                    SelectedPayment = item.SelectedItem;
                    break;
                case "PROBLEM_TYPE":
                    SelectedProblem = item.SelectedItem;
                    break;
            }
        }

        private void ExecuteSelectServiceCommand()
        {
            if (_serviceTypes == null || _serviceTypes.Count == 0)
            {
                ShowToast("Service types not found", ToastDRAVEVIO.ToastType.Warning);
                return;
            }
            // The popup shows only the Value strings; the matching key is looked up again when the
            // event is submitted.
            NavigationService.PushPopup<SelectListPopupViewModel>(new SelectListPopupViewModel.SelectListModel()
            {
                Items = _serviceTypes.Select(x => x.Value).ToList(),
                Type = "SERVICE_TYPE",
                PopupTitle = AppResources.ServicesText
            });
        }

        private void ExecuteSelectPaymentCommand()
        {
            if (_paymentTypes == null || _paymentTypes.Count == 0)
            {
                ShowToast("Payment types not found", ToastDRAVEVIO.ToastType.Warning);
                return;
            }
            NavigationService.PushPopup<SelectListPopupViewModel>(new SelectListPopupViewModel.SelectListModel()
            {
                Items = _paymentTypes.Select(x => x.Value).ToList(),
                Type = "PAYMENT_TYPE",
                PopupTitle = AppResources.PaymentTypesText
            });
        }

        private void ExecuteSelectEngineerCommand()
        {
            // No model is passed; the chosen engineer comes back through ReverseInit as a Person.
            NavigationService.PushPopup<PeopleLookupPopupViewModel>();
        }

        private void ExecuteSelectProblemCommand()
        {
            if (_problemTypes == null || _problemTypes.Count == 0)
            {
                ShowToast("Problem types not found", ToastDRAVEVIO.ToastType.Warning);
                return;
            }
            NavigationService.PushPopup<SelectListPopupViewModel>(new SelectListPopupViewModel.SelectListModel()
            {
                Items = _problemTypes.Select(x => x.Value).ToList(),
                Type = "PROBLEM_TYPE",
                PopupTitle = AppResources.ProblemTypesText
            });
        }

        private bool Validate()
        {
            // Checks run in a fixed order and stop at the first failure, so only one warning shows
            // at a time; service, payment, engineer and problem are required.
            if (string.IsNullOrEmpty(SelectedService))
            {
                ShowToast(AppResources.PleaseChooseServiceTypeText, ToastDRAVEVIO.ToastType.Warning);
                return false;
            }
            if (string.IsNullOrEmpty(SelectedPayment))
            {
                ShowToast(AppResources.PleaseChoosePaymentTypeText, ToastDRAVEVIO.ToastType.Warning);
                return false;
            }
            if (SelectedEngineer == null)
            {
                ShowToast(AppResources.PleaseChooseEngineerText, ToastDRAVEVIO.ToastType.Warning);
                return false;
            }
            if (string.IsNullOrEmpty(SelectedProblem))
            {
                ShowToast(AppResources.PleaseChooseProblemTypeText, ToastDRAVEVIO.ToastType.Warning);
                return false;
            }
            // Description is optional but limited to 249 characters, since length 250 or more is
            // rejected; Report below allows up to 999.
            if (!string.IsNullOrEmpty(Description) && Description.Length >= 250)
            {
                ShowToast(AppResources.DescTooLong250Text, ToastDRAVEVIO.ToastType.Warning);
                return false;
            }
            if (!string.IsNullOrEmpty(Report) && Report.Length >= 1000)
            {
                ShowToast(AppResources.ReportTooLong1000Text, ToastDRAVEVIO.ToastType.Warning);
                return false;
            }
            return true;
        }

        private async Task ExecuteAddServiceEventCommand()
        {
            if (!Validate())
            {
                return;
            }
            // Each chosen string is matched exactly against its list's Value to recover the Key
            // sent to the server; the popups took these strings from the same lists.
            ServiceTypesInternalOutput.ServiceType service = _serviceTypes.FirstOrDefault(x => x.Value == SelectedService);
            DictionaryOutput.DictionaryItem payment = _paymentTypes.FirstOrDefault(x => x.Value == SelectedPayment);
            ProblemTypesOutput.DictionaryItem problem = _problemTypes.FirstOrDefault(x => x.Value == SelectedProblem);
            var response = new AddServiceEventInternalOutput();
            using (_userDialogs.Loading(AppResources.LoadingText))
            {
                response = await _productService.AddServiceEventInternal(_installationDetails.InstallationId,
                    UserEmail,
                    SelectedDate.ToString("yyyy-MM-dd"),
                    service.Key,
                    payment.Key,
                    SelectedEngineer.Id,
                    problem.Key,
                    OrderNumber,
                    ServiceHours,
                    Description,
                    Report);
            }
            // A null response, for example with no connection, is reported as in the dictionary
            // loaders.
            if (response == null)
            {
                ShowToast(AppResources.CheckInternetText, ToastDRAVEVIO.ToastType.Warning);
                return;
            }
            // This response reports success as the string "2"; other codes show the server's
            // description and keep the user on the page.
            if (response.Code != "2")
            {
                ShowToast(response.Description, ToastDRAVEVIO.ToastType.Error);
                return;
            }
            // With an attachment, SendAttachment takes over the alert, navigation and analytics,
            // so this method returns instead of running them as well.
            if (!string.IsNullOrEmpty(AttachmentPath))
            {
                // response.Item is the int passed on as the event id for the upload.
                await SendAttachment(response.Item);
                return;
            }
            // Alert first, then back navigation carrying ServiceEventAdded to the previous page,
            // then the analytics event.
            await _userDialogs.AlertAsync(AppResources.SEAddedText);
            await NavigationService.GoBack(ProductDetailsViewModel.AddedEvent.ServiceEventAdded, true);
            SendDetailedEvent("service_event", "ADDED", "user_type", "INTERNAL", "default");
        }

        /// <summary>
        /// Uploads the attachment to the already created event; every outcome ends by navigating
        /// back unless the user chooses to retry.
        /// </summary>
        private async Task SendAttachment(int id)
        {
            var result = new UploadAttachmentFileOutput();
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                // The event id is sent as text with the service-event document type, and
                // FileExternallyVisible comes from the bound property.
                result = await _fileService.UploadAttachmentFile(UserEmail,
                        id.ToString(),
                        DocumentService.DocumentTypeInternal.ServiceEvent,
                        false,
                        AttachmentPath,
                        "",
                        FileExternallyVisible);
            }
            //if file request has failed
            if (result == null || result.Code != 2)
            {
                var retry = false;
                // Code 1 gets only an Ok notice; retry stays false, so it falls through to the
                // without-file ending.
                if (result != null && result.Code == 1) //file request has failed because maximum ar is 0
                {
                    await _userDialogs.ConfirmAsync(AppResources.YouDontHaveARToUploadFileText, AppResources.InfoText, "Ok");
                }
                else
                {
                    // Any other failure, including a null result, asks yes or no; yes starts a
                    // fresh upload.
                    retry = await _userDialogs.ConfirmAsync(AppResources.SEAddedButErrorFileText, AppResources.InfoText, AppResources.YesText, AppResources.NoText);
                }

                //if user has confirmed upload again
                if (retry)
                {
                    // Each retry is a new recursive call with the same id and path, repeating
                    // until an upload succeeds or the user answers no.
                    await SendAttachment(id);
                    return;
                }
                else //service event stays without file
                {
                    // This path shows the alert and navigates back, since the event is already
                    // saved.
                    await _userDialogs.AlertAsync(AppResources.SEAddedWithoutFileText);
                    await NavigationService.GoBack(ProductDetailsViewModel.AddedEvent.ServiceEventAdded, true);
                    SendDetailedEvent("service_event", "ADDED_WITHOUT_PHOTO", "user_type", "INTERNAL", "default");
                    return;
                }
            }
            //send service event with file was succcessful
            if (result.Code == 2)
            {
                await _userDialogs.AlertAsync(AppResources.SEAddedWithFileText);
                await NavigationService.GoBack(ProductDetailsViewModel.AddedEvent.ServiceEventAdded, true);
                SendDetailedEvent("service_event", "ADDED_WITH_PHOTO", "user_type", "INTERNAL", "default");
            }
        }

        #endregion

        #region Fields and Properties
        /// <summary>
        /// ServiceHours and OrderNumber are free text sent as they are; Validate does not check
        /// them.
        /// </summary>
        public string ServiceHours
        {
            get { return _serviceHours; }
            set { SetProperty(ref _serviceHours, value); }
        }

        public string OrderNumber
        {
            get { return _orderNumber; }
            set { SetProperty(ref _orderNumber, value); }
        }

        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        public string Report
        {
            get { return _report; }
            set { SetProperty(ref _report, value); }
        }

        public string SelectedService
        {
            get => _selectedService;
            set => SetProperty(ref _selectedService, value);
        }

        public string SelectedPayment
        {
            get => _selectedPayment;
            set => SetProperty(ref _selectedPayment, value);
        }

        /// <summary>
        /// Defaults to today through the field initializer.
        /// </summary>
        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set { SetProperty(ref _selectedDate, value); }
        }

        public Command SelectServiceCommand { get; set; }
        public Command SelectPaymentCommand { get; set; }
        public Command SelectEngineerCommand { get; set; }
        public Command SelectProblemCommand { get; set; }
        public Command AddServiceEventCommand { get; set; }
        public Command PickFileCommand { get; set; }
        public Command ClearAttachmentCommand { get; set; }

        public PeopleLookupOutput.Person SelectedEngineer
        {
            get => _selectedEngineer;
            set => SetProperty(ref _selectedEngineer, value);
        }

        public string SelectedProblem
        {
            get => _selectedProblem;
            set => SetProperty(ref _selectedProblem, value);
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
        /// Passed as the last argument of the upload in SendAttachment.
        /// </summary>
        public bool FileExternallyVisible
        {
            get { return _fileExternallyVisible; }
            set { SetProperty(ref _fileExternallyVisible, value); }
        }

        /// <summary>
        /// True after a file is picked, false after clearing.
        /// </summary>
        public bool ClearAttachmentVisibility
        {
            get => _clearAttachmentVisibility;
            set => SetProperty(ref _clearAttachmentVisibility, value);
        }

        #endregion
    }
}
