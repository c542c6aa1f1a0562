using altavel.Models.Api.Site.Output;
using altavel.Models.Api.Site.Output.Internal;

namespace altavel.Models.Drafts
{
    /// <summary>
    /// An internal site saved for offline use.
    /// </summary>
    public class SiteDraftDetails
    {
        public SiteDetailsOutput.SiteDetails SiteDetails { get; set; }

        public StatisticsSiteInternalOutput StatisticsDraftSite { get; set; }
    }
}
