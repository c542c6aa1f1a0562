/*
 * Page code-behind whose constructor only loads its XAML-defined layout, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicensePage : BasePage
    {
        public LicensePage ()
        {
            InitializeComponent ();
        }
    }
}
