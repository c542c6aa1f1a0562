/*
 * Checks a scanned product code for issues and shows the errors and warnings that come back. The
 * scan command asks for camera permission and then opens the QR scanner. When a ZXing Result is
 * handed back through ReverseInit, its text is sent to the product service and the answer fills
 * the Errors and Warnings lists. CopyVisibility is on only while there are issues to show, and the
 * copy command puts both lists on the clipboard as a single line.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Acr.UserDialogs;

using static altavel.Controls.ToastDRAVEVIO;
using altavel.Models.Api.CheckIssues.Output;
using altavel.Services.Interfaces;
using altavel.Services.Interfaces.Api;
using altavel.ViewModels.Base;

using ZXing;

using Xamarin.Forms;
using Xamarin.Essentials;
using System.Linq;

namespace altavel.ViewModels.CheckIssues
{
    public class CheckProductIssuesViewModel : BasePageViewModel
    {
        #region VARIABLES

        private readonly IPermissionService _permissionService;
        private readonly IProductService _productService;
        private readonly IUserDialogs _userDialogs;

        /// <summary>
        /// True only after a check returned at least one error or warning, so the copy action is
        /// offered only when there is something to copy.
        /// </summary>
        public bool CopyVisibility 
        {
            get => _copyVisibility;
            set => SetProperty(ref _copyVisibility, value);
        }

        private bool _copyVisibility;


        /// <summary>
        /// Stays null until the first check finishes; each check then replaces the whole collection
        /// rather than changing the old one.
        /// </summary>
        private ObservableCollection<string> _warnings;
        public ObservableCollection<string> Warnings
        {
            get => _warnings;
            set => SetProperty(ref _warnings, value);
        }

        private ObservableCollection<string> _errors;
        public ObservableCollection<string> Errors
        {
            get => _errors;
            set => SetProperty(ref _errors, value);
        }
        #endregion

        #region CONSTRUCTOR

        public CheckProductIssuesViewModel(INavigationService navigationService, ISettingsService settingsService, IPermissionService permissionService, IProductService productService, IUserDialogs userDialogs) : base(navigationService, settingsService)
        {
            _permissionService = permissionService;
            _productService = productService;
            _userDialogs = userDialogs;
            ScreenNameAnalytics = "Check issues";
        }
        #endregion

        #region METHODS

        /// <summary>
        /// Only a ZXing Result starts a check; any other payload is left to the base class. The
        /// check runs inside Task.Run, and an exception from it ends in an info toast instead of
        /// escaping.
        /// </summary>
        public override void ReverseInit(object data)
        {
            base.ReverseInit(data);
            if (data is Result) Task.Run(async () =>
            {
                try { await OnQrCodeRecieved((Result)data); }
                catch (Exception) { ShowToast("Could not check issues.", ToastType.Info); }
            });
        }

        private async Task OnScanProductQrCode()
        {
            // If camera permission is refused, the scanner is not opened and nothing else happens.
            bool permission = await _permissionService.VerifyCameraPermission();
            if (!permission) return;

            await NavigationService.NavigateTo<QRScannerViewModel>(null, true);
        }

        private async Task OnQrCodeRecieved(Result data)
        {
            // An empty or null decoded text never reaches the product service; the user sees "No
            // data found." instead.
            var qrText = data.Text;
            if (!string.IsNullOrEmpty(qrText))
                await CheckIssues(qrText);
            else ShowToast("No data found.", ToastType.Info);
        }

        private async Task CheckIssues(string qrCode)
        {
            // The loading dialog is disposed when the using block ends, which happens even if the
            // service call throws.
            using (_userDialogs.Loading($"Searching...", null, null, true))
            {
                var checkIssues = await _productService.CheckProductIssues(qrCode);
                // Issues are shown only when the response and both of its lists are non-null and
                // at least one list has an entry; a response with one null list counts as no
                // issues.
                if (checkIssues != null && checkIssues.Errors != null && checkIssues.Warnings != null &&
                    (checkIssues.Errors.Count > 0 ||
                    checkIssues.Warnings.Count > 0))
                {
                    Errors = new ObservableCollection<string>(checkIssues.Errors);
                    Warnings = new ObservableCollection<string>(checkIssues.Warnings);
                    CopyVisibility = true;
                }
                else
                {
                    // Both lists are emptied so results from an earlier scan do not stay on
                    // screen.
                    CopyVisibility = false;
                    ShowToast($"Issues not found.", ToastType.Info);
                    Errors = new ObservableCollection<string>();
                    Warnings = new ObservableCollection<string>();
                }
            }
        }


        private async Task ExecuteCopyAllCommand()
        {
            // An empty list is written as "-". For example, errors A and B with no warnings give
            // "ERRORS: A, B WARNINGS: -".
            var errors = Errors.Count > 0 ? string.Join(", ", Errors) : "-";
            var warnings = Warnings.Count > 0 ? string.Join(", ", Warnings) : "-";
            await Clipboard.SetTextAsync($"ERRORS: {errors} WARNINGS: {warnings}");
            ShowToast("Issues copied to clipboard", ToastType.Info);
        }

        #endregion

        #region COMMANDS

        public Command ScanProductQrCodeCommand
        {
            // The getter builds a new Command on each read, so the view gets a fresh instance
            // every time it binds.
            get => new Command(async () => { await OnScanProductQrCode(); });
        }

        public Command CopyAllCommand
        {
            get => new Command(async () => { await ExecuteCopyAllCommand(); });
        }
        #endregion
    }
}
