/*
 * Code-behind for a XAML page that derives from BasePage and is compiled at build time; its only
 * job is loading its markup.
 */
namespace altavel.Views.SubProducts
{
    using altavel.Resources;
    using altavel.Views;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubProductsListPage : BasePage
    {
        public SubProductsListPage()
        {
            // Builds the controls declared in the page's XAML.
            this.InitializeComponent();
        }
    }
}
