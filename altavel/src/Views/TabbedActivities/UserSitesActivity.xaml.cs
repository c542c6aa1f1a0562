/*
 * Code-behind for a Xamarin.Forms content view whose layout is defined in its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.TabbedActivities
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserSitesActivity : ContentView
    {
        public UserSitesActivity()
        {
            // Creates the elements declared in the XAML; without this call the view shows nothing.
            InitializeComponent();
        }
    }
}
