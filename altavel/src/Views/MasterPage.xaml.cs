/*
 * Defines a Xamarin.Forms page whose layout is declared in its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : ContentPage
    {
        public MasterPage()
        {
            // Builds the XAML-declared content; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
