/*
 * Builds a titled, tappable form field. A title with a mandatory star sits above a bordered frame,
 * and the frame shows either a single text value or a location counter, with an arrow image laid
 * over it. Inner views bind to this control's own properties with the control as source, so they
 * follow those properties rather than the BindingContext. Setting CounterLabelValue runs
 * OnCounterValueChanged, which derives IsManyItems and so switches what the frame shows. Taps on
 * the frame execute TapCommand, and turning IsEnabled off greys the value text and fades the
 * arrow.
 */
using altavel.Converters;
using altavel.Data;
using System.ComponentModel;
using Xamarin.Forms;

namespace altavel.Controls
{
    public class CustomLabelForm : StackLayout, INotifyPropertyChanged
    {
        //Dependency properities
        public static BindableProperty NameProperty = BindableProperty.Create(propertyName: "FormName", returnType: typeof(string), declaringType: typeof(CustomLabelForm), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay);
        public static BindableProperty LabelValueProperty = BindableProperty.Create(propertyName: "LabelValue", returnType: typeof(string), declaringType: typeof(CustomLabelForm), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty TapCommandProperty =
               BindableProperty.Create(nameof(TapCommand), typeof(Command), typeof(TabbedItemControll));
        public static readonly BindableProperty DetailsTapCommandProperty =
               BindableProperty.Create(nameof(DetailsTapCommand), typeof(Command), typeof(TabbedItemControll));

        /// <summary>
        /// Defaults to OneWay and registers OnCounterValueChanged, the only caller of setState and
        /// so the only place IsManyItems is recomputed.
        /// </summary>
        public static BindableProperty CounterLabelValueProperty = BindableProperty.Create(
            propertyName: "CounterLabelValue", returnType: typeof(int), declaringType: typeof(CustomLabelForm), defaultValue: 0, defaultBindingMode: BindingMode.OneWay, propertyChanged: OnCounterValueChanged);

        /// <summary>
        /// Derived from CounterLabelValue; a value set directly stays only until the next counter
        /// change overwrites it.
        /// </summary>
        public static BindableProperty IsManyItemsProperty = BindableProperty.Create(propertyName: "IsManyItems", returnType: typeof(bool), declaringType: typeof(CustomLabelForm), defaultValue: false, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Defaults to true, so the star beside the title is visible unless a consumer sets this to
        /// false.
        /// </summary>
        public static BindableProperty IsMandatoryProperty = BindableProperty.Create(propertyName: "IsMandatory", returnType: typeof(bool), declaringType: typeof(CustomLabelForm), defaultValue: true, defaultBindingMode: BindingMode.TwoWay);

        //properitues
        public string FormName
        {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }
        public string LabelValue
        {
            get => (string)GetValue(LabelValueProperty);
            set => SetValue(LabelValueProperty, value);
        }
        public Command TapCommand
        {
            get => (Command)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }
        public Command DetailsTapCommand
        {
            get => (Command)GetValue(DetailsTapCommandProperty);
            set => SetValue(DetailsTapCommandProperty, value);
        }
        public int CounterLabelValue
        {
            get => (int)GetValue(CounterLabelValueProperty);
            set => SetValue(CounterLabelValueProperty, value);
        }
        public bool IsMandatory
        {
            get => (bool)GetValue(IsMandatoryProperty);
            set => SetValue(IsMandatoryProperty, value);
        }

        /// <summary>
        /// Bindable property callbacks are static, so the instance is recovered by casting the
        /// sender; the callback is not raised while the counter keeps its default 0, which agrees
        /// with IsManyItems defaulting to false.
        /// </summary>
        private static void OnCounterValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CustomLabelForm obj = (CustomLabelForm)bindable;
            obj.setState();
        }

        void setState()
        {
            // More than one counts as many: a counter of 0 or 1 gives false, and 2 or more gives
            // true. counterLabelStack's visibility follows this value.
            IsManyItems = CounterLabelValue > 1;
        }
        public bool IsManyItems
        {
            get => (bool)GetValue(IsManyItemsProperty);
            set => SetValue(IsManyItemsProperty, value);
        }

        /// <summary>
        /// Kept as fields so Custom_OnProperty can restyle them after construction.
        /// </summary>
        Image _arrowImg;
        Label _label;
        public CustomLabelForm()
        {
            Init();
        }
        void Init()
        {
            // Row 0 (height 20) holds the title stack; row 1 (height 45) holds the frame, with
            // _arrowImg placed in the same cell on top of it.
            var mainGrid = new Grid { RowDefinitions = { new RowDefinition { Height = 20 }, new RowDefinition { Height = 45 } }, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, RowSpacing = 5, ColumnSpacing = 0 };

            var titleStack = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(4, 0, 0, 0) };

            var titleLabel = new Label { FontSize = 15 };
            titleLabel.SetBinding(Label.TextProperty, new Binding(path: "FormName", source: this));

            Label star = new Label() { Text = "*", FontSize = 17 };
            star.SetBinding(Label.IsVisibleProperty, new Binding("IsMandatory", source: this));

            titleStack.Children.Add(titleLabel);
            titleStack.Children.Add(star);

            // Needs Application.Current to be set and its Resources to contain a WhiteColor entry
            // holding a Color. The value is read once here, so later changes to that resource do
            // not reach this frame.
            var frame = new Frame
            {
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["WhiteColor"],
                HasShadow = false,
                BorderColor = Color.LightGray,
                Padding = new Thickness(1)
            };

            // The recognizer is attached to the frame, so taps on the title row do not execute
            // TapCommand.
            var frameTap = new TapGestureRecognizer();
            frameTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("TapCommand", source: this));
            frame.GestureRecognizers.Add(frameTap);

           

