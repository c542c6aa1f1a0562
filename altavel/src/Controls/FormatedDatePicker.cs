/*
 * Builds a labelled date entry: a horizontal row with a caption bound to FormName and a red
 * asterisk whose visibility follows IsMandatory, placed above a bordered frame that holds a
 * DatePicker showing dates as year-month-day. The picker's date is two-way bound to PickerValue,
 * so a date the user picks is written back into that property. The constructor runs Init, and the
 * child views and their bindings exist only after it returns.
 */
using System;
using Xamarin.Forms;

namespace altavel.Controls
{
    public class FormatedDatePicker : StackLayout
    {
        public static BindableProperty NameProperty = BindableProperty.Create(
        propertyName: "FormName",
        returnType: typeof(string),
        declaringType: typeof(CustomDatePickerForm),
        defaultValue: string.Empty,
        defaultBindingMode: BindingMode.OneWay);

        public string FormName
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        /// <summary>
        /// The default DateTime.Today is evaluated once, when this static field is initialised, so
        /// the default is the date on which the type was first used, not the date the control is
        /// created.
        /// </summary>
        public static BindableProperty PickerValueProperty = BindableProperty.Create(
        propertyName: "PickerValue",
        returnType: typeof(DateTime),
        declaringType: typeof(CustomDatePickerForm),
        defaultValue: DateTime.Today,
        defaultBindingMode: BindingMode.OneWay);
        public DateTime PickerValue
        {
            get { return (DateTime)GetValue(PickerValueProperty); }
            set { SetValue(PickerValueProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so the asterisk shows unless a caller sets this to false.
        /// </summary>
        public static BindableProperty IsMandatoryValueProperty = BindableProperty.Create(
       propertyName: "IsMandatory",
       returnType: typeof(bool),
       declaringType: typeof(CustomDatePickerForm),
       defaultValue: true,
       defaultBindingMode: BindingMode.OneWay);
        public bool IsMandatory
        {
            get { return (bool)GetValue(IsMandatoryValueProperty); }
            set { SetValue(IsMandatoryValueProperty, value); }
        }




        public FormatedDatePicker()
        {
            Init();
        }

        private void Init()
        {
            var labelContainer = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(4, 0, 0, 0)
            };
            var nameLabel = new Label();
            // Binding with source set to this makes the caption read this control's own property
            // whatever the BindingContext is.
            nameLabel.SetBinding(Label.TextProperty, new Binding("FormName", source: this));
            var mandatoryLabel = new Label() { Text = "*", TextColor = Color.Red };
            // IsVisibleProperty is the inherited VisualElement property, applied here to the
            // asterisk label only.
            mandatoryLabel.SetBinding(IsVisibleProperty, new Binding("IsMandatory", source: this));
            labelContainer.Children.Add(nameLabel);
            labelContainer.Children.Add(mandatoryLabel);
            // Both colours are looked up by key in the application resources, so construction
            // fails if either key is absent or holds a non-Color value.
            var datePickerContainer = new Frame()
            {
                BackgroundColor = (Color)Application.Current.Resources["WhiteColor"],
                HasShadow = false,
                BorderColor = (Color)Application.Current.Resources["LightGrayColor"],
                Padding = new Thickness(1),
            };

            var datePicker = new DatePicker()
            {
                Margin = new Thickness(1),
                HeightRequest = 45,
                BackgroundColor = Color.White,
                TextColor = Color.Black,
                Format = "yyyy-MM-dd"
            };
            // TwoWay with source set to this pushes the user's choice back into PickerValue, and
            // also moves the picker when PickerValue is set in code.
            datePicker.SetBinding(DatePicker.DateProperty, new Binding("PickerValue", mode: BindingMode.TwoWay, source: this));
            datePickerContainer.Content = datePicker;
            // The StackLayout stacks vertically by default, so adding the row first puts the
            // caption above the picker.
            Children.Add(labelContainer);
            Children.Add(datePickerContainer);
        }
    }
}
