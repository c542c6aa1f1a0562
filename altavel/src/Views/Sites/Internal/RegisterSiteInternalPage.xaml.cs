/*
 * Code-behind for a Xamarin.Forms page, derived from BasePage, that only loads its XAML.
 */
using Xamarin.Forms;

namespace altavel.Views.Sites.Internal
{
    public partial class RegisterSiteInternalPage : BasePage
    {
        public RegisterSiteInternalPage()
        {
            // Builds the XAML-declared controls; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
