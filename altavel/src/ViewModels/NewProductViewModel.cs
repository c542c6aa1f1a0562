/*
 * Backs the page for registering a new product installation. It collects a serial number,
 * production year, product category or name, a site, optional coordinates, a comment and a
 * picture, partly from user input and partly from scanner, map, site-list and popup pages it
 * navigates to. Those pages hand their results back through ReverseInit, which picks a handler by
 * the type of the returned object. Saving either registers the product on a site that has a
 * ServisID, or registers the product and its site together. When lookups fail while offline, the
 * page switches to draft mode and can store its fields as a NewProductDraft.
 */
using Acr.UserDialogs;
using altavel.Controls;
using altavel.Enums;
using altavel.Helpers;
using altavel.Models;
using altavel.Models.Api.Product.Input;
using altavel.Models.Api.Product.Output;
using altavel.Models.Api.ReportProduct.Output;
using altavel.Models.Api.Site.Output;
using altavel.Models.Drafts;
using altavel.Models.Sqlite;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using altavel.Custom.Bitmaps;
using altavel.Services.Implementations;
using altavel.ViewModels.Base;
using altavel.ViewModels.Popups;
using altavel.ViewModels.ReportProductIssue.Internal;
using SkiaSharp;
using ZXing;
using ToastType = altavel.Controls.ToastDRAVEVIO.ToastType;

namespace altavel.ViewModels
{
    public class NewProductViewModel : BasePageViewModel
    {
        #region -- Private attribute --

        /// <summary>
        /// Checks camera, location, storage and photo permissions. The Check… methods use it to
        /// decide whether to prompt the user or go ahead.
        /// </summary>
        private readonly IPermissionService _permissionService;
        /// <summary>
        /// Supplies the loading overlays wrapped around every service call, plus the confirm and
        /// alert dialogs.
        /// </summary>
        private readonly IUserDialogs _userDialogs;
        private readonly IProductService _productService;
        private readonly ISettingsService _settingsService;
        private readonly IReportProductIssueService _reportProductService;
        private readonly IPhotoPickerService _photoPickerService;

        private bool _coordinatesAddedVisibility;
        /// <summary>
        /// Holds the draft this page was opened from, or null. ExecuteSaveDraftCommand reuses its
        /// DraftId so that saving again updates that draft instead of creating another one.
        /// </summary>
        private NewProductDraft _currentDraft;
        private string _serialNumberIcon;
        private string _choosenProductName;
        private string _productionYear;
        private string _serialNumber;
        private string _selectedLocation;
        private string _productCommentValue;
        /// <summary>
        /// CounterLabel is exposed to the page, but no method here sets it.
        /// </summary>
        private int _counterLabel;
        private ContentView _mapContent;
        private SiteModel _selectedSite;
        private bool _draftMode;

        private string _longitude;
        private string _latitude;
        /// <summary>
        /// Holds a scanned code that did not resolve to a product. It is kept so
        /// SearchQrCodeCommand can repeat the lookup, and it is saved into drafts.
        /// </summary>
        private string _currentQrCode;

        private bool _isImageVisible;
        /// <summary>
        /// Holds the file path behind SelectedImageSource. Hiding the preview does not clear it, so
        /// drafts and the nameplate-from-picture scan can still use it.
        /// </summary>
        private string _selectedImagePath;
        private ImageSource _selectedImageSource;

        /// <summary>
        /// Keeps a second category or search popup from opening while one is loading or showing.
        /// Early exits reset it, and so does every ReverseInit call, because a popup closing brings
        /// the page back through ReverseInit.
        /// </summary>
        private bool _isShowingPopup;

        #endregion

        #region -- Public properties --

        public ContentView MapContent
        {
            get => _mapContent;
            set => SetProperty(ref _mapContent, value);
        }

        public string ChoosenProductName
        {
            get => _choosenProductName;
            set => SetProperty(ref _choosenProductName, value);
        }
        public string ProductionYear
        {
            get => _productionYear;
            set => SetProperty(ref _productionYear, value);
        }
        public string SerialNumber
        {
            get => _serialNumber;
            set => SetProperty(ref _serialNumber, value);
        }

