/*
 * Page code-behind on BasePage whose XAML markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.Sites.Internal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationDetailsPage : BasePage
    {
        public LocationDetailsPage()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}
