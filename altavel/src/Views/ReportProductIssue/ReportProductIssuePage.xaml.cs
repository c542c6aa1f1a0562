/*
 * Xamarin.Forms page, deriving from BasePage, whose constructor only loads its XAML-defined
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace altavel.Views.ReportProductIssue
{
    public partial class ReportProductIssuePage : BasePage
    {
        
        public ReportProductIssuePage()
        {
            InitializeComponent();
        }
        
    }
}
