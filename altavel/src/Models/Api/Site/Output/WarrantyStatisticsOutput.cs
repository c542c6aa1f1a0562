namespace altavel.Models.Api.Site.Output
{
    /// <summary>
    /// Warranty counts of a site's installations for a number of months.
    /// </summary>
    public class WarrantyStatisticsOutput
    {
        public int InstallationsNumber { get; set; }

        public int OnWarrantiesNumber { get; set; }

        public int ExpiringWarrantiesNumber { get; set; }

        public int ExpiredWarrantiesNumber { get; set; }

        public int UnknownWarrantiesNumber { get; set; }

        public int MonthsToExpiration { get; set; }
    }
}
