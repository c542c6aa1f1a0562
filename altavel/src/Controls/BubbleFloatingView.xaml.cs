/*
 * A floating action button whose main button, when tapped, slides two secondary bubbles upward and
 * folds them back on the next tap. Tapping a bubble runs the command bound to it and plays a short
 * scale pulse. The bindable HideShowButton flag fades the whole control in (true) or out (false).
 * _isShowed and _isExpanded track the current state, so the change handler animates only on a real
 * transition and folds open bubbles before hiding.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using altavel.Data;
using Xamarin.Forms;

namespace altavel.Controls
{
    public partial class BubbleFloatingView
    {
        public static readonly BindableProperty FirstTappedCommandProperty = BindableProperty.Create(nameof(FirstTappedCommand), typeof(Command), typeof(BubbleFloatingView));

        public static readonly BindableProperty SecondTappedCommandProperty = BindableProperty.Create(nameof(SecondTappedCommand), typeof(Command), typeof(BubbleFloatingView));

        public static readonly BindableProperty FirstIconSourceProperty = BindableProperty.Create(nameof(FirstIconSource), typeof(ImageSource), typeof(BubbleFloatingView), StaticImageManager.InActiveSiteIcon);

        public static readonly BindableProperty SecondIconSourceProperty = BindableProperty.Create(nameof(SecondIconSource), typeof(ImageSource), typeof(BubbleFloatingView), StaticImageManager.InActiveProductsIcon);

        public static readonly BindableProperty HideShowButtonProperty = BindableProperty.Create(nameof(HideShowButtonProperty), typeof(bool), typeof(BubbleFloatingView), propertyChanged: HideShowButtonPropertyChanged);

        /// <summary>
        /// The propertyChanged delegate returns void, so this forwards the new value to the
        /// instance method and awaits its animations there.
        /// </summary>
        private static async void HideShowButtonPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            await ((BubbleFloatingView)bindable).OnHideShowButtonChanged(newValue);
        }

        private bool _isShowed = true;
        private bool _isExpanded;

        public BubbleFloatingView()
        {
            InitializeComponent();
        }

        private async Task OnHideShowButtonChanged(object newValue)
        {
            var hideButton = (bool)newValue;
            // False while shown hides the control, folding any expanded bubbles first so they are
            // not left open. True while hidden shows it again; any other combination does nothing.
            if (!hideButton && _isShowed)
            {
                if (_isExpanded)
                    await Fold();

                await HideButton();
                return;
            }

            if (hideButton && !_isShowed)
            {
                await ShowButton();
            }
        }

        public bool HideShowButton
        {
            get => (bool)GetValue(HideShowButtonProperty);
            set => SetValue(HideShowButtonProperty, value);
        }

        public Command FirstTappedCommand
        {
            get => (Command)GetValue(FirstTappedCommandProperty);
            set => SetValue(FirstTappedCommandProperty, value);
        }

        public Command SecondTappedCommand
        {
            get => (Command)GetValue(SecondTappedCommandProperty);
            set => SetValue(SecondTappedCommandProperty, value);
        }

        public ImageSource FirstIconSource
        {
            get => (ImageSource)GetValue(FirstIconSourceProperty);
            set => SetValue(FirstIconSourceProperty, value);
        }

        public ImageSource SecondIconSource
        {
            get => (ImageSource)GetValue(SecondIconSourceProperty);
            set => SetValue(SecondIconSourceProperty, value);
        }


        private async void FloatingTapped(object sender, EventArgs e)
        {
            // Toggles between the two states; each of Expand and Fold flips _isExpanded itself.
            if (!_isExpanded)
            {
                await Expand();
                return;
            }

            await Fold();
        }

        private async void BubbleTapped(object sender, EventArgs e)
        {
            var frame = (Frame)sender;

            // ClassId tells the two bubbles apart. Any other value runs no command but still
            // pulses, and an unset command is skipped.
            switch (frame.ClassId)
            {
                case "1":
                    FirstTappedCommand?.Execute(null);
                    break;
                case "2":
                    SecondTappedCommand?.Execute(null);
                    break;
            }

            await ScaleAnimation(frame);
        }

        public async Task HideButton()
        {
            // The fade finishes before IsVisible goes false so the fade-out can be seen.
            // ShowButton does the reverse order so the fade-in can be seen.
            await this.FadeTo(0, 250);
            _isShowed = false;
            IsVisible = false;
        }

        public async Task ShowButton()
        {
            IsVisible = true;
            await this.FadeTo(1, 250);
            _isShowed = true;
        }

        /// <summary>
        /// Holds each view's scale from before its first pulse, keyed by the view, so that
        /// ScaleAnimation has a fixed baseline.
        /// </summary>
        readonly Dictionary<View, double> _restScales = new Dictionary<View, double>();

        public async Task ScaleAnimation(View view)
        {
            // The pulse is relative to the view's scale before its first pulse, so a tap during a
            // pulse does not shrink it for good. A bubble at 0.8 dips to 0.64 and then returns to
            // 0.8.
            if (!_restScales.ContainsKey(view))
                _restScales[view] = view.Scale;
            var initialScale = _restScales[view];
            await view.ScaleTo(0.8 * initialScale, 100);
            await view.ScaleTo(1 * initialScale, 100);
        }

        public async Task Expand()
        {
            // The flag is set before any await, so a second tap during this animation already
            // takes the Fold path.
            _isExpanded = true;

            await ScaleAnimation(MainButtonUi);
            ShowBubbles();
            await MainButtonUi.RotateTo(45, 150);
        }

        public async Task Fold()
        {
            _isExpanded = false;

            await ScaleAnimation(MainButtonUi);
            HideBubbles();
            await MainButtonUi.RotateTo(0, 150);
        }

        private void ShowBubbles()
        {
            // These calls are not awaited, so all translations, rotations and fades run at the
            // same time. The first bubble rises 110 units and the second 58 units, stacking both
            // above the main button.
            FirstButtonUi.TranslateTo(0, -110);
            FirstButtonUi.RotateTo(0);
            SecondButtonUi.TranslateTo(0, -58);
            SecondButtonUi.RotateTo(0);

            FirstButtonUi.FadeTo(1);
            SecondButtonUi.FadeTo(1);
        }

        private void HideBubbles()
        {
            // This returns both bubbles under the main button, turned -90 degrees and faded to 0,
            // which is the state ShowBubbles animates out of.
            FirstButtonUi.TranslateTo(0, 0);
            FirstButtonUi.RotateTo(-90);
            SecondButtonUi.TranslateTo(0, 0);
            SecondButtonUi.RotateTo(-90);

            FirstButtonUi.FadeTo(0);
            SecondButtonUi.FadeTo(0);
        }
    }
}
