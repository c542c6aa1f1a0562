/*
 * Code-behind for a Xamarin.Forms page that extends BasePage and adds no logic of its own.
 */
using Autofac;
using altavel.Services;
using Xamarin.Forms;

namespace altavel.Views.SubProducts
{
    public partial class SubProductsAddPage : BasePage
    {
        public SubProductsAddPage()
        {
            // Builds the controls declared in the paired XAML markup; without this call the page
            // stays empty.
            InitializeComponent();
        }
    }
}
