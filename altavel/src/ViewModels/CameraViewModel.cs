/*
 * Drives a serial-number scan screen that works in two modes, chosen by the data passed to Init:
 * no data gives a live camera with a photo cropper, and an SKBitmap gives a gallery image with an
 * image cropper. TakePhoto either raises TakePhotoEvent (camera mode) or crops the gallery image
 * straight away, while CropImage takes a captured bitmap through the photo cropper. Both crop
 * paths send the cropped bitmap to the IOCRService from DependencyService. On empty text they
 * alert and reload the page; on success they play a sound, vibrate, store RecognizedText and show
 * a preview canvas that paints the cropped bitmap. RecognizedText drives IsApproveButtonsVisible,
 * and the back and return commands hand it to GoBack.
 */
using altavel.Custom.Bitmaps;
using altavel.Dependency;
using altavel.Resources;
using altavel.Services.Interfaces;
using altavel.ViewModels.Base;
using Xamarin.Essentials;
using Acr.UserDialogs;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;
using altavel.Views;

namespace altavel.ViewModels
{
    public class CameraViewModel : BasePageViewModel
    {
        private readonly IPermissionService _permissionService;
        private readonly IUserDialogs _userDialogsService;
        private PhotoCropperCanvasView _photoCropper;
        private ImageCropperCanvasView _imageCropper;
        public event EventHandler<EventArgs> TakePhotoEvent;
        /// <summary>
        /// Vibration length in milliseconds, passed to Vibrate on a successful recognition.
        /// </summary>
        private readonly double _vibateDuration = 200;
        private readonly IAudio _audioService;
        /// <summary>
        /// Last crop sent to OCR; the preview paint handler reads it at paint time, so it always
        /// draws the most recent crop.
        /// </summary>
        private SKBitmap _croppedBitmap;
        /// <summary>
        /// Gallery image given to Init; null means camera mode, and it is passed again on Replace
        /// so a refresh keeps the same mode.
        /// </summary>
        private SKBitmap bitmap;
        private ContentView _canvasContainerContent;
        private ContentView _previewContainerContent;
        private bool _isPreviewVisible;
        private bool _IsCameraVisible;
        private bool _isApproveButtonsVisible;
        private bool _isFrameVisible;
        private string _recognizedText;
        private Color _backgroundColorValue;

        public CameraViewModel(INavigationService navigationService, ISettingsService settingsService, IPermissionService permissionService, IUserDialogs userDialogs, IAudio audioService)
            : base(navigationService, settingsService)
        {
            ScreenNameAnalytics = "Scan Serial Number";

            AppBarText = AppResources.ScanSNText;

            _permissionService = permissionService;
            _userDialogsService = userDialogs;
            _audioService = audioService;

            TakePhotoCommand = new Command(() => TakePhoto());
            BackButtonClickedCommand = new Command(() => ExecuteBackButtonClickedCommand());
            RefreshCameraContentCommand = new Command(() => RefreshCameraContent());

            // Returns the recognized text to the previous page, like the back button; it may be
            // null if nothing was read yet.
            ReturnRecognizedTextCommand = new Command(async () =>
            {
                await navigationService.GoBack(RecognizedText);
            });
        }

        public override void Init(object data)
        {
            base.Init(data);
            InitCropperCanvas(data);
        }

        /// <summary>
        /// Builds views, so the work is posted to the main thread and finishes after Init returns.
        /// The photo cropper is used only when data is null; any non-null data gets the image
        /// cropper built from bitmap, which is null unless data was an SKBitmap.
        /// </summary>
        private void InitCropperCanvas(object data)
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                bitmap = null;
                if (data is SKBitmap) { bitmap = (data as SKBitmap); }

                // Camera is shown and the background left transparent only when there is no
                // gallery image; a gallery image gets a black backdrop.
                IsCameraVisible = bitmap == null ? true : false;

                BackgroundColorValue = bitmap == null ? Color.Transparent : Color.Black;

