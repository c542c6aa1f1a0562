/*
 * Handles one barcode or QR scan result per visit to a scanner page. ScanCommand runs when a scan
 * is reported and moves its work onto the main thread. There a flag blocks repeated results, the
 * text of Result is copied into Barcode, the device vibrates and plays a sound, and the app
 * navigates back carrying Result. OnAppearing clears the flag so the next visit accepts a new
 * result. IsAnalyzing and IsScanning are state for the scanner view, and their setters raise no
 * change notification.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;
using altavel.ViewModels.Base;
using altavel.Services.Implementations;
using altavel.Services.Interfaces;
using altavel.Resources;

namespace altavel.ViewModels
{
    public class QRScannerViewModel : BasePageViewModel
    {
        #region Fields
        private readonly INavigationService _navigationService;
        private readonly IAudio _audioService;
        private string _barcode = string.Empty;
        /// <summary>
        /// Set once a result is accepted and cleared in OnAppearing. The check and the set both run
        /// inside the main-thread callback, so scan callbacks queued before navigation completes
        /// return early instead of navigating back a second time.
        /// </summary>
        private bool _scanned;
        private bool _isAnalyzing = true;
        private bool _isScanning = true;
        /// <summary>
        /// Vibration length in milliseconds, turned into a TimeSpan in Vibrate.
        /// </summary>
        private readonly double _vibateDuration = 200;
        #endregion


        #region Constructors

        public QRScannerViewModel(INavigationService navigationService,
                                  ISettingsService settingsService,
                                  IAudio audioService) : base(navigationService, settingsService)
        {
            _navigationService = navigationService;
            _audioService = audioService;
            Barcode = string.Empty;
            ScreenNameAnalytics = "Scanning QR / Barcode";
            AppBarText = AppResources.ScanningQRBCText;
        }
        #endregion
        #region Methods

        public override void OnAppearing()
        {
            base.OnAppearing();
            _scanned = false;
        }
        #endregion
        #region Properties
        /// <summary>
        /// A new Command is built on every get. Result must already hold the scan before the
        /// command runs, because the main-thread callback reads Result.Text.
        /// </summary>
        public Command ScanCommand
        {
            get
            {
                return new Command(() =>
                {
                    IsAnalyzing = false;
                    IsScanning = false;

                    // The callback is queued and may run after the two assignments at the end of
                    // this lambda, so its own assignments of false can come after they set both
                    // flags back to true.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        SendEvent(nameof(ScanCommand));

                        if (_scanned)
                        {
                            return;
                        }

                        _scanned = true;
                        IsAnalyzing = false;
                        IsScanning = false;

                        Barcode = Result.Text;

                        Vibrate();
                        _audioService.PlayAudioFile("ding.mp3");

                        // Passes the whole ZXing Result back to the previous page, not only the
                        // text copied into Barcode.
                        await _navigationService.GoBack(Result);
                    });
                    IsAnalyzing = true;
                    IsScanning = true;
                });
            }
        }

        /// <summary>
        /// Both handlers only write the message to the console, so a failed vibration still lets
        /// the sound play and navigation back happen.
        /// </summary>
        private void Vibrate()
        {
            try
            {
                Vibration.Vibrate(TimeSpan.FromMilliseconds(_vibateDuration));
            }
            catch (FeatureNotSupportedException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// No change notification; set only from Result.Text after a scan is accepted.
        /// </summary>
        public string Barcode { get => _barcode; set => _barcode = value; }

        public bool IsAnalyzing
        {
            get => _isAnalyzing;
            set
            {
                if (!Equals(_isAnalyzing, value))
                {
                    _isAnalyzing = value;
                }
            }
        }

        public bool IsScanning
        {
            get => _isScanning;
            set
            {
                if (!Equals(_isScanning, value))
                {
                    _isScanning = value;
                }
            }
        }
        public Result Result { get; set; }
        #endregion


    }
}
