/*
 * Plain data holder for sites found by text search. Its fields correspond to those of
 * NearbySitesInternalOutput.SiteModelInternal, where search results are copied, but some carry
 * other names (Name, CityName, RegionName). Distance here is metres as text, while there it is
 * kilometres as a double, so "1500" here corresponds to 1.5 there.
 */
using System.Collections.Generic;

namespace altavel.Models.Api.Site.Output.Internal
{
    /// <summary>
    /// Sites found by a text search.
    /// </summary>
    public class SearchSiteInternalOutput
    {
        public List<FoundSiteInternal> Items { get; set; }

        public class FoundSiteInternal
        {
            public string Name { get; set; }

            public string Address { get; set; }

            public string ServisID { get; set; }

            public string CountryCode { get; set; }

            public string ZipCode { get; set; }

            public string Latitude { get; set; }

            public string Longitude { get; set; }

            public string CityName { get; set; }

            public string RegionName { get; set; }

            public string SiteType { get; set; }

            /// <summary>
            /// Metres, as text with "." as the decimal separator.
            /// </summary>
            public string Distance { get; set; }

            public bool IsApproved { get; set; }
        }
    }
}
