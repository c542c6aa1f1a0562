/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from its build-time compiled
 * XAML.
 */
using altavel.Resources;
using Rg.Plugins.Popup.Extensions;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.TabbedActivities
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProductsActivity : ContentView
    {
        public UserProductsActivity()
        {
            // Builds the XAML-declared children; named elements are null before this call.
            InitializeComponent();
        }
    }
}
