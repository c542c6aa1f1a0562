/*
 * Builds a labelled text field: a header row with an optional icon, the field name and a mandatory
 * asterisk, stacked above a SquareEntry. Init runs in the constructor, creates the inner entry and
 * binds its text and keyboard to this control's properties. The entry therefore exists before any
 * property-changed callback can reach it. Setting MaxLength attaches a length behavior to that
 * entry. The icon's visibility follows IconSource through a PropertyChanged handler rather than a
 * binding.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using altavel.Behaviors;
using altavel.Controls.Renderers;
using Xamarin.Essentials;

namespace altavel.Controls
{
    public class CustomEntryForm : StackLayout, IDisposable
    {
        #region DECLARATION
        /// <summary>
        /// Created in Init and kept as a field so that MaxLengthChanged can reach the inner entry
        /// after construction.
        /// </summary>
        private SquareEntry squareEntry;
        #endregion

        #region BINDABLE PROPERTIES
        public static BindableProperty NameProperty =
            BindableProperty.Create(nameof(FormName), typeof(string),
                typeof(CustomEntryForm), string.Empty, BindingMode.OneWay);
        public string FormName
        {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        public static BindableProperty EntryValueProperty =
            BindableProperty.Create(nameof(EntryValue), typeof(string),
                typeof(CustomEntryForm), string.Empty, BindingMode.OneWay);
        public string EntryValue
        {
            get => (string)GetValue(EntryValueProperty);
            set => SetValue(EntryValueProperty, value);
        }

        /// <summary>
        /// The default of 0 does not raise propertyChanged, so no length behavior is attached until
        /// a consumer assigns a value.
        /// </summary>
        public static BindableProperty MaxLengthProperty =
            BindableProperty.Create(nameof(MaxLength), typeof(int),
                typeof(CustomEntryForm), 0, BindingMode.OneWay,
                propertyChanged: MaxLengthChanged);
        /// <summary>
        /// Runs only after the constructor has finished, when squareEntry is already set. It builds
        /// an EntryLengthValidatorBehavior from the control's current MaxLength and adds it to the
        /// inner entry's Behaviors.
        /// </summary>
        private static void MaxLengthChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = ((CustomEntryForm)bindable);
            var defaultEntryLengthBehavior = new EntryLengthValidatorBehavior { MaxLength = control.MaxLength };
            control.squareEntry.Behaviors.Add(defaultEntryLengthBehavior);
        }

        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        /// <summary>
        /// Exposed through KeyboardType and bound into the inner entry's Keyboard property in Init.
        /// </summary>
        public static BindableProperty KeyboardValueProperty =
            BindableProperty.Create(nameof(KeyboardType), typeof(Keyboard),
                typeof(CustomEntryForm), Keyboard.Default, BindingMode.OneWay);
        public Keyboard KeyboardType
        {
            get => (Keyboard)GetValue(KeyboardValueProperty);
            set => SetValue(KeyboardValueProperty, value);
        }

        public static BindableProperty IsMandatoryValueProperty =
            BindableProperty.Create(nameof(IsMandatory), typeof(bool),
                typeof(CustomEntryForm), true, BindingMode.OneWay);
        public bool IsMandatory
        {
            get => (bool)GetValue(IsMandatoryValueProperty);
            set => SetValue(IsMandatoryValueProperty, value);
        }

        public static BindableProperty IconSourceProperty =
            BindableProperty.Create(nameof(IconSource), typeof(ImageSource),
                typeof(CustomEntryForm), null, BindingMode.OneWay);
        public ImageSource IconSource
        {
            get => (ImageSource)GetValue(IconSourceProperty);
            set => SetValue(IconSourceProperty, value);
        }
        #endregion

        #region PUBLIC CONSTRUCTOR
        public CustomEntryForm()
        {
            Init();
        }
        #endregion

        #region PRIVATE METHODS
        private void Init()
        {
            // HEADLINE LAYOUT
            var header = new StackLayout { Orientation = StackOrientation.Horizontal };
            header.Margin = new Thickness(6, 0, 0, 0);

            var icon = new Image { Aspect = Aspect.AspectFit };
            icon.SetBinding(Image.SourceProperty, new Binding(nameof(IconSource), source: this));
            // IsVisible is not bound, so it is computed here for the starting value. The handler
            // below recomputes it whenever IconSource changes, which keeps a null source from
            // leaving an empty image in the header.
            icon.IsVisible = IconSource != null;
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(IconSource))
                    icon.IsVisible = IconSource != null;
            };

            var label = new Label { FontSize = 15 };
            label.SetBinding(Label.TextProperty, new Binding(nameof(FormName), source: this));

            var labelMandatory = new Label { Text = "*", FontSize = 17 };
            // Bound rather than set once, so changing IsMandatory later shows or hides the
            // asterisk; the default of true shows it.
            labelMandatory.SetBinding(Label.IsVisibleProperty, new Binding(nameof(IsMandatory), source: this));

            header.Children.Add(icon);
            header.Children.Add(label);
            header.Children.Add(labelMandatory);


            // FORM ENTRY LAYOUT
            squareEntry = new SquareEntry { LeftTextPadding = 10, HeightRequest = 45, TextColor = Color.Black };
            // TwoWay writes typed text back into EntryValue, even though that property's own
            // default mode is OneWay.
            squareEntry.SetBinding(Entry.TextProperty, new Binding(nameof(EntryValue), BindingMode.TwoWay, source: this));
            squareEntry.SetBinding(Entry.KeyboardProperty, new Binding(nameof(KeyboardType), source: this));


            // The header goes above the entry because the control stacks its children vertically
            // by default.
            Children.Add(header);
            Children.Add(squareEntry);
        }
        public void Dispose()
        {
        }
        #endregion
    }
}
