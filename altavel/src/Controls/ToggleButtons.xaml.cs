/*
 * Runs a two-option toggle: two buttons, where activating one gives it the "ActiveButtonStyle"
 * resource and the other "InActiveButtonStyle". Each activation then stores "1" or "2" in
 * TappedCommandParameter and executes TappedCommand with that string. Activation comes from the
 * two click handlers, from changes to InitToggle or SecondToggle, and once from the constructor.
 * The button captions come from FirstTextContent and SecondTextContent through their change
 * callbacks.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToggleButtons : ContentView
        {
            /// <summary>
            /// Runs after every activation of either option; while it is null, activation only
            /// changes the styles.
            /// </summary>
            public Command TappedCommand
            {
                set { SetValue(TappedCommandProperty, value); }
                get { return (Command)GetValue(TappedCommandProperty); }
            }

            /// <summary>
            /// Any value a caller puts here is replaced with "1" or "2" just before the command
            /// runs, so it ends up holding the last activated option.
            /// </summary>
            public object TappedCommandParameter
            {
                set { SetValue(TappedCommandParameterProperty, value); }
                get { return GetValue(TappedCommandParameterProperty); }
            }
            public static readonly BindableProperty TappedCommandProperty =
                BindableProperty.Create("TappedCommand", typeof(Command), typeof(TappableImage), default(ICommand));

            public static readonly BindableProperty TappedCommandParameterProperty =
                BindableProperty.Create("TappedCommandParameter", typeof(object), typeof(TappableImage));

            /// <summary>
            /// Both text properties are one-way and push each new value straight into the matching
            /// button's Text, including null.
            /// </summary>
            public static BindableProperty FirstTextContentProperty = BindableProperty.Create(nameof(FirstTextContent), typeof(string), typeof(ToggleButtons), default, BindingMode.OneWay, null, FirstTextContentChanged);

            public static BindableProperty SecondTextContentProperty = BindableProperty.Create(nameof(SecondTextContent), typeof(string), typeof(ToggleButtons), default, BindingMode.OneWay, null, SecondTextContentChanged);

            /// <summary>
            /// The change callback fires only when the value actually differs. Either direction
            /// activates the first option: false to true does, and a later true to false does
            /// again.
            /// </summary>
            public static BindableProperty InitToggleProperty = BindableProperty.Create(nameof(InitToggle), typeof(bool), typeof(ToggleButtons), default, BindingMode.OneWay, null, InitToggleChanged);

            public static BindableProperty SecondToggleProperty = BindableProperty.Create(nameof(SecondToggle), typeof(bool), typeof(ToggleButtons), default, BindingMode.OneWay, null, SecondToggleChanged);

            public bool InitToggle
            {
                get
                {
                    return (bool)this.GetValue(InitToggleProperty);
                }
                set
                {
                    this.SetValue(InitToggleProperty, value);
                }
            }

            public bool SecondToggle
            {
                get
                {
                    return (bool)this.GetValue(SecondToggleProperty);
                }
                set
                {
                    this.SetValue(SecondToggleProperty, value);
                }
            }

            public string FirstTextContent
            {
                get
                {
                    return (string)this.GetValue(FirstTextContentProperty);
                }
                set
                {
                    this.SetValue(FirstTextContentProperty, value);
                }
            }
            public string SecondTextContent
            {
                get
                {
                    return (string)this.GetValue(SecondTextContentProperty);
                }
                set
                {
                    this.SetValue(SecondTextContentProperty, value);
                }
            }
            /// <summary>
            /// Each static callback casts the bindable object back to this control and hands the
            /// new value to an instance method.
            /// </summary>
            private static void InitToggleChanged(BindableObject bindable, object oldValue, object newValue)
            {
                (bindable as ToggleButtons).OnInitToggleChanged((bool)newValue);

            }

            private static void SecondToggleChanged(BindableObject bindable, object oldValue, object newValue)
            {
                (bindable as ToggleButtons).OnSecondToggleChanged((bool)newValue);

            }
            private static void FirstTextContentChanged(BindableObject bindable, object oldValue, object newValue)
            {
                (bindable as ToggleButtons).OnFirstTextContentChanged(newValue as string);
            }

            private static void SecondTextContentChanged(BindableObject bindable, object oldValue, object newValue)
            {
                (bindable as ToggleButtons).OnSecondTextContentChanged(newValue as string);

            }

            /// <summary>
            /// The new value is not consulted. Any change, true or false, makes the first option
            /// active and executes the command with "1".
            /// </summary>
            void OnInitToggleChanged(bool v)
            {
                this.FirstOptionBtnClicked(this, new EventArgs());
            }

            /// <summary>
            /// Mirrors OnInitToggleChanged for the second option, executing the command with "2"
            /// regardless of the value.
            /// </summary>
            void OnSecondToggleChanged(bool v)
            {
                this.SecondOptionBtnClicked(this, new EventArgs());
            }
            void OnSecondTextContentChanged(string content)
            {
                SecondOptionBtn.Text = content;
            }
            void OnFirstTextContentChanged(string content)
            {
                FirstOptionBtn.Text = content;        
            }


            /// <summary>
            /// Must run after InitializeComponent because it restyles the XAML buttons.
            /// TappedCommand is normally still null here, so only the styles are applied and the
            /// first option starts active.
            /// </summary>
            public ToggleButtons()
            {
                InitializeComponent();

                this.FirstOptionBtnClicked(this, new EventArgs());
            }


            /// <summary>
            /// The assignment expression yields "1", so the parameter is updated and passed to
            /// Execute in one step. Both style keys must exist in the application resources.
            /// </summary>
            public void FirstOptionBtnClicked(object sender, EventArgs e)
            {
                this.FirstOptionBtn.Style = (Style)Application.Current.Resources["ActiveButtonStyle"];
                this.SecondOptionBtn.Style = (Style)Application.Current.Resources["InActiveButtonStyle"];
                this.TappedCommand?.Execute(this.TappedCommandParameter = "1");

            }
            /// <summary>
            /// Same steps as FirstOptionBtnClicked with the styles swapped, passing "2".
            /// </summary>
            public void SecondOptionBtnClicked(object sender, EventArgs e)
            {
                this.FirstOptionBtn.Style = (Style)Application.Current.Resources["InActiveButtonStyle"];
                this.SecondOptionBtn.Style = (Style)Application.Current.Resources["ActiveButtonStyle"];
                this.TappedCommand?.Execute(this.TappedCommandParameter = "2");


            }

        }
}
