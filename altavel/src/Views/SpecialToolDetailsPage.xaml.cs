/*
 * Code-behind for a page derived from BasePage that only loads its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpecialToolDetailsPage : BasePage
    {
        public SpecialToolDetailsPage()
        {
            // Creates the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