            Label labelValue = new Label { Margin = new Thickness(14, 0, 0, 0), VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start, FontSize = 17 };


            labelValue.SetBinding(Label.TextProperty, new Binding("LabelValue", source: this));
            // Binds visibility to IsManyItems through InverseBooleanConverter, while
            // counterLabelStack binds to IsManyItems directly. Both sit in the same cell of the
            // frame's inner grid.
            labelValue.SetBinding(Label.IsVisibleProperty, new Binding("IsManyItems", source: this, converter: new InverseBooleanConverter()));

            var counterLabelStack = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(8, 0, 0, 0), HorizontalOptions = LayoutOptions.FillAndExpand };
            counterLabelStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsManyItems", source: this));

            Label locataionCounterLabel = new Label { Text = "Liczba lokacji: ", Margin = new Thickness(1), VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.CenterAndExpand };

            Label counterLabel = new Label { Margin = new Thickness(1), FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.CenterAndExpand };
            // The int counter is displayed as the label text through the binding's default
            // conversion to string.
            counterLabel.SetBinding(Label.TextProperty, new Binding("CounterLabelValue", source: this));

            var imageArrow = new Image { Source = StaticImageManager.ManageBarIcon, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(0, 0, 8, 0), IsVisible =false};


            counterLabelStack.Children.Add(locataionCounterLabel);
            counterLabelStack.Children.Add(counterLabel);
            counterLabelStack.Children.Add(imageArrow);

            labelValue.SetBinding(Label.TextProperty, new Binding("LabelValue", source: this));

            //creare custom frame layout
            frame.Content = new Grid { Children = { labelValue, counterLabelStack } };


            Label addLocationLabel = new Label()
            {
                Text = "+ Dodaj Lokacje",
                FontSize = 15,

            };

            var labelTap = new TapGestureRecognizer();
            labelTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("TapCommand", source: this));
            addLocationLabel.GestureRecognizers.Add(labelTap);

            _label = labelValue;

            _arrowImg = new Image { Source = StaticImageManager.ArrowExpand, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(0, 0, 10, 0), HeightRequest=12 };

            // The frame and _arrowImg share cell (0,1); the arrow's EndAndExpand alignment and
            // right margin of 10 place it at the frame's right edge.
            mainGrid.Children.Add(titleStack, 0, 0);
            mainGrid.Children.Add(frame, 0, 1);

            //Arrow image
            mainGrid.Children.Add(_arrowImg, 0, 1);

            this.Children.Add(mainGrid);

            // Listening to the control's own PropertyChanged lets it react to inherited properties
            // such as IsEnabled, which have no propertyChanged callback in this class.
            this.PropertyChanged += Custom_OnProperty;
        }
        private void Custom_OnProperty(object sender, PropertyChangedEventArgs e)
        {
            // Matches the property name as a string. Only the change to disabled alters the label
            // color and arrow opacity.
            if (e.PropertyName == "IsEnabled")
            {
                if (!this.IsEnabled)
                {
                    _label.TextColor = Xamarin.Forms.Color.Gray;
                    _arrowImg.Opacity = 0.1;
                }
            }
        }
    }
}
