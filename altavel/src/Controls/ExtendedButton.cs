using Xamarin.Forms;

namespace altavel.Controls
{
    /// <summary>
    /// Button that wears EnabledStyle while enabled and DisabledStyle while disabled.
    /// </summary>
    public class ExtendedButton : Button
    {
        public static readonly BindableProperty EnabledStyleProperty =
            BindableProperty.Create(nameof(EnabledStyle), typeof(Style), typeof(ExtendedButton), null, BindingMode.OneWay, null, OnStyleChanged);

        public Style EnabledStyle
        {
            get { return (Style)GetValue(EnabledStyleProperty); }
            set { SetValue(EnabledStyleProperty, value); }
        }

        public static readonly BindableProperty DisabledStyleProperty =
            BindableProperty.Create(nameof(DisabledStyle), typeof(Style), typeof(ExtendedButton), null, BindingMode.OneWay, null, OnStyleChanged);

        public Style DisabledStyle
        {
            get { return (Style)GetValue(DisabledStyleProperty); }
            set { SetValue(DisabledStyleProperty, value); }
        }

        /// <summary>
        /// Both style properties share this callback. Either change re-applies the style for the
        /// current state, so setting DisabledStyle while enabled applies EnabledStyle again.
        /// </summary>
        private static void OnStyleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ExtendedButton)bindable).ApplyStyle();
        }

        /// <summary>
        /// IsEnabled is inherited, so its changes are caught here rather than through a property
        /// callback.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsEnabledProperty.PropertyName)
                ApplyStyle();
        }

        private void ApplyStyle()
        {
            var style = IsEnabled ? EnabledStyle : DisabledStyle;
            // A missing style for the current state keeps the one the button has.
            if (style != null)
                Style = style;
        }
    }
}
