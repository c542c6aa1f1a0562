/*
 * Code-behind for a XAML-compiled page derived from BasePage; it only loads its markup.
 */
using Autofac;
using altavel.Controls;
using altavel.Resources;
using altavel.Services;
using altavel.Views.Popups;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace altavel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoritesPage : BasePage
    {
        public FavoritesPage()
        {
            // Builds the controls declared in the XAML; named elements stay null until this runs,
            // so later constructor code must follow it.
            InitializeComponent();
        }
    }
}