        public string SerialNumberIcon
        {
            get => _serialNumberIcon;
            set => SetProperty(ref _serialNumberIcon, value);
        }
        public SiteModel SelectedSite
        {
            get => _selectedSite;
            set => SetProperty(ref _selectedSite, value);
        }
        public string SelectedLocation
        {
            get => _selectedLocation;
            set => SetProperty(ref _selectedLocation, value);
        }
        public string ProductCommentValue
        {
            get => _productCommentValue;
            set => SetProperty(ref _productCommentValue, value);
        }
        /// <summary>
        /// Holds the product that SaveProduct registers. It is rebuilt whenever a product comes
        /// from ProductDB navigation data, the category popup or a serial-number match.
        /// </summary>
        public ProductSqlModel ChoosenProduct { get; set; }

        /// <summary>
        /// Holds the location picked on the map. ChangeLocation passes it back to the map page so
        /// the map opens at that point.
        /// </summary>
        private SiteModel _selectedSiteModel { get; set; }
        public int CounterLabel
        {
            get => _counterLabel;
            set => SetProperty(ref _counterLabel, value);
        }

        public bool DraftMode
        {
            get => _draftMode;
            set => SetProperty(ref _draftMode, value);
        }
        /// <summary>
        /// CIDValue is a plain auto-property and raises no change notification.
        /// </summary>
        public string CIDValue { get; set; }

        public string Latitude
        {
            get => _latitude;
            set => SetProperty(ref _latitude, value);
        }

        public string Longitude
        {
            get => _longitude;
            set => SetProperty(ref _longitude, value);
        }

