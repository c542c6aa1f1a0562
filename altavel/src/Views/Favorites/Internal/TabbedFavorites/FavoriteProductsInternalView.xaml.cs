/*
 * Code-behind for a Xamarin.Forms content view whose markup is compiled ahead of time and whose
 * constructor only loads that XAML.
 */
using altavel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.Favorites.Internal.TabbedFavorites
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoriteProductsInternalView : ContentView
    {
        public FavoriteProductsInternalView()
        {
            // Builds the child elements declared in the XAML; without this call the view would
            // show nothing.
            InitializeComponent();
        }
    }
}
