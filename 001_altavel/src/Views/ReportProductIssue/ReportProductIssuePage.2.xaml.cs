namespace altavel.Views.ReportProductIssue
{
    public partial class ReportProductIssuePage : BasePage
    {
    }
}
