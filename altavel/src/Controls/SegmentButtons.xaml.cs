/*
 * A two-option toggle. Each button handler gives its own button ActiveButtonStyle and the other
 * button InActiveButtonStyle from the application resources. It then sets TappedCommandParameter
 * to "Suggest" or "Defect" and runs TappedCommand with that value. The constructor calls the first
 * handler, so the first option starts active.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SegmentButtons : ContentView
    {
        public static readonly BindableProperty TappedCommandProperty =
        BindableProperty.Create("TappedCommand", typeof(Command), typeof(TappableImage), defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty TappedCommandParameterProperty =
            BindableProperty.Create("TappedCommandParameter", typeof(object), typeof(TappableImage), defaultBindingMode: BindingMode.TwoWay);

        public SegmentButtons()
        {
            InitializeComponent();
            // TappedCommand is usually still unset here, so normally only the styles and the
            // parameter change.
            FirstOptionBtnClicked(this, new EventArgs());
        }

        public Command TappedCommand
        {
            get { return (Command)GetValue(TappedCommandProperty); }
            set { SetValue(TappedCommandProperty, value); }
        }

        public object TappedCommandParameter
        {
            get { return GetValue(TappedCommandParameterProperty); }
            set { SetValue(TappedCommandParameterProperty, value); }
        }

        public void FirstOptionBtnClicked(object sender, EventArgs e)
        {
            FirstOptionBtn.Style = (Style)Application.Current.Resources["ActiveButtonStyle"];
            SecondOptionBtn.Style = (Style)Application.Current.Resources["InActiveButtonStyle"];
            // The assignment stores the parameter first, so under the TwoWay default it also
            // reaches a bound source, and the same string is passed to Execute; a null command
            // skips execution.
            this.TappedCommand?.Execute(this.TappedCommandParameter = "Suggest");

        }

        public void SecondOptionClicked(object sender, EventArgs e)
        {
            FirstOptionBtn.Style = (Style)Application.Current.Resources["InActiveButtonStyle"];
            SecondOptionBtn.Style = (Style)Application.Current.Resources["ActiveButtonStyle"];
            this.TappedCommand?.Execute(this.TappedCommandParameter = "Defect");
        }

    }
}
