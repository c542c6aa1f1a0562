using System.Collections.Generic;

namespace altavel.Models.Api.Site.Output.Internal
{
    /// <summary>
    /// A page of sites near a position, with the total count for paging.
    /// </summary>
    public class NearbySitesInternalOutput
    {
        public List<SiteModelInternal> Items { get; set; }

        public int Total { get; set; }

        /// <summary>
        /// One site of the list; search results are copied into this shape too.
        /// </summary>
        public class SiteModelInternal
        {
            public string SiteName { get; set; }

            public string SiteAddress { get; set; }

            public string ServisID { get; set; }

            public string CountryCode { get; set; }

            public string Country { get; set; }

            public string ZipCode { get; set; }

            public string Latitude { get; set; }

            public string Longitude { get; set; }

            public string City { get; set; }

            public string Region { get; set; }

            public string SiteType { get; set; }

            /// <summary>
            /// Kilometres from the searched position.
            /// </summary>
            public double Distance { get; set; }

            public bool IsApproved { get; set; }
        }
    }
}
