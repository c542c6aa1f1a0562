using altavel.Models.Api.Site.Output;

namespace altavel.Models.Drafts
{
    /// <summary>
    /// The dashboard statistics of an external site saved for offline use.
    /// </summary>
    public class SiteExternalStats
    {
        public WarrantyStatisticsOutput WarrantyStatisticsOutput { get; set; }

        public LifecyclesStatisticsOutput LifecyclesStatisticsOutput { get; set; }

        public NextServicesStatisticsOutput NextServicesStatisticsOutput { get; set; }

        public LastServicesStatisticsOutput LastServicesStatisticsOutput { get; set; }

        public ContractStatisticsOutput ContractStatisticsOutput { get; set; }
    }
}
