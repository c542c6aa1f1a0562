namespace altavel.Models.Api.SpecialTools.Input
{
    /// <summary>
    /// Which special tool to list the documents of, sent as JSON.
    /// </summary>
    public class GetSpecialToolsDocumentsListInput
    {
        public string Category { get; set; }

        public string Serial { get; set; }

        public string Type { get; set; }
    }
}
