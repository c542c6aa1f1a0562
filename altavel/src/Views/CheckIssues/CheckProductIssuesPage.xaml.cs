namespace altavel.Views.CheckIssues
{
    /// <summary>
    /// Page of CheckIssues.CheckProductIssuesViewModel: scans a product's QR code and lists its known
    /// errors and warnings.
    /// </summary>
    public partial class CheckProductIssuesPage : BasePage
    {
        public CheckProductIssuesPage()
        {
            InitializeComponent();
        }
    }
}
