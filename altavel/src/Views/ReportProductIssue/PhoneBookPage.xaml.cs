/*
 * Code-behind for a XAML page built on BasePage, with no logic beyond loading its markup.
 */
using altavel.Models;
using altavel.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.ReportProductIssue
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneBookPage : BasePage
    {
        public PhoneBookPage()
        {
            // Builds the controls declared in the compiled XAML; without this call the page stays
            // empty.
            InitializeComponent();
        }
    }
}
