/*
 * Page code-behind whose XAML is compiled at build time; it only loads that markup.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace altavel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyActivitiesPage : BasePage
    {
        public MyActivitiesPage()
        {
            InitializeComponent();
        }
    }
}
