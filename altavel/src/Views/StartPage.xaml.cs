/*
 * A Xamarin.Forms page whose content comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPage : ContentPage
    {
        public StartPage()
        {
            // Builds the XAML-declared controls, which do not exist before this call.
            InitializeComponent();
        }
    }
}
