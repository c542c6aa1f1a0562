/*
 * Code-behind for a view whose layout is declared in XAML and compiled at build time; it adds no
 * logic.
 */
using altavel.Resources;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.Favorites.Internal.TabbedFavorites
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoriteSitesInternalView : ContentView
    {
        public FavoriteSitesInternalView()
        {
            // Builds the XAML-declared controls; named elements stay unset until this runs.
            InitializeComponent();

        }
    }
}
