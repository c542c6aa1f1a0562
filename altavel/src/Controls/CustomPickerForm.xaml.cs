/*
 * Builds a labelled drop-down field: a header row with an optional icon, a caption and a
 * required-field asterisk, above a bordered picker. The five bindable properties are the public
 * surface, and Init binds each child straight to them, so setting or binding a property on this
 * control updates its children. The picker's selection flows back into PickerValue, which is how a
 * page reads the chosen value.
 */
using System.Collections;
using Xamarin.Forms;

namespace altavel.Controls
{
    public class CustomPickerForm:StackLayout
    {
        /// <summary>
        /// Kept as a field because both bindings and the Frame content are attached to it in Init.
        /// </summary>
        Picker _squarePicker;
        #region FormName
        public string FormName
        {
            get => (string)this.GetValue(CustomPickerForm.NameProperty);
            set => this.SetValue(CustomPickerForm.NameProperty, value);
        }

        /// <summary>
        /// Caption text shown in the header; defaults to an empty string, so the header shows no
        /// caption until set.
        /// </summary>
        public static BindableProperty NameProperty = BindableProperty.Create(
            nameof(FormName),
            typeof(string),
            typeof(CustomPickerForm),
            string.Empty,
            BindingMode.OneWay);
        #endregion FormName

        #region PickerValue
        public string PickerValue
        {
            get => (string)this.GetValue(CustomPickerForm.PickerValueProperty);
            set => this.SetValue(CustomPickerForm.PickerValueProperty, value);
        }

        public static BindableProperty PickerValueProperty = BindableProperty.Create(
            nameof(PickerValue),
            typeof(string),
            typeof(CustomPickerForm),
            string.Empty,
            BindingMode.OneWay);
        #endregion PickerValue


        #region ItemsSource
        public IEnumerable ItemsSource
        {
            get => (IEnumerable)this.GetValue(CustomPickerForm.ItemsSourceProperty);
            set => this.SetValue(CustomPickerForm.ItemsSourceProperty, value);
        }

        /// <summary>
        /// The picker's items come from here through a binding; null by default, which leaves the
        /// picker empty.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource),
            typeof(IEnumerable),
            typeof(CustomPickerForm),
            null,
            BindingMode.Default);

        #endregion ItemsSource

        #region IsMandatory

        public bool IsMandatory
        {
            get => (bool)this.GetValue(CustomPickerForm.IsMandatoryValueProperty);
            set => this.SetValue(CustomPickerForm.IsMandatoryValueProperty, value);
        }

        /// <summary>
        /// Defaults to true, so the asterisk is visible unless a page sets this to false.
        /// </summary>
        public static BindableProperty IsMandatoryValueProperty = BindableProperty.Create(
            nameof(IsMandatory),
            typeof(bool),
            typeof(CustomPickerForm),
            true,
            BindingMode.OneWay);

        #endregion IsMandatory

        #region IconSource
        public ImageSource IconSource
        {
            get => (ImageSource)this.GetValue(CustomPickerForm.IconSourceProperty);
            set => this.SetValue(CustomPickerForm.IconSourceProperty, value);
        }

        public static BindableProperty IconSourceProperty = BindableProperty.Create(
            nameof(IconSource),
            typeof(ImageSource),
            typeof(CustomPickerForm),
            null,
            BindingMode.Default);
        #endregion IconSource

        public CustomPickerForm()
        {
            Init();
        }

        /// <summary>
        /// Runs once from the constructor; all children and bindings are created here, and none are
        /// rebuilt when properties change.
        /// </summary>
        private void Init()
        {
            var iconImage = new Image
            {
                Aspect = Aspect.AspectFit,
                Source = IconSource
            };
            // Binding with source: this reads the control's own IconSource rather than the
            // inherited BindingContext, so a page's view model does not redirect it; the same
            // pattern is used for every child binding below.
            iconImage.SetBinding(Image.SourceProperty, new Binding(nameof(IconSource), source: this));

            var nameLabel = new Label
            {
                FontSize = 15,
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding(nameof(FormName), source: this));

            var mandatoryLabel = new Label
            {
                Text = "*",
                FontSize = 17,
            };
            // The asterisk's visibility follows IsMandatory directly.
            mandatoryLabel.SetBinding(Label.IsVisibleProperty, new Binding(nameof(IsMandatory), source: this));

            var nameLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 0),
                Children =
                {
                    iconImage,
                    nameLabel,
                    mandatoryLabel
                }
            };

            _squarePicker = new Picker
            {
                Margin = new Thickness(1),
                HeightRequest = 45
            };
            _squarePicker.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(ItemsSource), source: this));
            // TwoWay: picking an item writes it into PickerValue, and setting PickerValue selects
            // the matching item in ItemsSource.
            _squarePicker.SetBinding(Picker.SelectedItemProperty, new Binding(nameof(PickerValue), BindingMode.TwoWay, source: this));

            // Both colour keys are looked up in the application resources when the control is
            // constructed; if either is missing, the indexer throws and construction fails.
            var borderFrame = new Frame
            {
                BackgroundColor = (Color)Application.Current.Resources["WhiteColor"],
                HasShadow = false,             
                BorderColor = (Color)Application.Current.Resources["LightGrayColor"],
                Padding = new Thickness(1),
                Content = _squarePicker
            };

            // Added in this order so the header sits above the bordered picker in this vertical
            // stack.
            this.Children.Add(nameLayout);
            this.Children.Add(borderFrame);
            
        }
    }
}
