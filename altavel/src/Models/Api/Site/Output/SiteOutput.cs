/*
 * Lists the user's sites in Items. Each Site carries its ids, address parts and coordinates, all
 * as strings.
 */
using System.Collections.Generic;

namespace altavel.Models.Api.Site.Output
{
    /// <summary>
    /// The sites of the signed-in user.
    /// </summary>
    public class SiteOutput
    {
        public IList<Site> Items { get; set; }

        public class Site
        {
            public string ServisID { get; set; }

            /// <summary>
            /// Site has a NodeId, which SiteDetailsOutput.SiteDetails does not have.
            /// </summary>
            public string NodeId { get; set; }

            public string SiteName { get; set; }

            public string SiteAddress { get; set; }

            public string City { get; set; }

            public string Region { get; set; }

            public string Country { get; set; }

            public string CountryCode { get; set; }

            public string ZipCode { get; set; }

            /// <summary>
            /// Coordinates are strings here, not numbers.
            /// </summary>
            public string Latitude { get; set; }

            public string Longitude { get; set; }
        }
    }
}
