using System.Collections.Generic;

namespace altavel.Models.Api.Product.Output.Internal
{
    /// <summary>
    /// A page of an installation's recommended services, with the total count for paging.
    /// </summary>
    public class RecommendedServiceInternalOutput
    {
        public List<RecommendedServiceInternal> Items { get; set; }

        public int Total { get; set; }

        public class RecommendedServiceInternal
        {
            public string Id { get; set; }

            public string Date { get; set; }

            public string Type { get; set; }

            public string Status { get; set; }

            public string Description { get; set; }
        }
    }
}
