/*
 * Code-behind for a XAML page built on BasePage, with markup compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.Favorites.Internal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoritesInternalPage : BasePage
    {
        public FavoritesInternalPage()
        {
            // Builds the controls declared in the XAML; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
