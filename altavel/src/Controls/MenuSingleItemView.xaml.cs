/*
 * Backs a tappable menu entry made of an icon, a title, a description and a command, all exposed
 * as bindable properties so a page can bind them from XAML. Setting IconSource through its
 * property setter also pushes the image onto the SectionIcon element. A tap runs the icon's
 * AnimateImage call and then executes the bound command with its parameter. The two row-height
 * properties carry star-sized defaults that split space one to three.
 */
using System;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuSingleItemView : StackLayout
    {
        /// <summary>
        /// Registered one-way with a null default, and it is the only property here with a change
        /// callback, which routes every new value through SectionTitlePropertyChanged.
        /// </summary>
        public static readonly BindableProperty SectionTitleProperty =
            BindableProperty.Create("SectionTitle", typeof(string), typeof(MenuSingleItemView), null, BindingMode.OneWay,
                                    null, SectionTitlePropertyChanged);

        public string SectionTitle
        {
            get
            {
                return (string)GetValue(SectionTitleProperty);
            }
            set
            {
                SetValue(SectionTitleProperty, value);
            }
        }

        public static readonly BindableProperty SectionDescriptionProperty =
            BindableProperty.Create("SectionDescription", typeof(string), typeof(MenuSingleItemView), null, BindingMode.OneWay);

        public string SectionDescription
        {
            get
            {
                return (string)GetValue(SectionDescriptionProperty);
            }
            set
            {
                SetValue(SectionDescriptionProperty, value);
            }
        }

        public static readonly BindableProperty IconSourceProperty =
            BindableProperty.Create("IconSource", typeof(ImageSource), typeof(MenuSingleItemView), null, BindingMode.OneWay);

        /// <summary>
        /// Typed as ImageSource, so a bound value can be any ImageSource, such as one built from a
        /// file or a stream.
        /// </summary>
        public ImageSource IconSource
        {
            get
            {
                return (ImageSource)GetValue(IconSourceProperty);
            }
            set
            {
                SetValue(IconSourceProperty, value);

                // SetIcon reads IconSource back from the bindable store, so SetValue must run
                // first or the image would get the old value.
                SetIcon();
            }
        }

        /// <summary>
        /// The property type is the concrete Command class, not ICommand, so a bound value has to
        /// be a Command instance.
        /// </summary>
        public static readonly BindableProperty SectionTappedCommandProperty =
            BindableProperty.Create("SectionTappedCommand", typeof(Command), typeof(MenuSingleItemView), null, BindingMode.OneWay);

        public Command SectionTappedCommand
        {
            get
            {
                return (Command)GetValue(SectionTappedCommandProperty);
            }
            set
            {
                SetValue(SectionTappedCommandProperty, value);
            }
        }

        public static readonly BindableProperty SectionTappedCommandParameterProperty =
            BindableProperty.Create("SectionTappedCommandParameter", typeof(object), typeof(MenuSingleItemView), null, BindingMode.OneWay);

        public object SectionTappedCommandParameter
        {
            get
            {
                return GetValue(SectionTappedCommandParameterProperty);
            }
            set
            {
                SetValue(SectionTappedCommandParameterProperty, value);
            }
        }

        /// <summary>
        /// As star lengths the defaults divide space 0.25 to 0.75, for example 100 units of height
        /// become 25 and 75.
        /// </summary>
        public static readonly BindableProperty FirstRowHeightProperty =
            BindableProperty.Create("FirstRowHeight", typeof(GridLength), typeof(MenuSingleItemView), new GridLength(0.25f, GridUnitType.Star), BindingMode.OneWay);

        public GridLength FirstRowHeight
        {
            get
            {
                return (GridLength)GetValue(FirstRowHeightProperty);
            }
            set
            {
                SetValue(FirstRowHeightProperty, value);
            }
        }

        public static readonly BindableProperty SecondRowHeightProperty =
            BindableProperty.Create("SecondRowHeight", typeof(GridLength), typeof(MenuSingleItemView), new GridLength(0.75, GridUnitType.Star), BindingMode.OneWay);

        public GridLength SecondRowHeight
        {
            get
            {
                return (GridLength)GetValue(SecondRowHeightProperty);
            }
            set
            {
                SetValue(SecondRowHeightProperty, value);
            }
        }

        public MenuSingleItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Public, so callers can copy the current IconSource onto the image again at any time.
        /// </summary>
        public void SetIcon()
        {
            SectionIcon.Source = IconSource;
        }

        /// <summary>
        /// With no command bound, the tap returns at once and the icon is not animated.
        /// </summary>
        async void SectionTapped(object sender, EventArgs e)
        {
            // if there is no command, return right away
            if (SectionTappedCommand == null) return;

            // Awaiting here makes the command run only after AnimateImage has finished.
            await SectionIcon.AnimateImage();

            // The parameter is read at the moment of the tap, so a change made before then is the
            // one passed to Execute.
            SectionTappedCommand.Execute(SectionTappedCommandParameter);
        }

        /// <summary>
        /// The cast assumes the property was set on a MenuSingleItemView, and newValue as string
        /// turns any non-string value into null.
        /// </summary>
        static void SectionTitlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((MenuSingleItemView)bindable).OnSectionTitleChanged(newValue as string);
        }

        void OnSectionTitleChanged(string title)
        {
            // Null, empty and whitespace-only titles return here.
            if (string.IsNullOrWhiteSpace(title)) return;
        }
    }
}
