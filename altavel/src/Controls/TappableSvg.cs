/*
 * Wraps an FFImageLoading cached SVG image so that a tap plays a brief shrink-and-restore
 * animation and then runs a bindable command with a bindable parameter, matching TappableImage.
 * The constructor adds a tap recognizer that calls the virtual OnImageTapped. A property-change
 * handler sizes the control from IconSizeRecognizer whenever Source becomes a file image and width
 * and height were not both requested. The scale used as the rest size is captured on the first tap
 * and reused on every later tap.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using altavel.Helpers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace altavel.Controls
{
    public class TappableSvg : SvgCachedImage
    {
        /// <summary>
        /// Typed as Command rather than ICommand, so a binding must supply a Xamarin.Forms Command;
        /// when it is null, taps only animate.
        /// </summary>
        public static readonly BindableProperty TappedCommandProperty =
           BindableProperty.Create(nameof(TappedCommand), typeof(Command), typeof(TappableSvg), null, BindingMode.OneWay);
        public Command TappedCommand
        {
            get { return (Command)GetValue(TappedCommandProperty); }
            set { SetValue(TappedCommandProperty, value); }
        }

        public static readonly BindableProperty TappedCommandParameterProperty =
           BindableProperty.Create(nameof(TappedCommandParameter), typeof(object), typeof(TappableSvg), null, BindingMode.OneWay);

        public object TappedCommandParameter
        {
            get { return GetValue(TappedCommandParameterProperty); }
            set { SetValue(TappedCommandParameterProperty, value); }
        }
        public TappableSvg()
        {
            GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => await OnImageTapped())
            });

            PropertyChanged += OnSourceChanged;
        }

        private void OnSourceChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // The name is compared with CachedImage.SourceProperty, the base control's own source
            // property, because this class derives from the cached image and not from Image.
            if (propertyChangedEventArgs.PropertyName != CachedImage.SourceProperty.PropertyName)
                return;

            var fileImageSource = Source as FileImageSource;

            // Because && binds before ||, this returns when both requests are already positive or
            // when the source is not a FileImageSource. Other source types keep their current
            // size.
            if (HeightRequest > 0 && WidthRequest > 0 || fileImageSource == null)
                return;  

            SetIconSize(fileImageSource.File);
        }

        private void SetIconSize(string iconPath)
        {
            IconSize size = IconSizeRecognizer.GetSizeForImage(iconPath);
            this.HeightRequest = size.Heigh;
            this.WidthRequest = size.Width;
        }
        public virtual async Task OnImageTapped()
        {
            await AnimateImage();
            // Runs only after both scale steps finish, and the parameter is passed exactly as
            // bound, including null.
            TappedCommand?.Execute(TappedCommandParameter);
        }

        private double? _restScale;

        public async Task AnimateImage()
        {
            // The pivot sits slightly above and left of center, the same as in the image control.
            this.AnchorX = 0.48;
            this.AnchorY = 0.48;

            // Scaling is relative to the Scale before the first tap, so a tap during the animation
            // does not shrink the image for good.
            var initialScale = _restScale ??= this.Scale;
            await ScaleTo(0.8 * initialScale, Easing.CubicOut);
            // With a rest scale of 2, the control goes to 1.6 and back to 2, taking 90 ms for each
            // step.
            await ScaleTo(1 * initialScale, Easing.CubicIn);
        }

        private async Task ScaleTo(double scale, Easing easing)
        {
            await this.ScaleTo(scale, 90, easing);
        }
    }
}
