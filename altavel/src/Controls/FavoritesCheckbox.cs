/*
 * Star-shaped favourite toggle drawn as an SVG image: the bindable Checked value picks which of
 * two embedded SVG resources is shown. A tap flips Checked while the control is enabled, and the
 * property-changed callback swaps the image.
 */
using System;
using Xamarin.Forms;

namespace altavel.Controls
{
    public class FavoritesCheckbox : FFImageLoading.Svg.Forms.SvgCachedImage
    {
        /// <summary>
        /// The paths are read only when Checked changes or in the constructor; reassigning them
        /// does not refresh the image currently shown.
        /// </summary>
        public string CheckboxCheckedImage;
        public string CheckboxUnCheckedImage;

        /// <summary>
        /// TwoWay by default, so a tap toggle is pushed back to a bound source.
        /// </summary>
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create(nameof(Checked), typeof(bool), typeof(FavoritesCheckbox), false, BindingMode.TwoWay, propertyChanged: OnCheckedPropertyChanged);



        public FavoritesCheckbox()
        {
            CheckboxCheckedImage = "resource://altavel.Resources.svg.abb_star_32.svg";
            CheckboxUnCheckedImage = "resource://altavel.Resources.svg.favorites_icon_abb.svg";
            
            HeightRequest = 32;
            Aspect = Aspect.AspectFit;
            // Checked is still its default false here, so the unchecked image is shown first.
            Source = Checked ? CheckboxCheckedImage : CheckboxUnCheckedImage;

            var imageTapGesture = new TapGestureRecognizer();
            GestureRecognizers.Add(imageTapGesture);

            imageTapGesture.Tapped += ImageTapGestureOnTapped;
        }

        public bool Checked
        {
            get => (bool)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }

        private static void OnCheckedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is FavoritesCheckbox self))
                return;

            self.Source = (bool)newValue ? self.CheckboxCheckedImage : self.CheckboxUnCheckedImage;
        }

        private void ImageTapGestureOnTapped(object sender, EventArgs eventArgs)
        {
            // A disabled control ignores taps; setting Checked triggers OnCheckedPropertyChanged,
            // which updates Source.
            if (IsEnabled)
                Checked = !Checked;
        }
    }
}
