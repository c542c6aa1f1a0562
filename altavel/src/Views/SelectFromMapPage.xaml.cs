namespace altavel.Views {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SelectFromMapPage : BasePage {
        
        public SelectFromMapPage() {
            // Builds the XAML-defined controls, including mySlider and lblText, which the slider
            // handler uses.
            this.InitializeComponent();
        }

        private void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            double sliderValue = e.NewValue;

            //round it
            sliderValue = Math.Round(sliderValue);
            // Writing the rounded value back snaps the slider to whole kilometres.
            mySlider.Value = sliderValue;
            lblText.Text = mySlider.Value.ToString() + " km";
            double labelPosition = 0;
            // Maps the value onto the track width less 40; e.g. Width 340, Maximum 100, value 50
            // gives 50 * (300 / 100) = 150.
            labelPosition = mySlider.Value * ((mySlider.Width - 40) / mySlider.Maximum);
            // Slides the label horizontally to that offset over 100 milliseconds.
            lblText.TranslateTo(labelPosition, 0, 100);
        }
    }
}
