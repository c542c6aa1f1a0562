/*
 * Code-behind for a BasePage-derived page that only builds its XAML-declared controls on
 * construction.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
    public partial class NewCommentPage : BasePage
    {
        public NewCommentPage()
        {
            InitializeComponent();
        }
    }
}
