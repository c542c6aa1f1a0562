/*
 * Plain data holder for one recommended service; the outer Description sits beside Item, which has
 * its own Description.
 */
namespace altavel.Models.Api.Product.Output.Internal
{
    /// <summary>
    /// Details of one recommended service, shown by RecommendedServicePage.
    /// </summary>
    public class RecommendedServiceDetailsInternalOutput
    {
        public RecommendedServiceDetailsInternal Item { get; set; }

        public string Description { get; set; }

        public class RecommendedServiceDetailsInternal
        {
            public string Type { get; set; }

            public string PlannedDate { get; set; }

            public string Status { get; set; }

            public string Description { get; set; }

            /// <summary>
            /// Price and hours arrive as strings, so any arithmetic on them needs parsing first.
            /// </summary>
            public string ManualPrice { get; set; }

            public string ManualHours { get; set; }
        }
    }
}
