namespace altavel.Models.Api.SpecialTools.Output
{
    /// <summary>
    /// Answer to a defect report. The callers only pass it on; none of its fields is read.
    /// </summary>
    public class DefectReportSpecialToolsOutput
    {
    }
}
