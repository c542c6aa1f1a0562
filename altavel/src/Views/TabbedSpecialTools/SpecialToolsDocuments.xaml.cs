/*
 * Code-behind for a Xamarin.Forms content view whose compiled XAML markup holds all its content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.TabbedSpecialTools
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpecialToolsDocuments : ContentView
    {
        public SpecialToolsDocuments()
        {
            // Builds the elements declared in the XAML; they are missing until this runs.
            InitializeComponent();
        }
    }
}
