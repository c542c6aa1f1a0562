/*
 * A Xamarin.Forms list cell whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteListViewCell : ViewCell
    {
        public SiteListViewCell()
        {
            // Builds the cell's views from its XAML.
            InitializeComponent();
        }
    }
}
