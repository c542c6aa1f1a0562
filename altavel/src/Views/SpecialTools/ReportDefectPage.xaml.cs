/*
 * Page whose XAML is compiled at build time and which only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.SpecialTools
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportDefectPage : BasePage
    {
        public ReportDefectPage()
        {
            // Creates the XAML-declared controls; they exist only after this call.
            InitializeComponent();
        }
    }
}
