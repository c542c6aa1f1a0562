using altavel.Enums;
using Xamarin.Forms;

namespace altavel.Custom
{
    /// <summary>
    /// Declares only bindable state. A platform renderer has to do the drawing and the photo
    /// capture.
    /// </summary>
    public class CustomCamera : View
    {
        /// <summary>
        /// Bindable Property for Changing Camera option either Front or Rear
        /// </summary>
        public static readonly BindableProperty CameraProperty =
        BindableProperty.Create("Camera", typeof(CameraOptions), typeof(CustomCamera), CameraOptions.Rear);

        /// <summary>
        /// The Camera Option (Rear or Front)
        /// </summary>
        public CameraOptions Camera
        {
            get { return (CameraOptions)GetValue(CameraProperty); }
            set { SetValue(CameraProperty, value); }
        }

        /// <summary>
        /// Bindable property for Capturing the Photo.
        /// </summary>
        public static readonly BindableProperty TakePhotoProperty =
        BindableProperty.Create("TakePhoto", typeof(bool), typeof(CustomCamera), null, BindingMode.Default);

        /// <summary>
        /// Used to Capturing the Photo, we can use it using MVVM.
        /// </summary>
        public bool TakePhoto
        {
            get { return (bool)GetValue(TakePhotoProperty); }
            set { SetValue(TakePhotoProperty, value); }
        }
    }
}