                if (data == null)
                {
                    _photoCropper = new PhotoCropperCanvasView();
                    CanvasContainerContent = new ContentView();
                    CanvasContainerContent.Content = _photoCropper;
                }
                else
                {
                    _imageCropper = new ImageCropperCanvasView(bitmap);
                    CanvasContainerContent = new ContentView();
                    CanvasContainerContent.Content = _imageCropper;

                }
            });
        }

        public ContentView CanvasContainerContent
        {
            get { return _canvasContainerContent; }
            set { SetProperty(ref _canvasContainerContent, value); }
        }
        public ContentView PreviewContainerContent
        {
            get { return _previewContainerContent; }
            set { SetProperty(ref _previewContainerContent, value); }
        }

        public bool IsPreviewVisible
        {
            get { return _isPreviewVisible; }
            set { SetProperty(ref _isPreviewVisible, value); }
        }

        public bool IsCameraVisible
        {
            get
            {
                return _IsCameraVisible;
            }
            set
            {
                SetProperty(ref _IsCameraVisible, value);
            }
        }

        /// <summary>
        /// Replaces this page with a fresh CameraViewModel carrying the same bitmap, so a gallery
        /// session restarts on the same image and a camera session restarts with the camera; used
        /// after OCR returns nothing.
        /// </summary>
        private void RefreshCameraContent()
        {
            NavigationService.Replace<CameraViewModel>(bitmap);
        }

        public Command CropBtn
        {
            get;
            set;
        }

        public Command TakePhotoCommand
        {
            get;
            set;
        }

        public Color BackgroundColorValue
        {
            get { return _backgroundColorValue; }
            set { SetProperty(ref _backgroundColorValue, value); }
        }

        public Command RefreshCameraContentCommand
        {
            get;
            set;
        }

        public async Task Permission()
        {
            await _permissionService.VerifyCameraPermission();
        }

        public Command BackButtonClickedCommand { get; private set; }

        private async void ExecuteBackButtonClickedCommand()
        {
            await NavigationService.GoBack(RecognizedText);
        }
        /// <summary>
        /// The getter ignores any value set earlier and recomputes from RecognizedText on every
        /// read, overwriting the field, so the buttons show only once text exists; RecognizedText's
        /// setter raises this property's change so bindings re-read it.
        /// </summary>
        public bool IsApproveButtonsVisible
        {
            get
            {
                bool isVisible = (!String.IsNullOrEmpty(RecognizedText));
                return _isApproveButtonsVisible = isVisible;
            }
            set
            {
                SetProperty(ref _isApproveButtonsVisible, value);
            }
        }

        public string RecognizedText
        {
            get
            {
                return _recognizedText;
            }
            set
            {
                SetProperty(ref _recognizedText, value);
                RaisePropertyChanged("IsApproveButtonsVisible");
            }
        }

        public Command ReturnRecognizedTextCommand { get; set; }

        /// <summary>
        /// Camera mode hands capture to whoever subscribed to TakePhotoEvent, invoked with a null
        /// sender and without a null check, so a subscriber must exist; gallery mode crops the
        /// stored image directly.
        /// </summary>
        public async Task TakePhoto()
        {
            if (bitmap == null)
            {
                TakePhotoEvent.Invoke(null, EventArgs.Empty);
            }
            else
            {
                await CropImageFromGalerry();
            }
        }

        /// <summary>
        /// Reads the crop from _imageCropper, so Init must have run in gallery mode. Unlike
        /// CropImage, the failure alert and the page refresh run inside the using block, while the
        /// loading dialog is still open.
        /// </summary>
        public async Task CropImageFromGalerry()
        {
            string serialText;

            using (_userDialogsService.Loading(AppResources.PleaseWaitText))
            {
                _croppedBitmap = _imageCropper.CroppedBitmap;
                serialText = await DependencyService.Get<IOCRService>().ReadPhoto(_croppedBitmap);
                if (string.IsNullOrEmpty(serialText))
                {
                    await _userDialogsService.AlertAsync(AppResources.RecognitionFailedTryAgainText, AppResources.RecognitionFailedText);
                    RefreshCameraContent();
                    return;
                }
            }
            // Success feedback: sound and vibration come before RecognizedText is set, which in
            // turn reveals the approve buttons.
            _audioService.PlayAudioFile("ding.mp3");

            Vibrate();
            RecognizedText = serialText;
            System.Console.WriteLine("TEXT FROM OCR: " + serialText);

            // A new canvas is built for each result, and swapping PreviewContainerContent replaces
            // any earlier preview; its paint handler draws _croppedBitmap.
            var canvasView = new SKCanvasView();
            canvasView.PaintSurface += OnCanvasViewPaintSurface;

            PreviewContainerContent = new ContentView();
            PreviewContainerContent.Content = canvasView;
        }
        /// <summary>
        /// Camera mode: casts the canvas content to PhotoCropperCanvasView, which is only there
        /// when Init received null data, otherwise the as-cast yields null. The captured bitmap is
        /// handed to the cropper and its CroppedBitmap is read back.
        /// </summary>
        public async Task CropImage(SKBitmap bitmap)
        {
            string serialText;

            using (_userDialogsService.Loading(AppResources.PleaseWaitText))
            {
                var canvasSize = (CanvasContainerContent.Content as PhotoCropperCanvasView);
                canvasSize.SetImageToCropp(bitmap);
                _croppedBitmap = canvasSize.CroppedBitmap;

                serialText = await DependencyService.Get<IOCRService>().ReadPhoto(_croppedBitmap);
            }

            // Failure is handled here after the using block ends, so the loading dialog is already
            // closed when the alert appears.
            if (string.IsNullOrEmpty(serialText))
            {
                await _userDialogsService.AlertAsync(AppResources.RecognitionFailedTryAgainText, AppResources.RecognitionFailedText);
                RefreshCameraContent();
                return;
            }

            _audioService.PlayAudioFile("ding.mp3");

            Vibrate();
            RecognizedText = serialText;
            System.Console.WriteLine("TEXT FROM OCR: " + serialText);

            var canvasView = new SKCanvasView();
            canvasView.PaintSurface += OnCanvasViewPaintSurface;

            PreviewContainerContent = new ContentView();
            PreviewContainerContent.Content = canvasView;
        }

        /// <summary>
        /// Vibration failures, including devices without the feature, are only logged so the
        /// recognized result is still shown.
        /// </summary>
        void Vibrate()
        {
            try
            {
                Vibration.Vibrate(TimeSpan.FromMilliseconds(_vibateDuration));
            }
            catch (FeatureNotSupportedException ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Clears the previous frame, then draws the latest crop into the full canvas rectangle
        /// with the Uniform stretch mode.
        /// </summary>
        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;

            canvas.Clear();

            canvas.DrawBitmap(_croppedBitmap, info.Rect, BitmapStretch.Uniform);
        }
    }
}
