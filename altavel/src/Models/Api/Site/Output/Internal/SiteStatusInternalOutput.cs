namespace altavel.Models.Api.Site.Output.Internal
{
    /// <summary>
    /// Status of one site registration. The callers only pass it on; none of its fields is read.
    /// </summary>
    public class SiteStatusInternalOutput
    {
    }
}
