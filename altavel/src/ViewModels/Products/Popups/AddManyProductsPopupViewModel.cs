/*
 * Creates several installations, or pending-site registrations, from one base product. It
 * generates a run of serial numbers and sends one request per serial. Init reads an
 * AddManyProductsNavModel and fills SerialNumbers from the base serial and Quantity.
 * SaveProductsCommand then runs SaveBaseProduct, which sends the base product alone and, depending
 * on whether the parent site is approved, passes the whole serial list to AddRestOfProducts or to
 * RegisterRestOfProductsWithPendingSite. Both bulk methods share the snAdded and snFailed lists
 * and report the outcome in an alert. They offer a retry of the failed serials and pop the popup
 * with the navigation model on full success or when the user declines to retry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using altavel.Models.Api.Site.Output.Internal;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using Acr.UserDialogs;
using altavel.ViewModels.Base;
using altavel.ViewModels.Products.Internal;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace altavel.ViewModels.Products.Popups
{
    public class AddManyProductsPopupViewModel : BasePageViewModel
    {
        #region Fileds

        private readonly IUserDialogs _userDialogs;
        private readonly IProductService _productService;

        /// <summary>
        /// Init assigns the same object as _navModel.BaseProduct, so anything written through
        /// either reference is seen by the caller that receives the popped navigation model.
        /// </summary>
        private NewProductInternalViewModel.BaseProductToAdd _baseProduct;
        private string _baseProductInstallationId;
        private ObservableCollection<string> _serialNumbers;
        /// <summary>
        /// Set in Init, and every later method reads Parent and BaseProduct from it without a null
        /// check, so Init must run with an AddManyProductsNavModel before the save command is used.
        /// </summary>
        private AddManyProductsNavModel _navModel;
        /// <summary>
        /// Holds the serials the current bulk pass accepted or rejected; each bulk method clears
        /// both lists at its start, so they only describe the latest pass.
        /// </summary>
        private List<string> snAdded;
        private List<string> snFailed;

        #endregion

        #region Constructor

        public AddManyProductsPopupViewModel(
            INavigationService navigationService,
            ISettingsService settingsService,
            IUserDialogs userDialogs,
            IProductService productService) : base(navigationService, settingsService)
        {
            _userDialogs = userDialogs;
            _productService = productService;

            ClosePopupCommand = new Command(() => ExecuteClosePopupCommand());
            // The lambda discards the Task returned by SaveBaseProduct, so the command returns as
            // soon as the first await yields and the rest of the save runs on its own.
            SaveProductsCommand = new Command(() => SaveBaseProduct());

            snAdded = new List<string>();
            snFailed = new List<string>();
        }

        #endregion

        #region Public

        public override void Init(object data)
        {
            base.Init(data);
            // The as-cast yields null for any other type, and the next line then throws.
            _navModel = data as AddManyProductsNavModel;
            BaseProduct = _navModel.BaseProduct;
            var serialNumber = BaseProduct.SerialNumber;

            SerialNumbers = new ObservableCollection<string>();
            // Produces Quantity serials with index i starting at 0; with a Quantity of zero or
            // less the list stays empty.
            for (int i = 0; i < BaseProduct.Quantity; i++)
            {
                string serial;
                // A dotted serial with no separator set is incremented in its last dot-separated
                // part, so base "A.7" with Quantity 3 gives "A.7", "A.8", "A.9". Otherwise the
                // first serial is the base itself and later ones append the separator and the
                // index, so "X100" with separator "-" gives "X100", "X100-1", "X100-2".
                if (serialNumber.Contains('.') && string.IsNullOrEmpty(_navModel.Separator))
                {
                    var splitted = serialNumber.Split('.');
                    var result = int.TryParse(splitted.Last(), out int res);
                    if (result)
                    {
                        // The parsed number plus the index replaces only the last segment, and the
                        // other segments are kept. The number is written back with int.ToString,
                        // so it carries no padding.
                        serial = (int.Parse(splitted.Last()) + i).ToString();
                        splitted[splitted.Length - 1] = serial;
                        serial = string.Join(".", splitted);

                    }
                    else
                        serial = (i == 0) ? serialNumber : serialNumber + _navModel.Separator + i.ToString();

                }
                else
                    serial = (i == 0) ? serialNumber : serialNumber + _navModel.Separator + i.ToString();

                SerialNumbers.Add(serial);
            }
        }
        #endregion

        #region Private

        /// <summary>
        /// Sends the base product first and goes on to a bulk method only when that call succeeds.
        /// On a null response, an INV status or a non-OK installation status, it shows an alert and
        /// returns with the popup still open.
        /// </summary>
        private async Task SaveBaseProduct()
        {
            // An unapproved parent site takes the register-with-pending-site path, sending the
            // parent's ServisID as SreId; an approved site gets installations added directly.
            if (!_navModel.Parent.IsApproved)
            {
                var registerInput = new Models.Api.Product.Input.RegisterProductAndSiteInput
                {
                    Category = BaseProduct.CCCode,
                    Email = UserEmail,

                    SerialNumber = BaseProduct.SerialNumber,
                    CID = BaseProduct.FoundCid,
                    Comment = BaseProduct.Comment,
                    ManufacturingDate = BaseProduct.ManufacturingDate,
                    SreId = _navModel.Parent.ServisID
                };
                var resultRegister = new Models.Api.Product.Output.RegisterProductAndSiteOutput();
                // The loading dialog is disposed when the using block ends, so it is gone before
                // any alert below appears.
                using (_userDialogs.Loading(AppResources.PleaseWaitText))
                {
                    resultRegister = await _productService.RegisterProductAndSite(registerInput);
                }

                // A null response is reported as a connection problem.
                if (resultRegister == null)
                {
                    await Application.Current.MainPage.DisplayAlert(
                        "Alert",
                       AppResources.CheckInternetText,
                        "Ok");
                    return;
                }

                // INV stops the whole batch and shows the server's Description; any other status,
                // null included, continues.
                if (resultRegister.RegistrationStatus != null && resultRegister.RegistrationStatus == "INV")
                {
                    _userDialogs.Alert(resultRegister.Description, AppResources.InfoText, "Ok");
                    return;
                }
                else
                {
                    // The full SerialNumbers list is passed, including the first entry generated
                    // from the base serial.
                    await RegisterRestOfProductsWithPendingSite(SerialNumbers.ToList());
                    SendDetailedEvent("register_add_installation", "REGISTERED_WITH_PENDING_SITE", "user_type", "INTERNAL", "default");
                }
            }
            else
            {
                var result = new Models.Api.Product.Output.Internal.AddInstallationInternalOutput();
                using (_userDialogs.Loading(AppResources.PleaseWaitText))
                {
                    result = await _productService.AddInstallationInternal(
                    UserEmail,
                    _navModel.Parent.ServisID,
                    BaseProduct.FoundCid,
                    BaseProduct.CommissioningDate,
                    BaseProduct.ManufacturingDate,
                    BaseProduct.SerialNumber,
                    BaseProduct.Latitude,
                    BaseProduct.Longitude,
                    BaseProduct.Altitude,
                    BaseProduct.PGCode,
                    BaseProduct.CCCode,
                    BaseProduct.StatusCode,
                    BaseProduct.Comment
                    );
                }

                // Checked in order: a null response, then a Description naming the MAT_DBU_UNIT
                // insert failure (shown as the wrong PG or category message), then any non-OK
                // status with a Description (shown as it is).
                if (result == null)
                {
                    await Application.Current.MainPage.DisplayAlert(
                        "Alert",
                        AppResources.CheckInternetText,
                        "Ok");
                    return;
                }
                else if (!string.IsNullOrEmpty(result.Description) && result.Description.Contains("cannot insert NULL into (\"SERVIS\".\"MATERIALS\".\"MAT_DBU_UNIT\")"))
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", AppResources.WrongPGorCategoryText, "Ok");
                    return;
                }
                else if (!string.IsNullOrEmpty(result.Description) && result.StatusText != null && result.StatusText != "OK")
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", result.Description, "Ok");
                    return;
                }

                // Only an OK status goes on. The installation id is stored on the navigation
                // model's base product so the caller can read it after the popup closes, and then
                // every serial is added.
                if (result.StatusText == "OK")
                {
                    SendDetailedEvent("register_add_installation", "ADDED", "user_type", "INTERNAL", "default");
                    _navModel.BaseProduct.InstallationId = result.InstallationId;
                    await AddRestOfProducts(SerialNumbers.ToList());
                }
                else
                {
                    // Reached when the status is not OK but none of the earlier checks matched,
                    // for example an empty Description or a null StatusText. The Description is
                    // shown when present, and "Info" otherwise.
                    var message = "Info";
                    if (!string.IsNullOrEmpty(result.Description))
                    {
                        message = result.Description;
                    }
                    await Application.Current.MainPage.DisplayAlert("Alert", message, "Ok");
                }
            }
          
        }

        /// <summary>
        /// Adds one installation per serial, reusing every other field of the base product, and
        /// sorts each serial into snAdded or snFailed. It then closes the popup on full success or
        /// lists the failures with a retry option.
        /// </summary>
        private async Task AddRestOfProducts(List<string> serialNumbers)
        {

            // One loading dialog covers the whole loop, and the summary alerts run only after it
            // is dismissed.
            using (_userDialogs.Loading(AppResources.PleaseWaitText))
            {
                snAdded.Clear();
                snFailed.Clear();

                for (int i = 0; i < serialNumbers.Count; i++)

                {
                    var currentSN = serialNumbers[i];


                    Models.Api.Product.Output.Internal.AddInstallationInternalOutput result = await _productService.AddInstallationInternal(

                    UserEmail,
                    _navModel.Parent.ServisID,
                    BaseProduct.FoundCid,
                    BaseProduct.CommissioningDate,
                    BaseProduct.ManufacturingDate,
                    currentSN,
                    BaseProduct.Latitude,
                    BaseProduct.Longitude,
                    BaseProduct.Altitude,
                    BaseProduct.PGCode,
                    BaseProduct.CCCode,
                    BaseProduct.StatusCode,

                    BaseProduct.Comment
                    );
                    // Uses the same classification as SaveBaseProduct. A non-OK status with an
                    // empty Description matches no branch, so that serial ends up in neither list.
                    if (!string.IsNullOrEmpty(result.Description) && result.Description.Contains("cannot insert NULL into (\"SERVIS\".\"MATERIALS\".\"MAT_DBU_UNIT\")"))
                    {
                        snFailed.Add(currentSN);
                    }
                    else if (!string.IsNullOrEmpty(result.Description) && result.StatusText != null && result.StatusText != "OK")
                    {
                        snFailed.Add(currentSN);
                    }
                    else if (result.StatusText == "OK")
                    {
                        SendDetailedEvent("register_add_installation", "ADDED", "user_type", "INTERNAL", "default");
                        snAdded.Add(currentSN);
                    }
                }
            }

            // Compared with the list passed in, so on a retry, success means every retried serial
            // went through. If some serials are in neither list and none failed, neither branch
            // runs and the popup stays open with no alert.
            if (snAdded.Count == serialNumbers.Count)
            {
                await Application.Current.MainPage.DisplayAlert("Success", "All products added", "Ok");
                await NavigationService.PopPopup(_navModel, true);
            }
            else if (snFailed.Count > 0)
            {
                // DisplayAlert returns true for the accept button "Ok" and false for "Retry". For
                // failures A.8 and A.9 the text reads "These product not added: A.8 A.9".
                var result = await Application.Current.MainPage.DisplayAlert("Alert", "These product not added: " + string.Join(" ", snFailed), "Ok", "Retry");
                if (result)
                {
                    await NavigationService.PopPopup(_navModel, true);
                }
                else
                {
                    // A copy is passed because the recursive call clears snFailed first; passing
                    // snFailed itself would empty the list before the loop reads it.
                    await AddRestOfProducts(snFailed.ToList());
                }

                return;
            }





        }


        /// <summary>
        /// Registers each serial through RegisterProductAndSite against the parent's ServisID.
        /// Unlike AddRestOfProducts, every serial lands in exactly one list, because any response
        /// that is neither null nor INV counts as registered.
        /// </summary>
        public async Task RegisterRestOfProductsWithPendingSite(List<string> serialNumbers)
        {
            snAdded.Clear();
            snFailed.Clear();

            for (int i = 0; i < serialNumbers.Count; i++)
            {
                var currentSN = serialNumbers[i];
                var registerInput = new Models.Api.Product.Input.RegisterProductAndSiteInput
                {
                    Category = BaseProduct.CCCode,
                    Email = UserEmail,
                    SerialNumber = currentSN,

                    CID = BaseProduct.FoundCid,
                    Comment = BaseProduct.Comment,
                    ManufacturingDate = BaseProduct.ManufacturingDate,
                    SreId = _navModel.Parent.ServisID
                };
                var resultRegister = new Models.Api.Product.Output.RegisterProductAndSiteOutput();
                // Each registration shows and dismisses its own loading dialog.
                using (_userDialogs.Loading(AppResources.PleaseWaitText))
                {
                    resultRegister = await _productService.RegisterProductAndSite(registerInput);
                }

                if (resultRegister == null)
                    snFailed.Add(currentSN);

                else if (resultRegister.RegistrationStatus != null && resultRegister.RegistrationStatus == "INV")
                {
                    snFailed.Add(currentSN);
                }
                else
                {
                    snAdded.Add(currentSN);
                    SendDetailedEvent("register_add_installation", "REGISTERED_WITH_PENDING_SITE", "user_type", "INTERNAL", "default");

                }
            }

            // Since each serial lands in exactly one list, any shortfall here means snFailed is
            // non-empty, so the retry alert is shown.
            if (snAdded.Count == serialNumbers.Count)
            {
                await Application.Current.MainPage.DisplayAlert("Success", "All products registered", "Ok");
                await NavigationService.PopPopup(_navModel, true);
            }

            else if (snFailed.Count > 0)
            {
                var result = await Application.Current.MainPage.DisplayAlert("Alert", "These product not registered: " + string.Join(" ", snFailed), "Ok", "Retry");
                if (result)
                {
                    await NavigationService.PopPopup(_navModel, true);
                }
                else
                {
                    // Retried with a copy of snFailed for the same reason as in AddRestOfProducts:
                    // the call clears snFailed before it reads its argument.
                    await RegisterRestOfProductsWithPendingSite(snFailed.ToList());
                }

                return;
            }
        }

        #endregion

        #region Properties

        public Command ClosePopupCommand { get; set; }

        public Command SaveProductsCommand { get; set; }

        public NewProductInternalViewModel.BaseProductToAdd BaseProduct
        {
            get
            {
                return _baseProduct;
            }
            set
            {
                SetProperty(ref _baseProduct, value);
            }
        }

        public ObservableCollection<string> SerialNumbers
        {
            get
            {
                return _serialNumbers;
            }
            set
            {
                SetProperty(ref _serialNumbers, value);
            }
        }

        #endregion

        #region Methods

        private void ExecuteClosePopupCommand()
        {
            // Pops with null, which the caller can tell apart from the navigation model returned
            // after a save.
            NavigationService.PopPopup(null, true);
        }

        #endregion

        #region Classes
        /// <summary>
        /// Input passed to Init and returned by PopPopup after a save. Separator is appended
        /// between the base serial and the index when serials are generated. Parent's IsApproved
        /// and ServisID choose the save path and the target site.
        /// </summary>
        public class AddManyProductsNavModel
        {
            public NewProductInternalViewModel.BaseProductToAdd BaseProduct { get; set; }
            public string Separator { get; set; }
            public NearbySitesInternalOutput.SiteModelInternal Parent { get; set; }
        }
        #endregion

    }
}
