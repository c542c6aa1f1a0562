using System;
using Xamarin.Forms;

namespace altavel.Controls
{
    /// <summary>
    /// In-page toast: a coloured bar with TextContent, shown while Show is true. It hides itself
    /// after a few seconds by writing Show back to false, so a TwoWay binding (BasePage) lets the
    /// view model show the next toast by setting its flag to true again.
    /// </summary>
    public class ToastDRAVEVIO : ContentView
    {
        public enum ToastType
        {
            Info,
            Warning,
            Success,
            Error
        }

        private static readonly TimeSpan DisplayTime = TimeSpan.FromSeconds(4);

        public static readonly BindableProperty ShowProperty =
            BindableProperty.Create(nameof(Show), typeof(bool), typeof(ToastDRAVEVIO), false, BindingMode.TwoWay, null, OnShowChanged);

        public bool Show
        {
            get { return (bool)GetValue(ShowProperty); }
            set { SetValue(ShowProperty, value); }
        }

        public static readonly BindableProperty TextContentProperty =
            BindableProperty.Create(nameof(TextContent), typeof(string), typeof(ToastDRAVEVIO), null, BindingMode.OneWay, null, OnTextContentChanged);

        public string TextContent
        {
            get { return (string)GetValue(TextContentProperty); }
            set { SetValue(TextContentProperty, value); }
        }

        public static readonly BindableProperty ToastStyleProperty =
            BindableProperty.Create(nameof(ToastStyle), typeof(ToastType), typeof(ToastDRAVEVIO), ToastType.Info, BindingMode.OneWay, null, OnToastStyleChanged);

        public ToastType ToastStyle
        {
            get { return (ToastType)GetValue(ToastStyleProperty); }
            set { SetValue(ToastStyleProperty, value); }
        }

        private readonly Frame _frame;
        private readonly Label _label;

        // Counts how often the toast was shown, so a timer started for an earlier toast does not
        // hide a later one.
        private int _showCount;

        public ToastDRAVEVIO()
        {
            _label = new Label
            {
                FontSize = 14,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap
            };

            _frame = new Frame
            {
                Padding = new Thickness(12, 10),
                CornerRadius = 4,
                HasShadow = false,
                Content = _label
            };

            Margin = new Thickness(10);
            Content = _frame;
            IsVisible = false;
            ApplyStyle();
        }

        private static void OnShowChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var toast = (ToastDRAVEVIO)bindable;
            toast.IsVisible = (bool)newValue;
            if ((bool)newValue)
                toast.StartHideTimer();
        }

        private static void OnTextContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var toast = (ToastDRAVEVIO)bindable;
            toast._label.Text = (string)newValue;
            // A new message while the toast is up gets its own full display time.
            if (toast.Show)
                toast.StartHideTimer();
        }

        private static void OnToastStyleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ToastDRAVEVIO)bindable).ApplyStyle();
        }

        private void ApplyStyle()
        {
            switch (ToastStyle)
            {
                case ToastType.Success:
                    _frame.BackgroundColor = Color.FromHex("#1BB883");
                    break;
                case ToastType.Warning:
                    _frame.BackgroundColor = Color.FromHex("#FF7300");
                    break;
                case ToastType.Error:
                    _frame.BackgroundColor = Color.FromHex("#FF000F");
                    break;
                default:
                    _frame.BackgroundColor = Color.FromHex("#3366FF");
                    break;
            }
        }

        private void StartHideTimer()
        {
            int showCount = ++_showCount;
            Device.StartTimer(DisplayTime, () =>
            {
                if (showCount == _showCount && Show)
                    Show = false;
                return false;
            });
        }
    }
}
