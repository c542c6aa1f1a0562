using System.Windows.Input;
using Xamarin.Forms;

namespace altavel.Controls
{
    /// <summary>
    /// Round "+" button floating in the bottom right corner of the grid it is placed in. Tapping
    /// it runs TappedCommand. HideShowButton hides it while a list scrolls towards its end and
    /// brings it back otherwise; the button starts shown, and only a change of HideShowButton
    /// hides or shows it, so view models whose flag starts false still show it at first.
    /// IsVisible stays free for pages that bind whether the action is allowed at all.
    /// </summary>
    public class FloatingButton : ContentView
    {
        public static readonly BindableProperty HideShowButtonProperty =
            BindableProperty.Create(nameof(HideShowButton), typeof(bool), typeof(FloatingButton), false, BindingMode.OneWay, null, OnHideShowButtonChanged);

        public bool HideShowButton
        {
            get { return (bool)GetValue(HideShowButtonProperty); }
            set { SetValue(HideShowButtonProperty, value); }
        }

        public static readonly BindableProperty TappedCommandProperty =
            BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(FloatingButton), null, BindingMode.OneWay);

        public ICommand TappedCommand
        {
            get { return (ICommand)GetValue(TappedCommandProperty); }
            set { SetValue(TappedCommandProperty, value); }
        }

        private const double Size = 56;

        private readonly Button _button;

        public FloatingButton()
        {
            _button = new Button
            {
                Text = "+",
                FontSize = 28,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#FF000F"),
                CornerRadius = (int)(Size / 2),
                Padding = 0,
                WidthRequest = Size,
                HeightRequest = Size
            };
            _button.Clicked += (sender, e) =>
            {
                var command = TappedCommand;
                if (command != null && command.CanExecute(null))
                    command.Execute(null);
            };

            HorizontalOptions = LayoutOptions.End;
            VerticalOptions = LayoutOptions.End;
            Margin = new Thickness(0, 0, 20, 20);
            Content = _button;
        }

        private static void OnHideShowButtonChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((FloatingButton)bindable)._button.IsVisible = (bool)newValue;
        }
    }
}
