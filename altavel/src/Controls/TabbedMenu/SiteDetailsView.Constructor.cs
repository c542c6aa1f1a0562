/*
 * Creates the tabbed menu's site details view from its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Controls.TabbedMenu
{
    public partial class SiteDetailsView : ContentView
    {
        public SiteDetailsView()
        {
            // Loads the XAML elements; they don't exist until this runs.
            InitializeComponent();
        }
    }
}
