/*
 * A page derived from BasePage, with its layout compiled from XAML at build time.
 */
using altavel.Controls;
using altavel.ViewModels.Favorites;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.Favorites
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoritesPage : BasePage
    {
        public FavoritesPage()
        {
            // Builds the XAML-defined controls, so it must run before anything uses them.
            InitializeComponent();
        }
    }
}
