/*
 * Page code-behind that builds its XAML layout, shows a back button, and turns the navigation bar
 * white.
 */
using altavel.Resources;
using Xamarin.Forms;

namespace altavel.Views
{
    public partial class PrivacyPage : ContentPage
    {
        public PrivacyPage()
        {
            InitializeComponent();
            // The next line's cast throws unless the application's MainPage is a NavigationPage.
            NavigationPage.SetHasBackButton(this, true);
            ((NavigationPage)Xamarin.Forms.Application.Current.MainPage).BarBackgroundColor = Color.White;
        }
    }
}
