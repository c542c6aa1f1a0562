using Autofac;
using altavel.Core;
using altavel.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Views.ReportProductIssue.Internal
{
    [XamlFilePath("Views/ReportProductIssue/Internal/ReportProductIssueInternalPage.xaml")]
    public partial class ReportProductIssueInternalPage : BasePage
    {
        public ReportProductIssueInternalPage()
        {
            // Loads the XAML layout; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
