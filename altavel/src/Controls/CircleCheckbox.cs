/*
 * A tappable SVG image that acts as a two-state checkbox. Tapping flips the bindable Checked
 * value, and the change callback swaps Source between the filled and empty circle resources.
 * Checked binds two-way by default, so taps flow back to the bound source.
 */
using System;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace altavel.Controls
{
	public class CircleCheckbox : SvgCachedImage
	{
		public static readonly BindableProperty CheckedProperty =
			BindableProperty.Create("Checked", typeof(bool), typeof(FavoritesCheckbox), false, BindingMode.TwoWay, null, OnCheckedPropertyChanged);

		public string CheckboxCheckedImage;
		public string CheckboxUnCheckedImage;


		public CircleCheckbox()
		{
			CheckboxCheckedImage = "resource://altavel.Resources.svg.abb_check-mark-circle-2_32.svg";
			CheckboxUnCheckedImage = "resource://altavel.Resources.svg.abb_check-mark-circle-2_32_empty.svg";
			HeightRequest = 40;
			Aspect = Aspect.AspectFit;
			// Checked still holds its default of false here, so the control starts on the empty
			// image.
			Source = Checked ? CheckboxCheckedImage : CheckboxUnCheckedImage;

			var tapGesture = new TapGestureRecognizer();
			GestureRecognizers.Add(tapGesture);
			tapGesture.Tapped += ImageTapGestureOnTapped;
		}

		public bool Checked
		{
			get { return (bool)GetValue(CheckedProperty); }
			set { SetValue(CheckedProperty, value); }
		}

		/// <summary>
		/// Runs on every Checked change, from taps or bindings, and picks the image from the new
		/// value.
		/// </summary>
		private static void OnCheckedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var favoritesCheckbox = bindable as CircleCheckbox;

			if (favoritesCheckbox == null)
				return;

			favoritesCheckbox.Source = (bool)newValue ? favoritesCheckbox.CheckboxCheckedImage : favoritesCheckbox.CheckboxUnCheckedImage;
		}

		private void ImageTapGestureOnTapped(object sender, EventArgs eventArgs)
		{
			// A disabled control ignores taps, but bindings can still change Checked.
			if (IsEnabled)
			{
				Checked = !Checked;
			}
		}

	}
}
