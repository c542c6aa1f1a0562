using altavel.Custom.Bitmaps;
using altavel.Services.Interfaces;
using altavel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CameraPage : ContentPage
    {
        public CameraPage()
        {
            // Builds the XAML layers; canvasViewHost stays null until this runs.
            InitializeComponent();
        }

        /// <summary>
        /// In camera mode the view model asks for a photo through TakePhotoEvent: the device's
        /// camera takes it and the view model crops the frame and reads its text.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is CameraViewModel viewModel)
            {
                viewModel.TakePhotoEvent += async (sender, e) =>
                {
                    var path = await DependencyService.Get<IPhotoPickerService>().GetCameraImageAsync();
                    var photo = BitmapExtensions.LoadBitmapFromPath(path);
                    if (photo != null)
                    {
                        await viewModel.CropImage(photo);
                    }
                };
            }
        }
    }
}
