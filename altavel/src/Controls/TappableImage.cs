/*
 * Extends the platform image so that a tap plays a short shrink-and-restore animation and then
 * runs a bindable command with a bindable parameter. The constructor adds a tap recognizer that
 * calls OnImageTapped and subscribes to property changes. When Source becomes a file image and
 * width and height were not both requested, the size is taken from IconSizeRecognizer for that
 * file path. Both scale steps are awaited before the command runs, so the command fires about 180
 * ms after the tap.
 */
using altavel.Helpers;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Controls
{
    public class TappableImage : Image
    {
        /// <summary>
        /// One-way bindable command that runs once the tap animation ends; when it is unset, a tap
        /// only animates.
        /// </summary>
        public static readonly BindableProperty TappedCommandProperty =
           BindableProperty.Create(nameof(TappedCommand), typeof(Command), typeof(TappableImage), null, BindingMode.OneWay);
        public Command TappedCommand
        {
            get { return (Command)GetValue(TappedCommandProperty); }
            set { SetValue(TappedCommandProperty, value); }
        }

        public static readonly BindableProperty TappedCommandParameterProperty =
           BindableProperty.Create(nameof(TappedCommandParameter), typeof(object), typeof(TappableImage), null, BindingMode.OneWay);

        public object TappedCommandParameter
        {
            get { return GetValue(TappedCommandParameterProperty); }
            set { SetValue(TappedCommandParameterProperty, value); }
        }

        public TappableImage()
        {
            // The recognizer's command awaits OnImageTapped, so overriding that virtual method
            // changes what every tap does.
            GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => await OnImageTapped())
            });

            // This handler is called for every property change, and it filters for Source itself.
            PropertyChanged += OnSourceChanged;
        }

        private void OnSourceChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName != SourceProperty.PropertyName)
                return;

            var fileImageSource = Source as FileImageSource;

            // Because && binds before ||, this returns when both requests are already positive or
            // when the source is not a file. If only one of height or width was set, both are
            // overwritten.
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
        /// <summary>
        /// The command waits for the whole animation, and the animation still plays when no command
        /// is bound.
        /// </summary>
        public virtual async Task OnImageTapped()
        {
            await AnimateImage();
            TappedCommand?.Execute(TappedCommandParameter);
        }

        private double? _restScale;

        public async Task AnimateImage()
        {
            // An anchor of 0.48 puts the scaling pivot just above and left of the exact center.
            this.AnchorX = 0.48;
            this.AnchorY = 0.48;

            // Scaling is relative to the Scale before the first tap, so a tap during the animation
            // does not shrink the image for good. For example, 1.5 shrinks to 1.2 and then
            // returns to 1.5.
            var initialScale = _restScale ??= this.Scale;
            await ScaleTo(0.8 * initialScale, Easing.CubicOut);
            await ScaleTo(1    * initialScale, Easing.CubicIn);
        }

        private async Task ScaleTo(double scale, Easing easing)
        {
            // Each step lasts 90 ms, so a full tap animation takes about 180 ms.
            await this.ScaleTo(scale, 90, easing);
        }
    }
}
