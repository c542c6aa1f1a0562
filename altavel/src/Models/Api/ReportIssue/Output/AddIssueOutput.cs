namespace altavel.Models.Api.ReportIssue.Output
{
    /// <summary>
    /// Result of reporting an issue; Item is the new issue's id and Code "2" means success.
    /// </summary>
    public class AddIssueOutput
    {
        public string Code { get; set; }

        public string Description { get; set; }

        public int Item { get; set; }
    }
}