        public string CurrentQrCode
        {
            get => _currentQrCode;
            set => SetProperty(ref _currentQrCode, value);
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
        /// Like every expression-bodied command below, this getter builds a new Command on each
        /// read. A binding therefore keeps whatever instance it read first.
        /// </summary>
        public Command SelectPictureCommand => new Command(async () => await ExecuteSelectPictureCommand());
        #endregion

        #region -- Commands --

        public Command ScanProductQrCodeCommand => new Command(async () => await OnScanProductQrCode());
        /// <summary>
        /// When true, the coordinates picked on the map are shown. ExecuteClearCoordinatesCommand
        /// sets it back to false.
        /// </summary>
        public bool CoordinatesAddedVisibility
        {
            get => _coordinatesAddedVisibility;
            set => SetProperty(ref _coordinatesAddedVisibility, value);
        }

        #endregion

        public Command SelectCategoryCommand => new Command(async () => await ExecuteSelectCategory());
        public Command ChangeProductCommand => new Command(async () => await ExecuteChangeProductCommand());
        public Command SaveProductCommand => new Command(async () => await SaveProduct());
        public Command SelectSiteCommand => new Command(async () => await SelectSite());
        public Command SetProductLocationCommand => new Command(async () => await SetLocation());
        public Command ChangeLocationCommand => new Command(async () => await ChangeLocation());
        /// <summary>
        /// Unlike the expression-bodied commands, this one is created once, in the constructor.
        /// </summary>
        public Command ClearCoordinatesCommand { get; set; }
        public Command SearchInFCCommand => new Command(async () => await SearchInFC());
        public Command SaveDraftCommand => new Command(async () => await ExecuteSaveDraftCommand());
        public Command SearchQrCodeCommand => new Command(async () => await ExecuteSearchProductQrCode());
        public Command ScanNameplateCommand => new Command(async () => await ExecuteScanNameplateCommand());
        public Command ScanNameplateFromPictureCommand => new Command(async () => await ExecuteScanNameplateFromPictureCommand());
        public Command ClosePreview => new Command(async () => await ExecuteClosePreviewCommand());

        public NewProductViewModel(INavigationService navigationService, 
            IPermissionService permissionService, IUserDialogs userDialogs, 
            IProductService productService, ISettingsService settingsService,
            IReportProductIssueService reportProductService, IPhotoPickerService photoPickerService) : base(navigationService, settingsService)
        {
            _permissionService = permissionService;
            _userDialogs = userDialogs;
            _productService = productService;
            _settingsService = settingsService;
            _reportProductService = reportProductService;
            _photoPickerService = photoPickerService;

            ScreenNameAnalytics = "Add new product";

            ClearCoordinatesCommand = new Command(() => ExecuteClearCoordinatesCommand());
        }

        /// <summary>
        /// Reads the navigation payload. A report-issue model supplies a serial number, site
        /// details become SelectedSite, and a draft restores saved fields. After that the product
        /// and map are reset, and the page drops into draft mode if the device is offline.
        /// </summary>
        public override void Init(object data)
        {
            base.Init(data);
            switch (data)
            {
                case ReportProductIssueInternalViewModel.ReportIssueInternalNavigationModel param:
                    {
                        // An issue model without a serial number leaves Init at this point.
                        // ChoosenProduct and MapContent are then not set here, and the offline
                        // check below does not run.
                        if (param == null || string.IsNullOrEmpty(param.SerialNumber))
                        {
                            return;
                        }

                        SerialNumber = param.SerialNumber;

                        break;
                    }
                case SiteDetailsOutput.SiteDetails siteModel:
                    {
                        // SreId is filled from ServisID as well. A site that arrives this way
                        // therefore already carries both ids.
                        SelectedSite = new SiteModel()
                        {
                            Name = siteModel.SiteName,
                            City = siteModel.City,
                            Region = siteModel.Region,
                            ZipCode = siteModel.ZipCode,
                            ServisID = siteModel.ServisID,
                            Country = siteModel.Country,
                            Longitude = siteModel.Longitude,
                            Latitude = siteModel.Latitude,
                            SiteAddress = siteModel.SiteAddress,
                            CountryCode = siteModel.CountryCode,
                            SreId = siteModel.ServisID
                        };
                        break;
                    }
                case NewProductDraft param:
                    {
                        InitNewProductDraft(param);
                        break;
                    }
            }

            // Runs after the switch, so a product restored from a draft is still replaced by an
            // empty one here. Only ProductDB navigation data sets a real product.
            ChoosenProduct = new ProductSqlModel();
            MapContent = new ContentView();

            if (data is ProductDB product)
            {
                ChoosenProduct = new ProductSqlModel 
                { 
                    CID = product.CID,
                    Name = product.Name,
                    Parent = product.Parent,
                    Category = product.Category
                };
            }

            // A name is set only for ProductDB data. Every other payload leaves the name empty,
            // and Validate rejects an empty name until a product is picked.
            ChoosenProductName = (data as ProductDB) == null ? string.Empty : (data as ProductDB).Name;
            if (!IsOnline)
            {
                SwitchToDraftMode();
            }
        }

        /// <summary>
        /// Handles the value a child page or popup returns. Site, location, category and
        /// serial-number results are applied to the form, and a scanner Result starts a product
        /// lookup.
        /// </summary>
        public override void ReverseInit(object data)
        {
            base.ReverseInit(data);
            _isShowingPopup = false;

            if (data == null) return;
            switch (data)
            {
                case Result result:
                    // The lookup is started without being awaited. ReverseInit returns while the
                    // request is still running, and the fields update when it completes.
                    OnQrCodeRecieved(result.Text);
                    break;
                case SiteModel site:
                    {
                        SelectedSite = site;
                        break;
                    }
                case LocationModel recievedLocation:
                    {
                        SetLocationToProduct(recievedLocation);
                        break;
                    }
                // A category picked in the popup opened by ExecuteSelectCategory arrives here.
                case SelectProductCategoryPopupMessage popUpResult:
                    {
                        SetSelectedProduct(popUpResult.ProductCategory);
                        break;
                    }
                // This is a single product picked from the popup that SearchInFC opens when
                // several products match.
                case SearchProductInFCBySerialNumberOutput.Product recievedProduct:
                    {
                        SetProductFromFC(recievedProduct);
                        SendDetailedEvent("product_matched", "SUCCESSFULL", "user_type", "EXTERNAL");
                        break;
                    }
                case string serialNumber:
                    {
                        SerialNumber = serialNumber.ToString();
                        if (SerialNumber != null)
                        {
                            // Splitting with a null separator splits on whitespace, and dropping
                            // empty entries and joining with "" removes all whitespace. For
                            // example, "AB 12 34" becomes "AB1234".
                            SerialNumber = string.Join("", SerialNumber.Split((string[])null, StringSplitOptions.RemoveEmptyEntries));
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Resolves scanned text to a product through the report service. The outcome depends on
        /// the text length and on what the service returns.
        /// </summary>
        private async Task OnQrCodeRecieved(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                var result = new QrCodeProductOutput();
                using (_userDialogs.Loading(AppResources.PleaseWaitText))
                {
                    result = await _reportProductService.GetQrCodeProduct(text);
                }

                // A short code the service does not know is taken as the serial number itself. A
                // 12-character code with no match, for example, fills SerialNumber, shows no toast
                // and leaves CurrentQrCode unchanged.
                if (result == null && text.Length < 20)
                {
                    SerialNumber = text;
                    return;
                }

                // Text of 20 or more characters with no match, or a match without a serial number,
                // is kept in CurrentQrCode for a later retry.
                if (result == null || string.IsNullOrEmpty(result.SerialNumber))
                {
                    ShowToast(AppResources.QRNotFoundText, ToastType.Warning);
                    CurrentQrCode = text;
                    return;
                }

                ShowToast(AppResources.QRFoundText, ToastType.Success);
                SerialNumber = result.SerialNumber;
                ProductionYear = result.ProductionYear;
            }
        }
        /// <summary>
        /// Repeats the lookup for a code that earlier returned no product. It does nothing when no
        /// such code is stored.
        /// </summary>
        private async Task ExecuteSearchProductQrCode()
        {
            if (!string.IsNullOrEmpty(CurrentQrCode))
            {
                await OnQrCodeRecieved(CurrentQrCode);
            }
        }

        /// <summary>
        /// Copies the draft's fields back into the form and remembers the draft so that a later
        /// save updates it. The product and site are not part of a draft, so they have to be chosen
        /// again.
        /// </summary>
        private void InitNewProductDraft(NewProductDraft draft)
        {
            _currentDraft = draft;
            SerialNumber = draft.SerialNumber;
            ProductCommentValue = draft.Description;
            CurrentQrCode = draft.QRCodeScanned;
            ProductionYear = draft.ProductionYear;
            // The string path converts implicitly to an ImageSource. The preview is shown only if
            // that source is not empty.
            SelectedImageSource = draft.SelectedImagePath;
            _selectedImagePath = draft.SelectedImagePath;
            if (!SelectedImageSource.IsEmpty)
            {
                IsImageVisible = true;
            }
        }
        /// <summary>
        /// Shows the offline toast and sets DraftMode. SearchInFC clears DraftMode again once a
        /// search response arrives.
        /// </summary>
        private void SwitchToDraftMode()
        {
            ShowToast(AppResources.YouAreOfflineDraftSwitchedText, ToastType.Info);
            DraftMode = true;
        }

        /// <summary>
        /// Opens the scanner modally only once camera permission is granted. The scan result comes
        /// back through ReverseInit as a Result.
        /// </summary>
        public async Task OnScanProductQrCode()
        {
            var permissionStatus = await CheckCameraPermission();
            if (permissionStatus)
            {
                await NavigationService.NavigateTo<QRScannerViewModel>(setModal: true);
            }
        }

        private async Task ChangeLocation()
        {
            await NavigationService.NavigateTo<SelectFromMapViewModel>(_selectedSiteModel, true);
        }

        private async Task SetLocation()
        {
            await NavigationService.NavigateTo<SelectFromMapViewModel>(null, true);
        }

        /// <summary>
        /// Keeps the picked location as a SiteModel so the map can reopen at it. It also shows the
        /// coordinates as strings.
        /// </summary>
        private void SetLocationToProduct(LocationModel location)
        {
            _selectedSiteModel = new SiteModel
            {
                City = location.City,
                Country = location.Country,
                CountryCode = location.CountryCode,
                Name = location.Name,
                DistanceFromUser = location.DistanceFromUser,
                IsApproved = location.IsApproved,
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                NodeId = location.NodeId,
                Region = location.Region,
                ServisID = location.ServisID,
                SiteAddress = location.SiteAddress,
                Status = location.Status,
                ZipCode = location.ZipCode
            };

            // Number formatting may use a comma as the decimal separator, depending on culture.
            // Replacing it always gives a dot form, for example "50,45" becomes "50.45".
            Longitude = _selectedSiteModel.Longitude.ToString().Replace(',', '.');
            Latitude = _selectedSiteModel.Latitude.ToString().Replace(',', '.');
            CoordinatesAddedVisibility = true;
        }

        /// <summary>
        /// Resets only the displayed coordinates to "0" and hides them. _selectedSiteModel keeps
        /// the last picked location.
        /// </summary>
        private void ExecuteClearCoordinatesCommand()
        {
            Latitude = "0";
            Longitude = "0";

            CoordinatesAddedVisibility = false;
        }

        /// <summary>
        /// The site list is opened only with location permission. The chosen site comes back
        /// through ReverseInit as a SiteModel.
        /// </summary>
        private async Task SelectSite()
        {
            var permissionStatus = await CheckLocationPermission();
            if (permissionStatus)
                await NavigationService.NavigateTo<SitesListViewModel>(true, true);
        }
        /// <summary>
        /// Calls itself again each time the user agrees to grant permission, so it keeps asking
        /// until the check passes or the user cancels. Cancelling returns false.
        /// </summary>
        public async Task<bool> CheckLocationPermission()
        {
            if (!await _permissionService.VerifyLocationPermission())
            {
                var response = await _userDialogs.ConfirmAsync(AppResources.AppNeedsLocationPermissionText,
                    AppResources.PermissionText,
                    AppResources.GrantPermissionText,
                    AppResources.CancelText);

                if (response)
                {
                    return await CheckLocationPermission();
                }
                
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires the serial number, production year, product, product name and site, then checks
        /// the year format. It shows one warning toast for whichever check fails first.
        /// </summary>
        bool Validate()
        {
            if (string.IsNullOrEmpty(SerialNumber) ||
                string.IsNullOrEmpty(ProductionYear) || ChoosenProduct == null || string.IsNullOrEmpty(ChoosenProductName) ||
                SelectedSite == null)
            {
                ShowToast(AppResources.YouHaveToFillAllText, ToastType.Warning);
                return false;
            }

            if (!Validation.IsValidProductionYear(ProductionYear))
            {
                ShowToast(AppResources.ProductionYearIsInvalidText, ToastType.Warning);
                return false;
            }

            return true;
        }
     
        /// <summary>
        /// Stores the product locally and records it for confirmation before any network call.
        /// Those local writes stay even if registration later fails.
        /// </summary>
        private async Task SaveProduct()
        {
            if (!Validate()) return;

            _settingsService.ClearCache(UserEmail);
            await App.LocalDatabase.SaveItemAsync(ChoosenProduct);
            _settingsService.UpdateProductToConfirm(ChoosenProduct, UserEmail);

            // A site that has a ServisID uses the simple registration path. That path returns at
            // its end and never reaches the product-and-site path below.
            if (!string.IsNullOrEmpty(SelectedSite.ServisID))
            {
                var registerProductInput = new RegisterProductInput
                {
                    SiteId = SelectedSite.ServisID,
                    Email = UserEmail,
                    SerialNumber = SerialNumber,
                    Category = string.IsNullOrEmpty(ChoosenProduct.Category) ? ChoosenProduct.Parent : ChoosenProduct.Category,
                    CID = ChoosenProduct.CID,
                    Comment = ProductCommentValue,
                    ManufacturingDate = ProductionYear,
                };
                var response = new RegisterProductOutput();

                // RegisterProduct
                using (_userDialogs.Loading(AppResources.PleaseWaitText))
                {
                    response = await _productService.RegisterProduct(registerProductInput);
                }
                // If the service returns nothing, the user sees the check-internet text. Otherwise
                // the server's own description is shown.
                var successText = AppResources.CheckInternetText;
                if (response != null)
                {
                     successText = response.Description;
                }

                await _userDialogs.AlertAsync(successText, okText: "Ok");

                // The page closes only on this exact combination of status text, registration
                // status and code. Any other response leaves the form filled in so the user can
                // retry.
                if (response != null && response.StatusText == "OK" &&
                    response.RegistrationStatus == "PEN" && response.Code == "2")
                {
                    SendDetailedEvent("register_add_installation", "REGISTERED", "user_type", "EXTERNAL");

                    await NavigationService.GoBack();
                }
                return;
            }

            // RegisterProductAndSiteinput
            var newRegisterProductInput = new RegisterProductAndSiteInput();

            // A site without an SreId is sent with all its address and coordinate details so it
            // can be created. A site that has one is referenced by SreId alone.
            if (string.IsNullOrEmpty(SelectedSite.SreId))
            {
                newRegisterProductInput = new RegisterProductAndSiteInput
                {
                    Category = string.IsNullOrEmpty(ChoosenProduct.Category) ? ChoosenProduct.Parent : ChoosenProduct.Category,
                    Email = UserEmail,
                    SerialNumber = SerialNumber,
                    CID = ChoosenProduct.CID,
                    Comment = ProductCommentValue,
                    ManufacturingDate = ProductionYear,
                    SiteAddress = SelectedSite.SiteAddress,
                    SiteCity = SelectedSite.City,
                    SiteCountry = SelectedSite.Country,
                    SiteId = SelectedSite.ServisID,
                    SiteLatitude = SelectedSite.Latitude,
                    SiteLongitude = SelectedSite.Longitude,
                    SiteName = SelectedSite.Name,
                    SiteRegion = SelectedSite.Region,
                    SiteZipCode = SelectedSite.ZipCode
                };
            }
            else
            {
                newRegisterProductInput = new RegisterProductAndSiteInput
                {
                    Category = string.IsNullOrEmpty(ChoosenProduct.Category) ? ChoosenProduct.Parent : ChoosenProduct.Category,
                    Email = UserEmail,
                    SerialNumber = SerialNumber,
                    CID = ChoosenProduct.CID,
                    Comment = ProductCommentValue,
                    ManufacturingDate = ProductionYear,
                    SreId = SelectedSite.SreId
                };
            }

            var siteResponse = new RegisterProductAndSiteOutput();
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                siteResponse = await _productService.RegisterProductAndSite(newRegisterProductInput);
            }

            var successText2 = AppResources.CheckInternetText;
            if (siteResponse != null)
            {
                successText2 = siteResponse.Description;
            }

            // The new site id returned for a created site is stored as its SreId and saved to
            // settings. Saving again then refers to that site by id instead of sending its
            // details.
            if (siteResponse != null && siteResponse.StatusText == "OK" && string.IsNullOrEmpty(SelectedSite.SreId))
            {
                SelectedSite.SreId = siteResponse.SiteId.ToString();
                _settingsService.UpdateSite(SelectedSite, UserEmail);
            }

            await Application.Current.MainPage.DisplayAlert(AppResources.InfoText, successText2, "Ok");

            // Unlike the first path, this one does not check the code field before closing the
            // page.
            if (siteResponse != null && siteResponse.StatusText == "OK" &&
                siteResponse.RegistrationStatus == "PEN")
            {
                SendDetailedEvent("register_add_installation", "REGISTERED_WITH_PENDING_SITE", "user_type", "EXTERNAL");
                await NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Loads the allowed categories and shows them in a popup. If the list cannot be fetched,
        /// the page switches to draft mode.
        /// </summary>
        public async Task ExecuteSelectCategory()
        {
            if (_isShowingPopup) return;
            IList<ProductCategoriesOutput.ProductCategory> items = new List<ProductCategoriesOutput.ProductCategory>();
            // The flag is set before the fetch so a second tap during loading is ignored. After
            // the popup is pushed, the flag stays set until ReverseInit receives the popup's
            // result.
            _isShowingPopup = true;
            using (_userDialogs.Loading(AppResources.LoadingText))
            {
                items = await _productService.GetAllowedCategories();
            }

            if (items == null)
            {
                SwitchToDraftMode();
                _isShowingPopup = false;
                return;
            }

            await NavigationService.PushPopup<ProductCategoriesPopupViewModel>(items, setModal: true);
        }

        /// <summary>
        /// Strips whitespace from the serial number and searches for it. No match shows a warning,
        /// one match fills the product at once, and several matches open a popup to pick one.
        /// </summary>
        private async Task SearchInFC()
        {
            if (_isShowingPopup) return;
            if (SerialNumber != null)
            {
                SerialNumber = string.Join("", SerialNumber.Split((string[])null, StringSplitOptions.RemoveEmptyEntries));
            }
            

            // A lone "-" is treated as no serial number. It is cleared without a toast.
            if (SerialNumber == "-")
            {
                SerialNumber = string.Empty;
                return;
            }
            if (string.IsNullOrEmpty(SerialNumber))
            {
                ShowToast(AppResources.PleaseProivideSNText, ToastType.Warning);
                return;
            }

            _isShowingPopup = true;
            SearchProductInFCBySerialNumberOutput response;
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                response = await _productService.SearchProductBySerialNumber(SerialNumber);
            }

            // A null response means draft mode when offline. When online it is reported as an
            // incorrect serial number.
            if (response == null)
            {
                if (!IsOnline)
                {
                    SwitchToDraftMode();
                }
                else
                {
                    ShowToast(AppResources.IncorrectSNText, ToastType.Warning);
                }

                _isShowingPopup = false;
                return;
            }

            DraftMode = false;
            var itemsCount = response.Items.Count;

            if (itemsCount == 0)
            {
                ShowToast(AppResources.ProductNotFoundText, ToastType.Warning);
                _isShowingPopup = false;
                SendDetailedEvent("search_in_fc", "UNSUCCESSFULL", "user_type", "EXTERNAL");
            }
            else if (itemsCount == 1)
            {
                SetProductFromFC(response.Items[0]);
                _isShowingPopup = false;
                SendDetailedEvent("product_matched", "SUCCESSFULL", "user_type", "EXTERNAL");
            }
            else
            {
                // With several matches, _isShowingPopup stays set until the chosen product returns
                // through ReverseInit.
                await NavigationService.PushPopup<Products.Popups.ProductsInFCPopupViewModel>(response.Items, setModal: true);
                SendDetailedEvent("search_in_fc", "SUCCESSFULL", "user_type", "EXTERNAL");
            }
        }

        /// <summary>
        /// A category pick has no CID or name, so the category is also shown as the product name.
        /// The product is marked as pending.
        /// </summary>
        private void SetSelectedProduct(ProductCategoriesOutput.ProductCategory product)
        {
            var prod = new ProductSqlModel
            {
                Category = product.ProductType,
                Status = InstallationStatus.Pending
            };
            ChoosenProduct = prod;
            ChoosenProductName = prod.Category;

        }

        private void SetProductFromFC(SearchProductInFCBySerialNumberOutput.Product product)
        {
            ChoosenProductName = product.ProductName;
            // A "-" manufacturing date is cleared. Validate then makes the user enter a production
            // year before saving.
            if (!string.IsNullOrEmpty(product.ManufacturingDate) && product.ManufacturingDate == "-")
            {
                ProductionYear = string.Empty;
            }
            else
            {
                ProductionYear = product.ManufacturingDate;
            }

            var productsqlModel = new ProductSqlModel
            {
                CID = product.Cid,
                Name = product.ProductName,
                Category = product.ProductType
            };
            ChoosenProduct = productsqlModel;



        }
        private async Task ExecuteChangeProductCommand()
        {
            await ExecuteSelectCategory();
        }
        /// <summary>
        /// Needs only a serial number, unlike Validate. The product and site are not stored in the
        /// draft.
        /// </summary>
        private async Task ExecuteSaveDraftCommand()
        {
            if (string.IsNullOrEmpty(SerialNumber))
            {
                ShowToast(AppResources.YouHaveToFillAllText, ToastType.Warning);
                return;
            }

            var draft = new NewProductDraft
            {
                SerialNumber = SerialNumber,
                ProductionYear = ProductionYear,
                Description = ProductCommentValue,
                QRCodeScanned = CurrentQrCode,
                SelectedImagePath = _selectedImagePath,
            };

            // Reusing the DraftId and stamping the time in day/month/year 24-hour format marks
            // this as an update of the draft the page was opened with.
            if (_currentDraft != null)
            {
                draft.DraftModified = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                draft.DraftId = _currentDraft.DraftId;
            }
            // The draft is saved through the static SettingsService class, not through the
            // injected _settingsService.
            SettingsService.UpdateDraftsArrayExternal(draft, UserEmail, PrefNames.ProductDrafts, SettingsService.Action.ADD);

            // An empty cancel text makes this confirm act as a plain acknowledgement. The page
            // goes back whatever the user answers.
            await _userDialogs.ConfirmAsync(AppResources.DraftSavedYouCanFindOnPageText, AppResources.ConfirmText, "Ok", "");
            await NavigationService.GoBack();
        }

        /// <summary>
        /// Opens the camera page with no bitmap, so it starts a live capture.
        /// ExecuteScanNameplateFromPictureCommand passes a bitmap instead.
        /// </summary>
        private async Task ExecuteScanNameplateCommand()
        {
            var permissionStatus = await CheckCameraPermission();
            if (permissionStatus)
            {
                await NavigationService.NavigateTo<CameraViewModel>(null, true);
            }

        }

        /// <summary>
        /// Works like CheckLocationPermission. It asks again after each agreement and returns false
        /// once the user cancels.
        /// </summary>
        public async Task<bool> CheckCameraPermission()
        {
            if (!await _permissionService.VerifyCameraPermission())
            {
                var response = await _userDialogs.ConfirmAsync(AppResources.ThisApplicationNeedsCameraPermQRSNText,
                    AppResources.PermissionText,
                    AppResources.GrantPermissionText,
                    AppResources.CancelText);
                
                if (response)
                {
                    return await CheckCameraPermission();
                }

                return false;
                
            }

            return true;
        }

        /// <summary>
        /// Needs storage and photo permission, and fails with a toast instead of prompting. It then
        /// lets the user pick a photo and shows it as the preview.
        /// </summary>
        async Task ExecuteSelectPictureCommand()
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

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                ShowToast(AppResources.NoGalleryText, ToastType.Warning);
                return;
            }

            var mediaOptions = new PickMediaOptions()
            {
                PhotoSize = PhotoSize.Medium
            };
            var mediaFile = await CrossMedia.Current.PickPhotoAsync(mediaOptions);

            // A null result means the user cancelled the picker. No analytics event is sent in
            // that case.
            if (mediaFile == null)
            {
                return;
            }

            string path = mediaFile.Path;

            if (!string.IsNullOrEmpty(path))
            {
                SelectedImageSource = path;
                _selectedImagePath = path;
                IsImageVisible = true;
            }

            // The event is sent even when the picked file has no path and the preview stays
            // hidden.
            SendEvent(nameof(ExecuteSelectPictureCommand));
        }

        /// <summary>
        /// Only hides the preview, on the main thread. The image path is kept for drafts and for
        /// the nameplate-from-picture scan.
        /// </summary>
        private async Task ExecuteClosePreviewCommand()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsImageVisible = false;
            });
        }

        /// <summary>
        /// Loads the picked image and hands it to the camera page. Landscape images are first
        /// rotated into portrait.
        /// </summary>
        private async Task ExecuteScanNameplateFromPictureCommand()
        {
            var permissionStatus = await CheckCameraPermission();
            if (permissionStatus)
            {
                var bitmap = BitmapExtensions.LoadBitmapFromPath(_selectedImagePath);

                // Only landscape images are rotated. A 4000x3000 image becomes 3000x4000, and
                // portrait or square images are passed on unchanged.
                if (bitmap.Width > bitmap.Height)
                {
                    using (bitmap)
                    {
                        var rotatedBitmap = new SKBitmap(bitmap.Height, bitmap.Width);

                        using (var canvas = new SKCanvas(rotatedBitmap))
                        {
                            // Moving the origin to the right edge and then rotating 90 degrees
                            // maps an original point (x, y) to (H − y, x), where H is the original
                            // height. The whole image lands inside the new canvas this way.
                            canvas.Translate(rotatedBitmap.Width, 0);
                            canvas.RotateDegrees(90);
                            canvas.DrawBitmap(bitmap, 0, 0);
                        }

                        // The original bitmap is disposed when the using block ends, after
                        // navigation. Only the rotated copy is handed to the camera page.
                        await NavigationService.NavigateTo<CameraViewModel>(rotatedBitmap, setModal: true);
                    }
                }
                else
                {
                    await NavigationService.NavigateTo<CameraViewModel>(bitmap, setModal: true);
                }
            }
        }

        /// <summary>
        /// Holds the form fields kept while offline. DraftId and DraftModified, which
        /// ExecuteSaveDraftCommand sets, come from the Draft base.
        /// </summary>
        public class NewProductDraft : Draft
        {
            public string SerialNumber { get; set; }
            public string ProductionYear { get; set; }
            public string Description { get; set; }
            public string QRCodeScanned { get; set; }
            public string SelectedImagePath { get; set; }
        }
    }
}
