/*
 * Declares a Xamarin.Forms ContentView whose layout is defined in its paired XAML markup.
 */
using Xamarin.Forms;

namespace altavel.Views.TabbedLocation
{
    public partial class LocationDetailsView : ContentView
    {
        public LocationDetailsView()
        {
            // Builds the children defined in XAML, so named elements are available only after this
            // call.
            InitializeComponent();
        }
    }
}
