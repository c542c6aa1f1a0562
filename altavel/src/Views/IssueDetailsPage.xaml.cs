/*
 * Code-behind for a XAML page whose constructor only loads the layout defined in markup.
 */
using altavel.Data;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace altavel.Views
{
    public partial class IssueDetailsPage : BasePage
    {
        public IssueDetailsPage()
        {
            InitializeComponent();
        }
    }
}
