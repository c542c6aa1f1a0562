using altavel.Services.Location;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Controls.TabbedMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteDetailsView : ContentView
    {
        public SiteDetailsView()
        {
            // Builds the XAML tree; SiteMapContainer and currentPage are null until this runs.
            InitializeComponent();
        }
    }
}
