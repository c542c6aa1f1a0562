/*
 * Builds a labelled date field: a horizontal header with the field name and a mandatory asterisk,
 * stacked above a bordered frame that holds a DatePicker. The constructor creates every child once
 * and binds each one back to this control's own bindable properties. FormName and IsMandatory
 * drive the header, and PickerValue feeds the picker. A date chosen by the user flows back into
 * PickerValue.
 */
using altavel.Controls.Renderers;
using System;
using Xamarin.Forms;

namespace altavel.Controls
{
    public class CustomDatePickerForm : StackLayout
    {
        #region BINDABLE PROPERTIES
        public static BindableProperty NameProperty =
            BindableProperty.Create(nameof(FormName), typeof(string),
                typeof(CustomDatePickerForm), string.Empty, BindingMode.OneWay);
        public string FormName
        {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        /// <summary>
        /// The default is DateTime.Today read once when the static field is initialized, so every
        /// instance left without a value starts on that same date.
        /// </summary>
        public static BindableProperty PickerValueProperty =
            BindableProperty.Create(nameof(PickerValue), typeof(DateTime),
                typeof(CustomDatePickerForm), DateTime.Today, BindingMode.OneWay);
        public DateTime PickerValue
        {
            get => (DateTime)GetValue(PickerValueProperty);
            set => SetValue(PickerValueProperty, value);
        }

        /// <summary>
        /// Defaults to true, so the asterisk appears unless a consumer sets this to false.
        /// </summary>
        public static BindableProperty IsMandatoryValueProperty =
            BindableProperty.Create(nameof(IsMandatory), typeof(bool),
                typeof(CustomDatePickerForm), true, BindingMode.OneWay);
        public bool IsMandatory
        {
            get => (bool)GetValue(IsMandatoryValueProperty);
            set => SetValue(IsMandatoryValueProperty, value);
        }
        #endregion

        #region PUBLIC CONSTRUCTOR
        public CustomDatePickerForm()
        {
            Init();
        }
        #endregion

        #region PRIVATE METHODS
        private void Init()
        {
            // HEADLINE LAYOUT
            var header = new StackLayout { Orientation = StackOrientation.Horizontal };
            header.Margin = new Thickness(4, 0, 0, 0);

            var label = new Label { FontSize = 15 };
            label.SetBinding(Label.TextProperty, new Binding(nameof(FormName), source: this));

            // The color keys are read from the application resources while the control is built,
            // so they must be defined before any instance is created.
            var labelMandatory = new Label { Text = "*", TextColor = (Color)Application.Current.Resources["BlackColor"],
                                             FontSize = 17 };
            labelMandatory.SetBinding(Label.IsVisibleProperty, new Binding(nameof(IsMandatory), source: this));

            header.Children.Add(label);
            header.Children.Add(labelMandatory);


            // PICKER LAYOUT
            var pickerLayout = new Frame
            {
                BackgroundColor = (Color)Application.Current.Resources["WhiteColor"],
                HasShadow = false,
                BorderColor = (Color)Application.Current.Resources["LightGrayColor"],
                Padding = 1,
            };

            var datePicker = new DatePicker
            {
                HeightRequest = 45,
                BackgroundColor = Color.White,
                TextColor = Color.Black,
                Margin = new Thickness(1)
            };
            // TwoWay on this binding writes the picked date back into PickerValue, even though the
            // property's own default mode is OneWay.
            datePicker.SetBinding(DatePicker.DateProperty, new Binding(nameof(PickerValue), BindingMode.TwoWay, source: this));

            pickerLayout.Content = datePicker;


            // The control stacks its children vertically by default, so the header sits above the
            // framed picker.
            Children.Add(header);
            Children.Add(pickerLayout);
        }
        #endregion
    }
}
